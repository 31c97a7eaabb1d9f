/*
 * Keeps a backdrop centred on the camera in X and Z, scaled to fill the view at its vertical
 * distance. It scrolls its main texture by the camera's horizontal movement divided by that
 * distance, so nearer backdrops scroll faster. Start must run before Reposition so the material is
 * cached.
 */
using UnityEngine;

public class Backdrop : MonoBehaviour {
	Material material;
	Vector3 lastPosition;
	float lastDistance;

	void Start() {
		material = GetComponent<Renderer>().material;
	}

	public void Reposition(Camera targetCamera) {
		var distance = Mathf.Abs(targetCamera.transform.position.y - transform.position.y);
		// Scale is recomputed only when the vertical distance changes.
		if (distance != lastDistance) {
			var p1 = targetCamera.ViewportToWorldPoint(new Vector3(0, 0, distance));
			var p2 = targetCamera.ViewportToWorldPoint(new Vector3(1, 1, distance));
			var scale = p2.x - p1.x;
			transform.localScale = new Vector3(scale, scale, scale);
			lastDistance = distance;
		}
		var newPos = targetCamera.transform.position;
		newPos.y = transform.position.y;
		transform.position = newPos;

		var offset = material.GetTextureOffset("_MainTex");
		var dist = transform.position.x - lastPosition.x;
		var dist2 = transform.position.z - lastPosition.z;
		// A jump of more than 100 units in one call resets the reference position without
		// scrolling.
		if (Mathf.Abs(dist) > 100f || Mathf.Abs(dist2) > 100f) {
			lastPosition = transform.position;
			return;
		}
		// Scroll is inversely proportional to distance: moving 10 units at distance 50 shifts the
		// offset by 0.2.
		offset.x += (dist) * (1f / distance);
		offset.y += (dist2) * (1f / distance);
		GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset);
		lastPosition = transform.position;
	}
}
