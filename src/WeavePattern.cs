/*
 * Drone pattern that steers at a point circling the target once every period seconds, at a radius
 * of amplitude times the drone's current distance, on the y = 0 plane.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName="Weave Pattern", menuName="Attack Pattern/Weave Pattern")]
public class WeavePattern : DronePattern {

	public float amplitude;
	public float period;

	private float angle;

	private float orbit;

	public override void Init (Drone drone) {
		base.Init(drone);
		orbit = Vector3.Distance(Position, drone.TargetPos);
	}

	public override void UpdatePattern() {
		angle += Mathf.PI*2/period * Time.deltaTime;
		float dist = Vector3.Distance(Position, drone.TargetPos);
		float weaving = dist*amplitude;
		var target = new Vector3(drone.TargetPos.x + Mathf.Cos(angle)*weaving, 0, drone.TargetPos.z + Mathf.Sin(angle)*weaving);
		TurnToTarget(target, 1);
	}

}
