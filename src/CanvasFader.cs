/*
 * Fades a CanvasGroup toward peakAlpha or toward zero each frame, moving one alpha unit per
 * transitionTime seconds of unscaled time, so fades keep running while the game is paused. Setting
 * Visible only records the target state and reactivates the object. Update does the fading and,
 * when disableOnFade is set, deactivates the object once alpha reaches zero.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class CanvasFader : MonoBehaviour {

	public float transitionTime = 1.0f;
	public float peakAlpha = 1.0f;


	private CanvasGroup canvasGroup;
	private float currentAlpha;
	private bool _visible;

	public bool Visible {
		get { return _visible; }
		set {
			_visible = value;
			if (_visible) {
				gameObject.SetActive(true);
			}
		}
	}

	public float Alpha {
		get {
			return currentAlpha;
		}
		set {
			currentAlpha = value;
			canvasGroup.alpha = value;
		}
	}

	public bool startVisible = true;
	public bool disableOnFade = true;

	void Awake() {
		canvasGroup = GetComponent<CanvasGroup>();
		if (canvasGroup == null) {
			Debug.Log(this + " requires CanvasGroup");
			enabled = false;
		}
		// A zero or negative time would divide by zero in Update, so it is raised to a tiny value
		// that makes fades effectively instant.
		if (transitionTime <= 0) {
			transitionTime = 0.001f;
		}
		if (startVisible) {
			_visible = true;
			gameObject.SetActive(true);
			canvasGroup.alpha = peakAlpha;
			currentAlpha = peakAlpha;
		} else {
			if (!_visible) {
				canvasGroup.alpha = 0;
				currentAlpha = 0;
			}
		}
	}

	void Update() {
		if (Visible) {
			if (currentAlpha < peakAlpha) {
				// Example: a transitionTime of 0.5 adds 2 per second, so a peakAlpha of 1 is
				// reached from 0 in half a second.
				currentAlpha += (1.0f / transitionTime) * Time.unscaledDeltaTime;
			} else {
				currentAlpha = peakAlpha;
			}
		} else {
			if (currentAlpha > 0) {
				currentAlpha -= (1.0f / transitionTime) * Time.unscaledDeltaTime;
			} else {
				currentAlpha = 0;
				if (disableOnFade) {
					gameObject.SetActive(false);
				}
			}
		}
		currentAlpha = Mathf.Clamp(currentAlpha, 0, peakAlpha);
		canvasGroup.alpha = currentAlpha;
	}

}
