/*
 * Deals one delayed burst of area damage. Update ages the object, and once age passes damageDelay
 * it calls DealDamage a single time. Recommission resets the timer and flag so a pooled instance
 * can burst again.
 */
using UnityEngine;

public class AOEBurst : MonoBehaviour, IPoolableComponent {
	[System.NonSerialized]
	public float maxDamage;
	public float blastRadius;
	public float damageDelay;

	float _damage;
	float age;
	bool damageDealt;
	public LayerMask damageLayers;

	void Update () {
		age += Time.deltaTime;
		if (age > damageDelay && !damageDealt) {
			DealDamage();
			damageDealt = true;
		}
	}

	void DealDamage() {
		var hits = Physics.OverlapSphere(transform.position, blastRadius, damageLayers);
		foreach (var h in hits) {
			var victim = h.GetComponent<Health>();
			if (victim != null && victim.IsAlive) {
				// Distance is measured to the victim's transform, not its collider, so a collider
				// can overlap the sphere while its centre lies outside blastRadius and takes no
				// damage.
				var dist = Vector3.Distance(transform.position, victim.transform.position);
				if (dist < blastRadius) {
					// Damage falls off with distance: at half the radius, percent is 0.5^1.5 ≈
					// 0.35, so the victim takes about 65% of maxDamage.
					var percent = Mathf.Pow(dist / blastRadius, 1.5f);
					var damage = Mathf.Lerp(maxDamage, 0f, percent);
					victim.TakeDamage(damage);
				}
			}
		}
	}

	public void Recommission () {
		age = 0f;
		damageDealt = false;
	}
}
