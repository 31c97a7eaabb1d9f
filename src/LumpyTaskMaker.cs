/*
 * Every taskPeriod seconds, spawns `tasks` child objects, each carrying a LumpyTask.
 */
using UnityEngine;

public class LumpyTaskMaker : MonoBehaviour {
	public float taskPeriod = 1f;
	public int tasks = 1;
	float taskTimer = 0;

	void Update () {
		taskTimer += Time.deltaTime;
		if (taskTimer > taskPeriod) {
			for (int i = 0; i < tasks; i++) {
				GameObject go = new GameObject();
				go.AddComponent<LumpyTask>();
				go.transform.parent = transform;
			}
			// Resetting to zero discards any time that ran past the period.
			taskTimer = 0;
		}
	}

}
