/*
 * Marker for one EdgedarTarget. Each frame it asks its Edgedar to position it, eases its colour
 * toward the target's colour, and points the directional image away from the canvas centre. Its
 * alpha fades with the target's distance from the player. Once the target or the Edgedar is gone,
 * it fades out and then destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class EdgedarIcon : MonoBehaviour {
	public const float MAX_RANGE = 1200f;
	public Image directional;
	public Image icon;
	[System.NonSerialized]public EdgedarTarget target;
	[System.NonSerialized]public Edgedar edgedar;

	public bool Visible { get; set; }

	[System.NonSerialized]public bool offscreen;
	[System.NonSerialized]public bool nearscreen;
	RectTransform rectTrans;
	CanvasGroup canvasGroup;
	Color currentColor;

	#region getter-setters
	public RectTransform RectTransform {
		get { return rectTrans; }
	}
	#endregion

	private RectTransform directionalRect;

	// Use this for initialization
	protected virtual void Start () {
		rectTrans = GetComponent<RectTransform>();
		canvasGroup = GetComponent<CanvasGroup>();
		directionalRect = directional.GetComponent<RectTransform>();
		currentColor = Color.black;
	}
	protected virtual void Update() {
		// Destoryed
		if (edgedar == null || target == null) {
			Visible = false;
			// Destruction waits until the fade-out has reached zero.
			if (canvasGroup.alpha == 0) {
				Destroy(gameObject);
			}
		} else {
			edgedar.PositionIcon(this);

			if (currentColor != target.iconColor) {
				// Each frame closes 20% of the remaining colour gap, so the speed of the change
				// depends on frame rate.
				currentColor = Color.Lerp(currentColor, target.iconColor, 0.2f);
				icon.color = currentColor;
				directional.color = currentColor;
			}
			float angle = Mathf.Atan2(rectTrans.anchoredPosition.y, rectTrans.anchoredPosition.x) * Mathf.Rad2Deg;
			directionalRect.eulerAngles = new Vector3(0, 0, angle);
		}
		float a = 1f;
		if (!Visible) {
			a = 0;
		} else {
			float td = Vector3.Distance(target.transform.position, Player.PlayerPosition);
			// Alpha falls off with the square of closeness. At 600 of 1200 units, 0.5 squared
			// gives 0.25, and at 1200 units or more the result is 0 because Lerp clamps.
			a = Mathf.Lerp(1f, 0f, td / MAX_RANGE);
			a *= a;
		}

		// Alpha moves by at most 2 per second, so a full fade takes half a second.
		canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, a, Time.deltaTime * 2);
	}
}
