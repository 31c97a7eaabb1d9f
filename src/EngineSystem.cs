/*
 * Drives a ship's forward thrust and turning from a throttle clamped to 0..1 and a turn input
 * clamped to -1..1. Update sums each module's thrust weighted by its efficacy into maxThrust,
 * reads the inertia damping stat, and sets the engine and turbo sound volumes from the last
 * effective impulse. FixedUpdate then rotates the ship, pushes it forward and draws reactor
 * energy. Start must cache the Rigidbody before the first physics step.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class EngineSystem : ShipSystem<EngineModule> {
	public const float TURN_RATE = 2.5f;
	public const float E_PER_THRUST = 0.0007f;

	public AudioSource enginesSound;
	public AudioSource turboSound;

	[ShowInInspector, ReadOnly]
	private float maxThrust;
	[ShowInInspector, ReadOnly]
	private float speed;

	private Rigidbody rigid;

	private float _thrustImpulse;
	private float _effectiveImpulse;
	private float _turnImpulse;
	private float _currentThrust;
	private float _inertialDampers;

	public float ThrustImpulse {
		get {
			return _thrustImpulse;
		}
		set {
			_thrustImpulse = Mathf.Clamp(value, 0f, 1f);
		}
	}

	public float EffectiveImpulse {
		get {
			return _effectiveImpulse;
		}
	}

	public bool TurboOn { get; set; }

	public float TurnImpulse {
		get {
			return _turnImpulse;
		}
		set {
			_turnImpulse = Mathf.Clamp(value, -1f, 1f);
		}
	}

	// Use this for initialization
	void Start () {
		rigid = GetComponent<Rigidbody>();
	}
	
	// Update is called once per frame
	void Update () {
		speed = this.transform.InverseTransformDirection(Ship.Rigid.velocity).z;
		_inertialDampers = Ship.Stats.GetStatValue(Stat.INERTIA_DAMPING);
		float thrust = 0;
		foreach(EngineModule module in modules){
			thrust += module.Efficacy*module.thrust;
		}
		maxThrust = thrust;

		if(enginesSound != null){
			enginesSound.volume = EffectiveImpulse;
		}
		if(turboSound != null){
			if(TurboOn){
				turboSound.volume = Mathf.MoveTowards(turboSound.volume, EffectiveImpulse, Time.deltaTime*2f);
			} else {
				turboSound.volume = Mathf.MoveTowards(turboSound.volume, 0f, Time.deltaTime*2f);
			}
		}
	}

	void FixedUpdate () {
		ImpulseFixedUpdate();
	}

	void ImpulseFixedUpdate(){
		// Damping shrinks the effective mass toward 1, which speeds up turning; for example, mass
		// 100 with damping 0 gives 101, so a full turn input rotates 2.5/101 per step.
		float mass = 1 + rigid.mass*Mathf.Pow(0.99f, _inertialDampers);
		float torque = _turnImpulse*TURN_RATE/mass;
		float angle = Ship.moduleContainer.localEulerAngles.z;
		if(angle > 180f) angle -= 360f;
		
		this.Ship.transform.Rotate(transform.up*torque);
		float impulse = maxThrust*ThrustImpulse;
		float eDraw = E_PER_THRUST*impulse;
		// Turbo gives 2.5 times the force for 3 times the energy.
		if(TurboOn) {
			impulse *= 2.5f;
			eDraw *= 3;
		}
		// When the reactor is short, force scales by the share it can supply: with 0.5 energy
		// against a draw of 1, the ship gets half the impulse and the reactor is drained.
		if(Ship.Reactor.Energy < eDraw){
			impulse *= Ship.Reactor.Energy / eDraw;
			eDraw = Ship.Reactor.Energy;
		}
		// Delivered force as a fraction of maxThrust, which can reach 2.5 with turbo.
		_effectiveImpulse = maxThrust > 0f ? impulse/maxThrust : 0f;
		rigid.AddForce(transform.forward*impulse, ForceMode.Force);
		Ship.Reactor.DrawEnergy(eDraw);
		_currentThrust = maxThrust*ThrustImpulse;
	}
}
