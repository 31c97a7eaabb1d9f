using UnityEngine;

public class PlanetIcon : MapIcon {

    private Planet planet;
    public float scaleCorrection = 1.1f;
    public override PersistentObject Persistent {
        get {
            return planet;
        }
        set {
            planet = (Planet)value;
            // here, we need to scale our icon for the planet's radius (plus a little to handle oblong planets)
            float localScale = scaleCorrection * planet.Scale / SuperCoordinates.SECTOR_SIZE;
            visual.transform.localScale = new Vector3(localScale, localScale, localScale);
            visual.material.SetColor("_TintColor", planet.mapTint);
        }
    }
}
