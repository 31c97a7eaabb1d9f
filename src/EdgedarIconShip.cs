/*
 * Ship marker that adds a lock reticule. The reticule fades in over half a second while the
 * Edgedar's missile lock is on this icon's target, and fades out otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class EdgedarIconShip : EdgedarIcon {
	public Image lockReticule;

	/// <summary>
	/// The reticule starts fully transparent.
	/// </summary>
	protected override void Start() {
		base.Start();
		Color c = lockReticule.color;
		c.a = 0;
		lockReticule.color = c;
	}

	protected override void Update() {
		base.Update();
		if (edgedar == null) {
			return;
		}
		Color c = lockReticule.color;
		if (edgedar.MissileLock != null && edgedar.MissileLock.EdgedarTarget == target) {
			c.a = Mathf.MoveTowards(c.a, 1, Time.deltaTime * 2);
		} else {
			c.a = Mathf.MoveTowards(c.a, 0, Time.deltaTime * 2);
		}
		lockReticule.color = c;
	}
}
