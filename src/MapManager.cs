using System.Collections.Generic;
using UnityEngine;

public class MapManager : Manager<MapManager> {

    public MapIcon playerShipIcon;
    public Transform mapContainer;

    /// <summary>
    /// Static, so icons are keyed by persistent id across instances; Init clears it.
    /// </summary>
    private static Dictionary<string, MapIcon> mapLookup = new Dictionary<string, MapIcon>();

    /// <summary>
    /// Registering an id again rebinds the existing icon to the object instead of creating a new
    /// one.
    /// </summary>
    public static void RegisterPersistent (PersistentObject po) {
        if (mapLookup.ContainsKey(po.persistentId)) {
            // update
            MapIcon update = mapLookup[po.persistentId];
            update.Persistent = po;
        } else {
            MapIcon newIcon = null;
            if (po == Player.PlayerShip && Instance.playerShipIcon != null) {
                newIcon = Instantiate<MapIcon>(Instance.playerShipIcon);
            }
            // The object's own icon overrides the player ship icon when both exist.
            if (po.mapIcon != null) {
                newIcon = Instantiate<MapIcon>(po.mapIcon);
            }

            if (newIcon != null) {
                newIcon.transform.parent = Instance.mapContainer;
                newIcon.Persistent = po;
                mapLookup[po.persistentId] = newIcon;
            }
        }
    }

    public static float MapScale {
        get {
            if (Player.Instance.cameraController != null) {
                // zoom scale to compensate for the object's world space
                CameraController cc = Player.Instance.cameraController;
                // Example: elevation 200 with a minimum of 50 gives 4.
                return cc.Elevation / cc.minGameElevation; // 1 at closest elevation, increasing with camera zoom
            }
            return 1;
        }
    }

    public static float MapElevation {
        get {
            if (Player.Instance.cameraController != null) {
                // zoom scale to compensate for the object's world space
                CameraController cc = Player.Instance.cameraController;
                return cc.Elevation;
            }
            return 0;
        }
    }

    public static void Reset () {
        Instance.Init();
    }
    /// <summary>
    /// Also used by Reset to wipe all icons; the container is created once if missing.
    /// </summary>
    public override void Init () {
        // Remove all maps from the lookup
        mapLookup.Clear();

        // If we don't have a parent transform, create one so that there are not dozens of icons all over the scene graph
        if (mapContainer == null) {
            mapContainer = new GameObject().transform;
            mapContainer.parent = this.transform;
            mapContainer.name = "Map Elements";
        }
        // Destroy all the icons we're tracking
        foreach (Transform child in mapContainer) {
            Destroy(child.gameObject);
        }

    }
}
