/*
 * Map marker that follows a persistent object's map coordinates, fading in while that object is
 * alive and fading out once it dies or is unset. It also rescales itself whenever the map zoom
 * changes. Subclasses override Persistent to size and tint the visual.
 */
using UnityEngine;

public abstract class MapIcon : MonoBehaviour {

    public virtual PersistentObject Persistent { get; set; }
    public Renderer visual;
    public float mapScaling;

    private float alpha = 1;
    /// <summary>
    /// Starts at -1 so the first Update applies a scale for any non-negative zoom value.
    /// </summary>
    private float mapElevation = -1f;

    protected virtual void Update () {
        if (Persistent != null && Persistent.IsAlive) {
            transform.position = Persistent.SuperCoordinates.MapCoordinates;
            if (alpha < 1) {
                // At 0.5 alpha per second, a full fade in or out takes two seconds.
                alpha = Mathf.MoveTowards(alpha, 1, Time.deltaTime * 0.5f);
                Color visColor = visual.material.GetColor("_TintColor");
                visColor.a = alpha;
                visual.material.SetColor("_TintColor", visColor);
            }
        } else {
            if (alpha > 0) {
                alpha = Mathf.MoveTowards(alpha, 0f, Time.deltaTime * 0.5f);
                Color visColor = visual.material.GetColor("_TintColor");
                visColor.a = alpha;
                visual.material.SetColor("_TintColor", visColor);
            }
        }

        // scale to the map zoom level so that some things are always visible
        if (MapManager.MapScale != mapElevation) {
            // Example: MapScale 4 with mapScaling 0.5 gives a scale of 3.
            float scale = 1 + MapManager.MapScale * mapScaling;
            transform.localScale = new Vector3(scale, scale, scale);

            mapElevation = MapManager.MapScale;
        }
    }
}
