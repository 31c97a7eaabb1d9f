/*
 * Drone pattern that steers toward a circle of radius distance around the target and completes
 * once the drone's bearing around the target has swept orbits full turns.
 */
using UnityEngine;

[CreateAssetMenu(fileName="Tangent Pattern", menuName="Attack Pattern/Tangent Pattern")]
public class TangentPattern : DronePattern {

	public float distance;
	public float orbits;

	private float totalDegrees;

	private float lastAngleDegrees;
	
	public override void Init (Drone drone) {
		base.Init(drone);
		var offs = Position - drone.TargetPos;
		lastAngleDegrees = Mathf.Atan2(offs.z, offs.x) * Mathf.Rad2Deg;
	}

	public override void UpdatePattern() {
		var offs = Position - drone.TargetPos;
		var center = drone.TargetPos + offs.normalized * distance;
		var outer = Vector3.Cross(offs, Vector3.up);
		var first = center + outer;

		var angle = offs.magnitude;
		// With distance 10, factor is 0 on the circle (aim tangentially), 0.5 at 15 or 5, and is
		// clamped to 1 by Lerp at 20 or more.
		var factor = Mathf.Abs(distance - angle) / distance;

		var target = Vector3.Lerp(first, center, factor);
		TurnToTarget(target, 1);

		var angleDegrees = Mathf.Atan2(offs.z, offs.x) * Mathf.Rad2Deg;
		// DeltaAngle wraps across ±180, so the sum counts whole turns in either direction.
		totalDegrees += Mathf.DeltaAngle(lastAngleDegrees, angleDegrees);
		lastAngleDegrees = angleDegrees;

		if (Mathf.Abs(totalDegrees) > orbits * 360) {
			_isComplete = true;
		}
	}

}
