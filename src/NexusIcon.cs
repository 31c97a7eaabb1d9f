/*
 * Map marker for a warp nexus; assigning the nexus sizes the visual in map units and draws a line
 * to its destination.
 */
using UnityEngine;

public class NexusIcon : MapIcon {

    public float scale;
    public LineRenderer lineRenderer;

    WarpNexus nexus;

    public override PersistentObject Persistent {
        get {
            return nexus;
        }
        set {
            // The cast throws if the assigned object is not a WarpNexus.
            nexus = (WarpNexus)value;

            // Divides by the sector size to turn a world size into map units.
            float localScale = scale / SuperCoordinates.SECTOR_SIZE;
            visual.transform.localScale = new Vector3(localScale, localScale, localScale);

            if (lineRenderer != null) {
                // The line is drawn only when this end's x is at or left of the destination's, so
                // of two nexuses pointing at each other only the left one draws it.
                if (nexus.SuperCoordinates.MapCoordinates.x <= nexus.destination.MapCoordinates.x) {
                    lineRenderer.SetPositions(new Vector3[] { nexus.SuperCoordinates.MapCoordinates, nexus.destination.MapCoordinates });
                    lineRenderer.enabled = true;
                } else {
                    lineRenderer.enabled = false;
                }
            }
        }
    }
}
