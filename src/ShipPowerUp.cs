/*
 * Timed stat modifier for one ship. AddToShip registers it with the ship's stats and parents it to
 * the ship; after duration seconds it unregisters, fades and destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipPowerUp : MonoBehaviour, IStatModifier {

	public Stat stat;
	public int amount;
	public float duration;

	private List<Stat> modifiers;

	private Ship ship;

	private float timer;
	private bool done;

	public int GetModifier(Stat stat) {
		// After expiry it contributes zero even if still asked.
		if (stat == this.stat && !done) {
			return amount;
		}
		return 0;
	}

	public int GetModifier(Stat stat, Vector3 coordinates) {
		return 0;
	}

	public List<Stat> GetModifies() {
		if (modifiers == null) {
			modifiers = new List<Stat>();
			modifiers.Add(stat);
		}
		return modifiers;
	}

	void Update() {
		timer += Time.deltaTime;
		if (timer > duration && !done) {
			var fade = gameObject.AddComponent<SmoothRemove>();
			fade.OnRemoveComplete = OnRemoveComplete;
			// done makes the expiry steps run once.
			done = true;
			if (ship != null) {
				ship.Stats.RemoveStatModifier(this);
			}
		}
	}

	void OnRemoveComplete() {
		Destroy(gameObject);
	}

	public void AddToShip(Ship ship) {
		this.ship = ship;
		ship.Stats.AddStatModifier(this);
		transform.parent = ship.transform;
		transform.localPosition = Vector3.zero;
	}

}
