/*
 * Attack pattern that steers the drone at a lead-corrected intercept point and completes just
 * after its closest pass near the target.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Direct Pattern", menuName = "Attack Pattern/Direct Pattern")]
public class DirectPattern : DronePattern {
	float dSqr;
	
	public override void Init(Drone drone) {
		base.Init(drone);

		dSqr = Vector3.SqrMagnitude(Position - drone.TargetPos);
	}

	public override void UpdatePattern () {
		var predict = drone.TargetPos - Position;
		var sqrMagn = Vector3.SqrMagnitude(predict);
		
		// The pattern finishes when the squared distance is under 10 (about 3.2 units) and has
		// grown since the last frame.
		if (sqrMagn < 10f && sqrMagn > dSqr) {
			_isComplete = true;
		} else {
			dSqr = sqrMagn;
		}
		var targetPos = InterceptPosition;
		TurnToTarget(targetPos);
	}
}
