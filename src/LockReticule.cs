/*
 * Draws the missile-lock reticule on the Edgedar canvas. When the lock changes, the reticule jumps
 * to the player's screen position at a size of 2000 units. Each frame after that it shrinks toward
 * 2.5 times the target's on-screen radius plus a margin, follows the target and fades in. With no
 * lock, it fades out.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockReticule : MonoBehaviour {
	Edgedar edgedar;
	RectTransform rectTrans;
	Image image;

	Vector2 outsize = new Vector2(2000, 2000);
	Ship currentLock;
	bool snappingIn = false;

	void Awake() {
		edgedar = GetComponentInParent<Edgedar>();
		if (edgedar == null) {
			Debug.LogWarning(this + " expected to be beneath an Edgedar in hierarchy");
		}
		rectTrans = GetComponent<RectTransform>();
		image = GetComponent<Image>();
		rectTrans.sizeDelta = outsize;
	}
	private void LateUpdate() {
		if (currentLock != edgedar.MissileLock) {
			currentLock = edgedar.MissileLock;
			// New lock target
			rectTrans.anchoredPosition = edgedar.GetScreenPos(Player.PlayerPosition);
			rectTrans.sizeDelta = outsize;
		}
		Color color = image.color;
		if (currentLock != null) {
			color.a = Mathf.MoveTowards(color.a, 1, Time.deltaTime * 2);
			// Example: a radius spanning 20 canvas units gives (20 + 2) * 2.5 = 55.
			float size = (edgedar.GetReticuleSize(currentLock.Position, currentLock.Radius) + 2) * 2.5f;
			// Shrinks by 6000 units per second, so going from 2000 to the target size takes about
			// a third of a second.
			rectTrans.sizeDelta = Vector2.MoveTowards(rectTrans.sizeDelta, new Vector2(size, size), Time.deltaTime * 6000);
			// t grows toward 1 as the size nears its goal, so the rotation settles to zero as the
			// reticule closes in.
			float t = (size / rectTrans.sizeDelta.x);
			rectTrans.eulerAngles = Vector3.Lerp(rectTrans.eulerAngles, Vector3.zero, t);
			rectTrans.anchoredPosition = edgedar.GetScreenPos(currentLock.Position);
		} else {
			color.a = Mathf.MoveTowards(color.a, 0, Time.deltaTime * 2);
		}
		image.color = color;
	}
}
