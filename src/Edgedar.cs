/*
 * Places markers for off-screen targets at the edge of the canvas. Each EdgedarIcon calls
 * PositionIcon every frame. That method flattens the target and the camera onto the ground plane
 * and casts a ray from the camera toward the target against the side frustum planes. The icon is
 * pinned where that ray leaves the view, and icons whose targets are on or near the screen are
 * marked invisible. GetScreenPos and GetReticuleSize turn world positions into anchored canvas
 * positions measured from the canvas centre.
 */
using UnityEngine;

public class Edgedar : MonoBehaviour {
	Canvas canvas;

	private CanvasFader _fader;
	public CanvasFader Fader {
		get {
			if (_fader == null) {
				_fader = GetComponent<CanvasFader>();
			}
			return _fader;
		}
	}

	RectTransform canvasRect;
	Camera gameCamera;
	public Ship MissileLock { get; set; }

	void Awake() {
		canvas = GetComponent<Canvas>();
		_fader = GetComponent<CanvasFader>();
		canvasRect = GetComponent<RectTransform>();
		gameCamera = Manager<Player>.Instance.cameraController.gameCamera;
	}

	/// <summary>
	/// Creates the target's own icon prefab under this canvas, keeping its world position, and
	/// links the icon back to this Edgedar. The caller sets icon.target.
	/// </summary>
	public EdgedarIcon RegisterEdgedarTarget(EdgedarTarget target) {
		var icon = Instantiate(target.edgedarPrefab);
		icon.transform.SetParent(canvas.transform, true);
		icon.edgedar = this;
		return icon;
	}

	public void PositionIcon(EdgedarIcon icon) {
		Vector3 pos = icon.target.transform.position;
		pos.y = 0;
		Vector3 camPos = gameCamera.transform.position;
		camPos.y = 0;
		float dist = Vector3.Distance(pos, camPos);

		Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(gameCamera);
		Ray viewRay = new Ray(camPos, pos - camPos);
		Vector3 edgePos = Vector3.zero;
		float edgeDist = Mathf.Infinity;
		bool isOffscreen = false;
		bool isOnscreen = false;

		// The first four planes from CalculateFrustumPlanes are the left, right, bottom and top
		// planes, so the near and far planes are ignored. A hit counts only if it is closer than
		// the target, meaning the target lies beyond that edge, and the nearest such hit wins.
		for (int i = 0; i < 4; i++) {
			Plane fp = frustumPlanes[i];
			float d;
			if (fp.Raycast(viewRay, out d)) {
				if (d < edgeDist && dist > d) {
					edgePos = viewRay.GetPoint(d);
					edgeDist = d;
					isOffscreen = true;
					// A target less than 10 units past the edge counts as near screen, so its icon
					// is hidden before the target visibly crosses into view.
					if (d + 10 > dist) {
						isOnscreen = true;
					}
				}
			}
		}

		// When the target has a collider, testing its bounds against the frustum replaces the
		// 10-unit rule for deciding near screen.
		if (icon.target.visualCollider != null) {
			isOnscreen = GeometryUtility.TestPlanesAABB(frustumPlanes, icon.target.visualCollider.bounds);
		}

		icon.offscreen = isOffscreen;
		icon.nearscreen = isOnscreen;

		Vector2 cameraEdge;
		if (isOffscreen) {
			cameraEdge = gameCamera.WorldToViewportPoint(edgePos);
			if (isOnscreen) {
				icon.Visible = false;
			} else {
				icon.Visible = true;
			}
		} else {
			cameraEdge = gameCamera.WorldToViewportPoint(pos);
			icon.Visible = false;
		}
		// Shifts the icon inward by half its size so it sits wholly inside the canvas. At viewport
		// x 0 it moves right by half its width, at 1 it moves left by half, and at 0.5 it does not
		// move.
		float x = Mathf.Lerp(icon.RectTransform.rect.width / 2, -icon.RectTransform.rect.width / 2, cameraEdge.x);
		float y = Mathf.Lerp(icon.RectTransform.rect.height / 2, -icon.RectTransform.rect.height / 2, cameraEdge.y);
		Vector2 position = new Vector2(
			cameraEdge.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f + x, 
			cameraEdge.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f + y
			);

		icon.RectTransform.anchoredPosition = position;
	}

	/// <summary>
	/// Viewport 0..1 maps to -size/2..+size/2, so the viewport centre (0.5, 0.5) gives (0, 0).
	/// </summary>
	public Vector2 GetScreenPos(Vector3 worldPos) {
		Vector2 cameraEdge = gameCamera.WorldToViewportPoint(worldPos);
		Vector2 position = new Vector2(cameraEdge.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
		  cameraEdge.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f);
		return position;
	}

	/// <summary>
	/// Returns how many canvas units a world radius spans horizontally at the target. It projects
	/// the centre and a point offset by the radius along world x, then takes the gap between them.
	/// </summary>
	public float GetReticuleSize(Vector3 target, float radius) {
		Vector3 cv = gameCamera.WorldToViewportPoint(target);
		Vector2 cp = new Vector2(cv.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f, cv.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f);
		cv = gameCamera.WorldToViewportPoint(new Vector3(target.x + radius, target.y, target.z));
		Vector2 op = new Vector2(cv.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f, cv.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f);
		return Mathf.Abs(cp.x - op.x);
	}
}
