/*
 * Banks the child visual around its local z axis in proportion to how fast this object yaws,
 * easing the roll by at most 90 degrees per second.
 */
using UnityEngine;

public class FighterRoll : MonoBehaviour, IPoolableComponent {
	
	private Transform _transform;

	public Transform visual;

	public float rollFactor;

	private Vector3 lastEuler;

	private float targetAngle;

	public Vector3 visRoll;

	public Vector3 visualLocalEuler;

	private bool isRolling;

	public void Recommission () {
		lastEuler = Vector3.zero;
		visRoll = Vector3.zero;
		targetAngle = 0;
	}

	// Use this for initialization
	void Start () {
		_transform = GetComponent<Transform>();
		lastEuler = transform.localEulerAngles;

		if (visual == null) {
			Debug.LogWarning(this + " requires a visual");
			enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Yaw rate in degrees per second: a 2 degree turn in a 0.02 s frame gives 100, so with
		// rollFactor 0.3 the target roll is -30 degrees.
		var rate = (transform.localEulerAngles.y - lastEuler.y) / Time.deltaTime;
		targetAngle = -rate * rollFactor;

		visRoll.z = Mathf.MoveTowards(visRoll.z, targetAngle, Time.deltaTime*90);
		visual.localRotation = Quaternion.Euler(visRoll);

		lastEuler = transform.localEulerAngles;

		visualLocalEuler = visual.localEulerAngles;
	}
}
