/*
 * Drives a pooled fighter's gun and death. Each frame it waits out the fire interval, then
 * raycasts forward and fires only when an enemy Health lies within attackRange. Recommission
 * subscribes to Health.OnKilled, and the kill handler fades the object with SmoothRemove, spawns a
 * death effect moving with the fighter, and returns it to the pool when the fade ends.
 */
using UnityEngine;

public class Fighter : MonoBehaviour, IPoolableComponent {

	public Projectile projectilePrefab;

	public float attackDamage;
	public float fireRate = 2;

	public float attackRange = 10;
	public float projectileSpeed;

	public GameObject deathEffect;

	public LayerMask targetLayers;

	private Drone _drone;
	private Rigidbody _rigid;
	private Health _health;
	private Owner _owner;

	private Ship _targetShip;

	// Pooling
	private PooledObject pooled;



	public Ship TargetShip {
		get { return _targetShip; }
		set {
			_targetShip = value;
			Drone.Target = _targetShip.transform;
		}
	}

	public Rigidbody Rigid {
		get {
			if(_rigid == null) {
				_rigid = GetComponent<Rigidbody>();
			}
			return _rigid;
		}
	}
	public Drone Drone {
		get {
			if(_drone == null) {
				_drone = GetComponent<Drone>();
			}
			return _drone;
		}
	}
	public Health Health {
		get {
			if(_health == null) {
				_health = GetComponent<Health>();
			}
			return _health;
		}
	}
	public Owner Owner {
		get {
			if(_owner == null) {
				_owner = GetComponent<Owner>();
			}
			return _owner;
		}
	}

	private RaycastHit[] hitCache = new RaycastHit[10];

	private float fireTimer = 0;

	// Use this for initialization
	void Start () {
		pooled = GetComponent<PooledObject>();
		Recommission();
	}
	
	// Update is called once per frame
	void Update () {
		// The timer grows only while below the interval (0.5 s at fireRate 2) and then waits there
		// until Fire resets it, so the fighter shoots on the first frame an enemy crosses the ray.
		if(fireTimer > 1f/fireRate) {
			var fireDirection = transform.TransformDirection(Vector3.forward);
			// Hits beyond the ten slots of hitCache are not reported.
			var hits = Physics.RaycastNonAlloc(transform.position, fireDirection, hitCache, attackRange, targetLayers);
			for (int i = 0; i < hits; i++) {
				var hit = hitCache[i];
				var health = hit.collider.GetComponent<Health>();
				if (health != null && Owner.IsEnemy(health.Owner)) {
					Fire();
					break;
				}
			}
		} else {
			fireTimer += Time.deltaTime;
		}
	}

	public void Recommission() {
		// Removing before adding keeps a single subscription however often Recommission runs.
		Health.OnKilled -= OnKilled;
		Health.OnKilled += OnKilled;
	}

	private void Fire() {
		var proj = Instantiate(projectilePrefab);
		proj.transform.position = transform.position;
		proj.transform.rotation = transform.rotation;
		// Adds the fighter's own velocity so shots keep pace with a moving shooter.
		proj.Rigidbody.velocity = Rigid.velocity + transform.forward*projectileSpeed;
		// Range divides by the current speed, so the velocity must be set first.
		proj.Range = attackRange;
		proj.damage = attackDamage;
		proj.Owner.teamId = Owner.teamId;

		fireTimer = 0;
	}

	void OnKilled(Health health) {
		var fade = gameObject.AddComponent<SmoothRemove>();
		fade.minLife = 0.25f;
		fade.OnRemoveComplete = Die;

		// Turn into explosion effect
		if (deathEffect != null) {
			var effect = PrefabManager.GetInstance(deathEffect);
			effect.transform.position = transform.position;

			var effectRigid = effect.GetComponent<Rigidbody>();

			if(effectRigid != null) {
				effectRigid.velocity = Rigid.velocity;
			}
		}
	}

	private void Die() {
		pooled.Decommission();
	}
}
