/*
 * Keeps a follower in formation for duration seconds. Each frame it eases its rotation toward its
 * leader's, flies forward at drone.speed, and adds a velocity change pulling it toward its slot.
 * The slot is formationPosition taken in the head drone's local space. The pattern ends at once if
 * there is no living leader.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Formation Pattern", menuName = "Attack Pattern/Formation")]
public class FormationPattern : DronePattern {
	public float duration = 3f;
	public float formationAttraction = 100f;
	float timer;

	Vector3 FormationPosition { 
		get {
			if (drone.Leader == null) {
				return drone.transform.position;
			}
			// The slot is measured from the head of the chain, not the direct leader.
			return drone.Head.transform.TransformPoint(drone.formationPosition);
		}
	}
	
	public override void UpdatePattern() {
		if (drone.Leader == null || !drone.Leader.IsAlive) {
			_isComplete = true;
			return;
		}

		if (drone.Rigid.velocity.magnitude > drone.speed * 2f) {
			Debug.Log(drone.Rigid.velocity);
		}
		var targetPos = FormationPosition;
		// The rotation covers about a tenth of the remaining gap for each 0.01 seconds of frame
		// time.
		drone.Rigid.rotation = Quaternion.Slerp(drone.Rigid.rotation, drone.Leader.Rigid.rotation, Time.deltaTime * 10f);
		drone.Rigid.velocity = drone.transform.forward * drone.speed;
		// The offset is capped at 5 units. With formationAttraction 100 and deltaTime 0.02, the
		// largest per-frame velocity change is 10.
		var diff = Vector3.ClampMagnitude(targetPos - drone.transform.position, 5f);
		var formation = diff * Time.deltaTime * formationAttraction;
		drone.Rigid.AddForce(formation, ForceMode.VelocityChange);
		timer += Time.deltaTime;
		if (timer > duration) {
			_isComplete = true;
		}
	}
}
