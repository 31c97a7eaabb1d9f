/*
 * Pulls a Drop toward a Ship. Each frame it follows the ship, moves the drop toward it at a speed
 * that grows over time, and draws each line as a wobbling segment from the ship to the drop. It
 * destroys itself when the drop comes within 1 unit (after PickedUp), when the drop is farther
 * than maxDistance (re-enabling the drop's collider), or when either end is gone.
 */
using UnityEngine;
using System.Collections.Generic;

public class TractorBeam : MonoBehaviour {
	public List<LineRenderer> lines;
	public float startAttract = 15f;
	public float attractAccel = 2f;
	[System.NonSerialized]
	public float maxDistance;
	[System.NonSerialized]
	public Ship ship;
	[System.NonSerialized]
	public Drop drop;
	float timer;
	float attract;

	void Start() {
		attract = startAttract;
	}

	void Update() {
		if (drop == null || ship == null) {
			Destroy(gameObject);
			return;
		}

		transform.position = ship.Position;
		
		timer += Time.deltaTime;
		// Example: with startAttract 15 and attractAccel 2, the pull speed after 2 seconds is 19
		// units per second.
		attract += attractAccel * Time.deltaTime;

		// MoveTowards never overshoots, so the drop stops exactly at the ship.
		drop.transform.position = Vector3.MoveTowards(drop.transform.position, ship.Position, attract * Time.deltaTime);
		var dist = Vector3.Distance(drop.transform.position, ship.Position);
		if (dist < 1f) {
			drop.PickedUp(ship);
			Destroy(gameObject);
		}
		// Destroy takes effect at the end of the frame, so the lines below are still updated this
		// frame.
		if (dist > maxDistance) {
			Destroy(gameObject);
			drop.Collider.enabled = true;
		}
		for (var l = 0; l < lines.Count; l++) {
			var line = lines[l];
			var wave = drop.transform.position - ship.Position;
			// Each line is phase-shifted by 2 radians and circles 1.5 units around the drop's
			// offset in X and Z.
			wave.x += Mathf.Cos(timer + l * 2) * 1.5f;
			wave.z += Mathf.Sin(timer + l * 2) * 1.5f;
			line.SetPosition(0, Vector3.zero);
			line.SetPosition(1, wave);
		}
	}
}
