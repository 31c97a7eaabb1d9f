/*
 * A pooled enemy drone that runs its DronePattern assets in list order, looping back to the first.
 * Each Update drives the current pattern and switches once it reports completion. Drones chain
 * through Leader, and Head walks that chain to the first active, living drone, which formation
 * patterns follow. Target supplies an aim point and, where present, a Rigidbody for velocity
 * prediction. Recommission clears per-use state so a pooled drone starts fresh.
 */
using UnityEngine;
using System.Collections.Generic;

public class Drone : MonoBehaviour, IPoolableComponent {
	public float turnRate;
	public float speed;
	public List<DronePattern> patterns;
	public Vector3 formationPosition;

	public Drone _leader;

	Transform _target;
	Rigidbody _rigid;
	Health _health;
	Rigidbody _targetRigid;

	DronePattern current;
	int patternIndex;

	public Drone Leader {
		get {
			return _leader;
		}
		set {
			// Refuses self-leadership, and refuses a new leader whose chain leads back to this drone
			// or, with it, is longer than 20, which suggests a loop.
			if (value == this) {
				Debug.LogError("Drone cannot lead itself");
				return;
			}
			var loop = 0;
			Drone l = value;
			while (l != null) {
				l = l.Leader;
				loop++;
				if (loop > 20 || l == this) {
					Debug.LogWarning("Proable circlular leader reference, aborting");
					return;
				}
			}
			_leader = value;
		}
	}

	public Vector3 TargetPos {
		get {
			if (_target != null) {
				return _target.position;
			} else {
				
				// With no target, the aim point is one unit ahead, so turning toward it leaves the
				// heading unchanged.
				return transform.position + transform.forward;
			}
		}
	}

	public Drone Head {
		get {
			// A dead or inactive leader ends the walk, making this drone the head. The recursion
			// depends on the chain having no cycle.
			if (Leader == null || !Leader.gameObject.activeSelf || !Leader.IsAlive) {
				return this;
			}
			return Leader.Head;
		}
	}

	public Vector3 FormationPosition {
		get {
			if (Head == this) {
				// For the head this is its forward direction. For followers it is the formation
				// offset rotated into the head's frame, still a direction rather than a world
				// point.
				return transform.forward;
			}
			return Head.transform.TransformDirection(formationPosition);
		}
	}

	public Transform Target {
		get {
			return _target;
		}
		set {
			_target = value;
			_targetRigid = _target.GetComponent<Rigidbody>();
		}
	}

	public Rigidbody TargetRigid {
		get {
			return _targetRigid;
		}
	}

	public Rigidbody Rigid {
		get {
			// GetComponent is called lazily and cached on first access.
			if (_rigid == null) {
				_rigid = GetComponent<Rigidbody>();
			}
			return _rigid;
		}
	}

	public Health Health {
		get {
			if (_health == null) {
				_health = GetComponent<Health>();
			}
			return _health;
		}
	}

	public bool IsAlive {
		get {
			return Health.IsAlive;
		}
	}

	void Awake() {
		// A drone with no patterns is disabled here, so Update and NextPattern never index an
		// empty list.
		if (patterns == null || patterns.Count == 0) {
			Debug.LogWarning("No patterns, disabling");
			enabled = false;
			return;
		}
	}

	void Update() {
		if (this == null || gameObject == null) {
			return;
		}
		// The first frame after spawning or Recommission picks a pattern here.
		if (current == null) {
			NextPattern();
		}
		current.UpdatePattern();
		if (current.IsComplete) {
			NextPattern();
		}
	}

	protected void NextPattern() {
		// After the last pattern, the index wraps to the first.
		if (patternIndex >= patterns.Count) {
			patternIndex = 0;
		}
		// Each run uses a copy of the asset, so the asset's state is never changed and drones do
		// not share state. The finished copy is destroyed.
		if (current != null) {
			Destroy(current);
		}
		current = Instantiate(patterns[patternIndex]);
		current.Init(this);
		patternIndex++;
	}

	/// <summary>
	/// Resets state for reuse from a pool. The next Update starts again at the first pattern.
	/// Health is not reset here.
	/// </summary>
	public void Recommission () {
		_target = null;
		_targetRigid = null;
		current = null;
		_leader = null;
		formationPosition = Vector3.zero;
		patternIndex = 0;
	}
}
