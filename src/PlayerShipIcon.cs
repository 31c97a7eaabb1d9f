/*
 * Player ship marker that is sized from a fixed world scale into map units and copies the ship's
 * rotation each frame, after the base positioning and fading.
 */
using UnityEngine;

public class PlayerShipIcon : MapIcon {
    private Ship ship;
    public float scale = 50;
    public override PersistentObject Persistent {
        get {
            return ship;
        }
        set {
            ship = (Ship)value;
            float localScale = scale / SuperCoordinates.SECTOR_SIZE;
            visual.transform.localScale = new Vector3(localScale, localScale, localScale);
        }
    }

    protected override void Update () {
        base.Update();
        if (ship != null) {
            transform.rotation = ship.transform.rotation;
        }
    }
}
