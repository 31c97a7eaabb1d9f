/*
 * Registers a generator with GameTaskManager that does n×n trig work spread over n steps, yielding
 * after each outer pass, then destroys its object. n is a random number from 10 to 499.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LumpyTask : MonoBehaviour {
	int n;
    public float x;

    // Use this for initialization
    void Start () {
		n = Random.Range(10, 500);
        GameTaskManager.AddTask(DoThis, 0, 5f);
	}

    IEnumerable DoThis() {
        for (int i = 0; i < n; i++) {
            for (int q = 0; q < n; q++) {
                x = Mathf.Cos(i) + Mathf.Sin(i);
            }
            yield return true;
        }
		Destroy(gameObject);
        yield return null;
    }
}
