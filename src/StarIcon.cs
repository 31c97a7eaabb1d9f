/*
 * Map icon for a star. Assigning a Star scales the visual to scale divided by the sector size and
 * tints it with the star's map colour. Assigning any other value logs an error and leaves the icon
 * unchanged.
 */
using UnityEngine;

public class StarIcon : MapIcon {
    private Star star;
    public float scale = 50.0f;

    public override PersistentObject Persistent {
        get { return star; }
        set {
            if (value is Star) {
                star = (Star)value;
                float s = scale / SuperCoordinates.SECTOR_SIZE;
                visual.transform.localScale = new Vector3(s, s, s);
                visual.GetComponent<Renderer>().material.SetColor("_TintColor", star.mapTint);
            } else {
                Debug.LogError(value + " was not a star");
            }
        }
    }
}
