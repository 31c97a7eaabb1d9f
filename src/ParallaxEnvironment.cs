/*
 * Scatters maxElements copies of prefab over a width-by-height area around the main camera, at
 * random heights between far and near. Each LateUpdate wraps any copy that leaves that area to the
 * opposite side, so the field seems endless. density thins the field by index: element n is active
 * only while density exceeds n divided by the count. So density 0.5 with 100 elements keeps the
 * first 50.
 */
using UnityEngine;

public class ParallaxEnvironment : MonoBehaviour {
	public GameObject prefab;
	public float density = 1f;
	public int maxElements;
	public int near;
	public int far;

	public int width = 100;
	public int height = 100;

	void Start () {
		InitVolume();
	}

	void LateUpdate () {
		// width/2 and height/2 are integer divisions: a width of 101 gives 50.
		var cameraMinX = Camera.main.transform.position.x - width/2;
		var cameraMaxX = Camera.main.transform.position.x + width/2;
		var cameraMaxZ = Camera.main.transform.position.z + height/2;
		var cameraMinZ = Camera.main.transform.position.z - height/2;


		var elemIndex = 0;
		var maxElems = transform.childCount;
		foreach (Transform e in transform) {
			var go = e.gameObject;
			var reset = false;
			var pos = e.position;
			if (pos.x < cameraMinX) {
				reset = true;
				pos.x += width;
			}
			if (pos.x > cameraMaxX) {
				reset = true;
				pos.x -= width;
			}
			if (pos.z > cameraMaxZ) {
				reset = true;
				pos.z -= height;
			}
			if (pos.z < cameraMinZ) {
				reset = true;
				pos.z += height;	
			}
			// The trail is cleared on a wrap so it does not draw a streak across the area.
			if (reset) {
				go.transform.position = pos;
				var trail = go.GetComponentInChildren<TrailRenderer>();
				if (trail != null) {
					trail.Clear();
				}
				// The density check is repeated only on a wrap, so a change to density takes
				// effect as elements wrap.
				var testDens = (float)elemIndex/(float)maxElems;
				if (go.activeSelf && density <= testDens) {
					go.SetActive(false);
				}
				if (!go.activeSelf && density > testDens) {
					go.SetActive(true);
				}
			}
			
			elemIndex++;
		}
	}

	void InitVolume() {
		// Destroy is deferred to the end of the frame, so the children can be iterated while they
		// are removed.
		foreach (Transform t in transform) {
			Destroy(t.gameObject);
		}

		for (var n = 0; n < maxElements; n++) {
			var go = Instantiate(prefab);
			go.transform.parent = transform;
			var pos = Camera.main.transform.position;
			// With int arguments, Random.Range excludes the upper bound and returns whole numbers,
			// so positions and heights fall on a unit grid from the lower value up to the upper
			// minus one.
			pos.x += Random.Range(-width/2, width/2);
			pos.z += Random.Range(-height/2, height/2);
			pos.y = Random.Range(far, near);
			go.transform.position = pos;
			var localDens = (float)n / (float)maxElements;
			if (go.activeSelf && density <= localDens) {
				go.SetActive(false);
			}
			if (!go.activeSelf && density > localDens) {
				go.SetActive(true);
			}
		}
	}
}
