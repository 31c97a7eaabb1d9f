/*
 * Moves a dust particle opposite the camera's movement, scaled by a random factor from 2 to 8, so
 * its short trail streaks past faster than the scene.
 */
using UnityEngine;

public class SpaceDust : MonoBehaviour {
	public float movementScale;

	TrailRenderer trail;
	Transform cameraTrans;
	Vector3 cameraPos;
	Vector3 lastPos;

	void Start () {
		lastPos = transform.position;
		trail = GetComponent<TrailRenderer>();
		cameraTrans = Camera.main.transform;
		cameraPos = cameraTrans.position;
		trail.time = Random.Range(0.07f, 0.2f);
		movementScale = Random.Range(2f, 8f);
	}
	
	void FixedUpdate () {
		// This is the camera's step reversed: a camera move of +1 on x shifts the dust by
		// -movementScale on x.
		var move = cameraPos - cameraTrans.position;
		transform.position += move * movementScale;
		cameraPos = cameraTrans.position;
		lastPos = transform.position;
	}
}
