/*
 * Base for drone attack patterns. Drone copies a pattern asset, binds the copy with Init, calls
 * UpdatePattern once per frame and moves on when IsComplete is true. Subclasses steer with
 * TurnToTarget, which limits rotation about the drone's up axis to turnRate radians per second and
 * sets velocity along the new forward at drone.speed.
 */
using UnityEngine;

public abstract class DronePattern : ScriptableObject {
	protected Drone drone;
	public Vector3 Position { get { return drone.transform.position; } }
	protected bool _isComplete;
	
	protected Vector3 InterceptPosition { 
		get {
			var vel = Vector3.zero;
			// The target's Rigidbody velocity is used when it has one; otherwise the target is
			// treated as still.
			if (drone.TargetRigid != null) {
				vel = drone.TargetRigid.velocity;
			}
			return Intercept.FirstOrderIntercept(
				drone.transform.position, Vector3.zero, 
				drone.speed, drone.TargetPos, vel);
		} 
	}
	public bool IsComplete { get { return _isComplete; } }

	public virtual void Init(Drone drone) {
		this.drone = drone;
	}

	public abstract void UpdatePattern();

	protected void TurnToTarget(Vector3 targetPos, float turnMultiplier = 1f) {
		var aimOnVector = targetPos - Position;
	    var angleDegreesTarget = Mathf.Atan2(drone.transform.forward.z, drone.transform.forward.x);
		var angleDegreesLook = Mathf.Atan2(aimOnVector.z, aimOnVector.x);
		// Despite the names, the angles are radians. diff is wrapped into (-π, π] so the drone
		// turns the short way. A positive rotation about up lowers the Atan2(z, x) heading, so
		// rotating by current minus desired moves toward the goal.
		var diff = angleDegreesTarget - angleDegreesLook;
		while (diff <= -Mathf.PI) {
			diff += Mathf.PI * 2f;
		}
		while (diff > Mathf.PI) {
			diff -= Mathf.PI * 2f;
		}
		// Example: turnRate 3 with deltaTime 0.02 allows at most 0.06 radians this frame.
		var maxTurn = drone.turnRate * turnMultiplier * Time.deltaTime;
		if (diff > maxTurn) {
			diff = maxTurn;
		}
		if (diff < -maxTurn) {
			diff = -maxTurn;
		}
		drone.transform.RotateAround(drone.transform.position, drone.transform.up, diff * Mathf.Rad2Deg);
		drone.Rigid.velocity = drone.transform.forward * drone.speed;
	}
}
