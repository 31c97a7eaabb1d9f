/*
 * Spins the drone by always steering toward a point at its side. The pattern completes after turns
 * full revolutions, measured by summing heading changes.
 */
using UnityEngine;
[CreateAssetMenuAttribute(fileName = "Spin Pattern", menuName = "Attack Pattern/Spin Pattern")]
public class SpinPattern : DronePattern {
	public float turns = 1f;
	public float turnMultiplier = 1f;
	Quaternion lastRotation;
	float lastAngleDegrees;
	float deltaDegrees;
	
	public override void Init(Drone drone) {
		base.Init(drone);
		lastAngleDegrees = Mathf.Atan2(drone.transform.forward.z, drone.transform.forward.x) * Mathf.Rad2Deg;
	}

	public override void UpdatePattern() {
		// forward × up points sideways, so the goal is always 90 degrees off and TurnToTarget
		// turns at its full rate times turnMultiplier.
		var cross = Vector3.Cross(drone.transform.forward, drone.transform.up);
		var targetPos = drone.transform.position + cross;
		TurnToTarget(targetPos, turnMultiplier);
		var angleDegreesLook = Mathf.Atan2(drone.transform.forward.z, drone.transform.forward.x) * Mathf.Rad2Deg;
		// DeltaAngle returns the signed step in -180 to 180, so the sum handles wrapping: going
		// from 170 to -170 adds 20, not -340.
		deltaDegrees += Mathf.DeltaAngle(lastAngleDegrees, angleDegreesLook);
		lastAngleDegrees = angleDegreesLook;
		if (Mathf.Abs(deltaDegrees) > turns * 360f) {
			_isComplete = true;
		}
	}
}
