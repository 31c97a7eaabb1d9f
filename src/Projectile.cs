/*
 * Base for pooled shots that live for range/speed seconds and hit the first enemy Health they
 * touch. Setting Range turns it into a lifetime, so the Rigidbody velocity must be set first. On a
 * hit it deals damage, spawns an impact effect, plays a sound and dies, going back to the pool if
 * pooled and being destroyed otherwise.
 */
using UnityEngine;

using Sirenix.OdinInspector;

[RequireComponent(typeof(Rigidbody))]
public class Projectile : MonoBehaviour, IPoolableComponent {

	[ReadOnlyAttribute]
	public float damage;

	public GameObject impactEffect;

	private PooledObject pooled;

	private Owner _owner;
	private Rigidbody _rigid;

	protected float maxLife;

	private float _age;
	private float _range;

	public Rigidbody Rigidbody {
		get {
			// Unity's overloaded == makes this true for a destroyed object, so callers get null
			// instead of an exception.
			if(this == null) {
				return null;
			}
			if(_rigid == null) {
				_rigid = GetComponent<Rigidbody>();
			}
			return _rigid;
		}
	}

	public Owner Owner {
		get {
			if(_owner == null) {
				_owner = GetComponent<Owner>();
			}
			if(_owner == null) {
				// Adds an Owner when none exists, so team checks have one to read.
				_owner = gameObject.AddComponent<Owner>();
			}
			return _owner;
		}
	}

	public float Age {
		get { return _age; }
	}

	public float Range {
		get { return _range; }
		set {
			var speed = Rigidbody.velocity.magnitude;
			if (speed <= 0) {
				Debug.LogError("Projectile velocity is zero");
				return;
			}
			_range = value;
			// Range 10 at speed 40 gives a lifetime of 0.25 s.
			maxLife = _range/speed;
		}
	}

	public GameObject GameObject {
		get { return gameObject; }
	}


	// Unity methods

	protected virtual void Awake() {
		pooled = GetComponent<PooledObject>();
	}
	
	protected virtual void Update () {
		
		_age += Time.deltaTime;

		if(_age > maxLife) {
			Die();
		}
	}

	protected virtual void Die() {
		if (pooled != null) {
			pooled.Decommission();
		} else {
			Destroy(gameObject);
		}
	}

	void OnTriggerEnter(Collider other) {
		var health = other.GetComponent<Health>();

		if (health != null && health.IsAlive && Owner.IsEnemy(health.Owner)) {
			health.TakeDamage(damage);

			if (impactEffect != null) {
				var impact = PrefabManager.GetInstance(impactEffect);
				impact.transform.position = transform.position;
				impact.transform.rotation = transform.rotation;

				var rigid = impact.GetComponent<Rigidbody>();
				if(rigid != null && health.Rigidbody != null) {
					// The effect mostly follows the target, carrying only a little of the shot's
					// motion.
					rigid.velocity = Rigidbody.velocity * 0.02f + health.Rigidbody.velocity * 0.5f;
				}
			}

			SoundManager.PlaySound(SoundManager.GameSound.PROJECTILE_IMPACT, transform.position, 0.15f);

			Die();
		}
	}

	public virtual void Recommission() {
		_age = 0;
	}
}
