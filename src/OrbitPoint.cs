/*
 * Circles the target at orbitDistance by advancing a goal angle one full turn every period seconds
 * and steering toward that point. The pattern completes once the goal angle has made a full turn.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Orbit", menuName = "Attack Pattern/Orbit Point")]
public class OrbitPoint : DronePattern {
	public float orbitDistance;
	public float period;
	float startAngle;
	float angle;

	public override void Init(Drone drone) {
		base.Init(drone);
		startAngle = 0f;
		angle = startAngle;
	}

	public override void UpdatePattern () {
		angle += Mathf.PI * 2 / period * Time.deltaTime;
		// y is fixed at 0, but TurnToTarget compares only X and Z headings, so height does not
		// affect steering.
		var targetPos = new Vector3(drone.TargetPos.x + Mathf.Cos(angle) * orbitDistance, 0f, drone.TargetPos.z + Mathf.Sin(angle) * orbitDistance);
		TurnToTarget(targetPos);
		if (angle > startAngle + Mathf.PI * 2) {
			_isComplete = true;
		}
	}
}
