/*
 * Parallax field centred on this object. On Start it fills its near, medium and far regions with
 * randomly chosen elements scattered around the main camera. Each LateUpdate wraps elements that
 * leave a region's area to the opposite side. An element is shown only when GetLocalDensity at its
 * spot exceeds its index share of the list, so denser spots show more elements. maxRange,
 * innerRadius and peakDensity are saved and restored through ParallaxData.
 */
using UnityEngine;

public class ParallaxVolume : PersistentObject {
	[Range(0, 1)]
	public float peakDensity = 1f;	
	public float maxRange = 100f;
	[Tooltip("Density falls off at this power. 0.5 = SqrRt 1 = Linear, 2 = Squared.")]
	public float falloff = 1f;
	[Tooltip("If greater than 0, the parallax volume will be a hollow disc (e.g., asteroid belt)")]
	public float innerRadius;
	/// <summary>
	/// Density at the camera's position with y set to 0, refreshed on every UpdateVolume call.
	/// </summary>
	public float currentDensity;
	
	Camera targetCamera;
	public ParallaxRegion near;
	public ParallaxRegion medium;
	public ParallaxRegion far;

	protected override void Start () {
		// targetCamera must be set before InitVolume, which places elements around it.
		base.Start();
		targetCamera = Camera.main;
		InitVolume(near);
		InitVolume(medium);
		InitVolume(far);
	}

	void LateUpdate () {
		UpdateVolume(near);
		UpdateVolume(medium);
		UpdateVolume(far);
	}

	/// <summary>
	/// With no inner radius, density falls from peakDensity at the centre to 0 at maxRange. With an
	/// inner radius, it peaks halfway between innerRadius and maxRange. For example, inner 40 and max
	/// 100 peak at 70 and are zero outside the 40 to 100 band.
	/// </summary>
	protected virtual float GetLocalDensity(Vector3 pos) {
		var dist = Vector3.Distance(Position, pos);
		if (innerRadius <= 0) {
			// Example: maxRange 100, falloff 2 and distance 50 give peakDensity * 0.25.
			return peakDensity * Mathf.Pow(Mathf.Clamp(1f - dist/maxRange, 0f, 1f), falloff);	
		} 

		var peakDist = (maxRange + innerRadius)/2;
		var fullMax = maxRange - innerRadius;
		var dist2 = Mathf.Abs(dist - peakDist);
		if (dist2 > fullMax / 2f) {
			return 0f;
		}
		// Example: inner 40, max 100 and distance 85 give dist2 15 against a half-width of 30, so
		// the result is peakDensity * 0.5^falloff.
		return peakDensity * Mathf.Pow(Mathf.Clamp(1f - dist2/(fullMax/2f), 0f, 1f), falloff);
	}

	void InitVolume(ParallaxRegion volume) {
		// A region with no prefab selections is left unpopulated.
		if (volume == null || volume.selections.Count == 0) {
			return;
		}
		volume.Init();

		// Leftover children are removed; Destroy is deferred to the end of the frame.
		foreach (Transform t in volume.container) {
			Destroy(t.gameObject);
		}

		// elements keeps the spawned transforms in creation order, and UpdateVolume uses each
		// index as that element's threshold.
		volume.elements = new Transform[volume.maxElements];
		for (var n = 0; n < volume.maxElements; n++) {
			var go = CreateElement(volume);
			var pos = targetCamera.transform.position;
			pos.x += Random.Range(-volume.width/2, volume.width/2);
			pos.z += Random.Range(-volume.height/2, volume.height/2);
			// These float ranges give continuous positions; heights run from far up to near.
			pos.y = Random.Range(volume.far, volume.near);
			go.transform.position = pos;
			var localDens = GetLocalDensity(pos);
			var testDens = (float)n / (float)volume.maxElements;
			// Example: with 100 elements and density 0.3 at the spot, element 29 (0.29) is shown
			// and element 30 is hidden.
			if (go.activeSelf && localDens <= testDens) {
				go.SetActive(false);
			}
			if (!go.activeSelf && localDens > testDens) {
				go.SetActive(true);
			}
			volume.elements[n] = go.transform;
		}
	}


	void UpdateVolume(ParallaxRegion volume) {
		if (volume.container == null) {
			return;
		}
		var pos = targetCamera.transform.position;
		// y is zeroed before measuring, so currentDensity ignores the camera's height.
		pos.y = 0f;
		currentDensity = GetLocalDensity(pos);
		var cameraMinX = targetCamera.transform.position.x - volume.width/2;
		var cameraMaxX = targetCamera.transform.position.x + volume.width/2;
		var cameraMaxZ = targetCamera.transform.position.z + volume.height/2;
		var cameraMinZ = targetCamera.transform.position.z - volume.height/2;


		var elemIndex = 0;
		var maxElems = volume.elements.Length;
		for (var i = 0; i < maxElems; i++, elemIndex++) {
			var e = volume.elements[i];
			var go = e.gameObject;
			var reset = false;
			var ePos = e.position;
			// Because of the else branches, each axis wraps by at most one width or height per
			// frame.
			if (ePos.x < cameraMinX) {
				reset = true;
				ePos.x += volume.width;
			}
			else if (ePos.x > cameraMaxX) {
				reset = true;
				ePos.x -= volume.width;
			}
			if (ePos.z > cameraMaxZ) {
				reset = true;
				ePos.z -= volume.height;
			}
			else if (ePos.z < cameraMinZ) {
				reset = true;
				ePos.z += volume.height;	
			}
			if (reset) {
				go.transform.position = ePos;
				var trail = go.GetComponentInChildren<TrailRenderer>();
				if (trail != null) {
					trail.Clear();
				}
				// Density is checked only on a wrap, so the field fills in or thins out as
				// elements wrap into new areas.
				var testDens = GetLocalDensity(ePos);
				var thresh = (float)elemIndex/(float)maxElems;
				if (go.activeSelf && testDens <= thresh) {
					go.SetActive(false);
				}
				if (!go.activeSelf && testDens > thresh) {
					go.SetActive(true);
				}
			}
			
		}
	}

	protected virtual GameObject CreateElement(ParallaxRegion volume) {
		// The element is parented to the region's container so a later InitVolume can clear it.
		return Instantiate(volume.ChooseElement(), volume.container);
	}

	public override void LoadFromData(PersistentData data) {
		base.LoadFromData(data);
		// data must be ParallaxData; otherwise the cast throws InvalidCastException.
		var pData = (ParallaxData)data;
		maxRange = pData.maxRange;
		innerRadius = pData.innerRadius;
		peakDensity = pData.peakDensity;
	}

	public override PersistentData GetSaveData() {
		var data = new ParallaxData();
		data.maxRange = maxRange;
		data.innerRadius = innerRadius;
		data.peakDensity = peakDensity;
		PopulateDefaultSave(data);
		return data;
	}
}

[System.Serializable]
public class ParallaxData : PersistentData {
	public float maxRange;
	public float innerRadius;
	public float peakDensity;
}
