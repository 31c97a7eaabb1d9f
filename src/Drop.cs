/*
 * Base for collectable pickups: CanBePickedUpBy rejects null or dead modules, and PickedUp plays
 * the pickup sound, starts an EffectFade and turns off colliders so the object stops triggering
 * further pickups.
 */
using UnityEngine;

public abstract class Drop : MonoBehaviour {

	private Collider _collider;

	private Rigidbody _rigid;

	public Collider Collider { get {
			// Searched once on this object and its children, then cached.
			if(_collider == null) {
				_collider = GetComponentInChildren<Collider>();
			}
			return _collider;
		} }

	public Rigidbody Rigid { get {
			if(_rigid == null) {
				_rigid = GetComponent<Rigidbody>();
			}
			return _rigid;
		} }

	public virtual bool CanBePickedUpBy(ShipModule module) {
		if (module == null) {
			return false;
		}
		if (!module.IsAlive) {
			return false;
		}
		return true;
	}

	public virtual void PickedUp(Ship ship) {
		SoundManager.PlaySound(SoundManager.GameSound.PICKUP_DEFAULT, transform.position, 0.5f);

		// Start turning into an effect

		gameObject.AddComponent<EffectFade>();

		// And disable the collider
		foreach (var collider in GetComponents<Collider>()) {
			// Only colliders on this object itself are turned off, not those on children.
			collider.enabled = false;
		}
	}

}
