/*
 * Drone pattern that flies straight ahead at the drone's speed and completes after duration
 * seconds.
 */
using UnityEngine;

[CreateAssetMenu(fileName="Straight Pattern", menuName="Attack Pattern/Straight Pattern")]
public class StraightPattern : DronePattern {

	private float timer;

	public float duration = 5;

	public override void UpdatePattern() {
		drone.Rigid.velocity = drone.transform.forward * drone.speed;
		timer += Time.deltaTime;
		if (timer > duration) {
			_isComplete = true;
		}
	}

}
