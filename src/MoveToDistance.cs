/*
 * Steers the drone until its distance to the target is within tolerance of distance. When too far
 * it heads toward the target; when too close it heads away.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Distance Pattern", menuName = "Attack Pattern/Move to Distance")]
public class MoveToDistance : DronePattern {
	public float distance;
	public float tolerance = 1f;

	public override void UpdatePattern() {
		var currentDist = Vector3.Distance(Position, drone.TargetPos);
		if (Mathf.Abs(currentDist - distance) < tolerance) {
			_isComplete = true;
		} 
		else if (currentDist > distance) {
			TurnToTarget(drone.TargetPos);
		}
		else {
			// The target is mirrored through the drone: with the drone at the origin, a target at
			// (10,0,0) gives (-10,0,0).
			var oppositePoint = Position - (drone.TargetPos - Position);
			TurnToTarget(oppositePoint);
		}
	}
}
