/*
 * Controls a pooled homing missile through its Drone and Health. Each frame it may pick a target
 * ahead, arms after 0.75 s, and detonates by killing its own Health when armed and near the target
 * or touching an enemy. When the flight time range/speed runs out it disarms and dies. OnKilled
 * fades it back to the pool, and only an armed missile spawns the blast and plays its sound.
 */
using UnityEngine;

public class Missile : MonoBehaviour, IPoolableComponent {

	private const float SPHERECAST_RADIUS = 25f;
	private const float SPHERECAST_DISTANCE = 150f;

	public bool autoTarget;

	public float detonateRange;

	public GameObject detonatePrefab;

	[System.NonSerialized]
	public float damage;
	[System.NonSerialized]
	public float range;



	private Drone _drone;
	private Rigidbody _rigid;
	private PooledObject pooled;
	private Health _health;
	private Health _target;

	private bool armed = false;

	private float age = 0;

	public Drone Drone { get {
			if(_drone == null) {
				_drone = GetComponent<Drone>();
			}
			return _drone;
		} }

	public Health Health { get {
			if(_health == null) {
				_health = GetComponent<Health>();
			}
			return _health;
		} }
	public Owner Owner { get { return Health.Owner; } }

	public Health Target { get { return _target; } set {
			_target = value;
			if(_target != null) {
				// A null value leaves the Drone aiming at its previous target.
				Drone.Target = _target.transform;
			}
		} }

	private Rigidbody Rigid {
		get {
			if(_rigid == null) {
				_rigid = GetComponent<Rigidbody>();
			}
			return _rigid;
		}
	}

	// Use this for initialization
	void Awake () {
		pooled = GetComponent<PooledObject>();
		targetMask = LayerMask.GetMask("Ship");
	}

	private LayerMask targetMask;

	private RaycastHit[] hitBuffer = new RaycastHit[16];

	// Update is called once per frame
	protected void Update () {
		if (Target == null && autoTarget) {
			Target = ChooseTarget();
		}

		if (Target != null) {
			var fixedTarget = Target.transform.position;

			var distance = Vector3.Distance(transform.position, fixedTarget);
			if(distance < detonateRange && armed) {
				Health.Kill();
			}
		}

		age += Time.deltaTime;
		// Arming window: range 300 at speed 100 gives 3 s, so the missile is armed from 0.75 s to
		// 3 s.
		if (age > 0.75f && age < range/Drone.speed) {
			armed = true;
		}

		// Disarming first means an expired missile dies without a blast.
		if(Health.IsAlive && age > range/Drone.speed) {
			armed = false;
			Health.Kill();
		}
	}

	void OnTriggerEnter(Collider other) {
		if (!armed) {
			return;
		}
		// Contact detonation needs a current target and an owner to compare teams.
		if (Target != null && Owner != null) {
			var health = other.GetComponent<Health>();
			if(health != null && Owner.IsEnemy(health.Owner)) {
				Health.Kill();
			}
		}
	}

	public void Recommission() {
		age = 0;
		armed = false;
		transform.rotation = Quaternion.identity;

		// OnKilled unsubscribes itself, so each reuse subscribes again; removing first avoids a
		// double handler.
		Health.OnKilled -= OnKilled;
		Health.OnKilled += OnKilled;
	}

	private Health ChooseTarget() {
		// Starts 5 units ahead of the nose and sweeps a 25 unit sphere 150 units forward on the
		// Ship layer.
		var ray = new Ray(transform.position + transform.forward*5, transform.forward);
		var hits = Physics.SphereCastNonAlloc(ray, SPHERECAST_RADIUS, hitBuffer, SPHERECAST_DISTANCE, targetMask);
		Health closestTarget = null;
		float bestDist = float.MaxValue;
		for (int i = 0; i < hits; i++) {
			var hit = hitBuffer[i];
			var hitHealth = hit.collider.GetComponent<Health>();
			if (hitHealth != null && hitHealth.IsAlive && Owner.IsEnemy(hitHealth.Owner)) {
				// This is a good target
				var sqrMagnitude = Vector3.SqrMagnitude(transform.position - hit.point);
				if (sqrMagnitude < bestDist) {
					closestTarget = hitHealth;
					bestDist = sqrMagnitude;
				}
			}
		}
		return closestTarget;
	}

	void OnKilled(Health health) {
		health.OnKilled -= OnKilled;

		// Other stuff
		var fade = gameObject.AddComponent<SmoothRemove>();
		fade.minLife = 0.25f;
		fade.OnRemoveComplete = pooled.Decommission;
		
		// Turn into explosion effect
		if (armed) {
			var effect = PrefabManager.GetInstance(detonatePrefab);
			SoundManager.PlaySound(SoundManager.GameSound.MISSILE_BLAST, transform.position, 1);
			effect.transform.position = transform.position;

			var burst = effect.GetComponent<AOEBurst>();
			// The blast's peak damage is the missile's damage.
			burst.maxDamage = damage;

			var rigid = effect.GetComponent<Rigidbody>();
			rigid.velocity = Rigid.velocity * 0.25f;
		}
	}
}
