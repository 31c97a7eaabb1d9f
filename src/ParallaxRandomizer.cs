/*
 * Gives each parallax element a random spin and a uniform random scale between minSize and maxSize
 * when it starts.
 */
using UnityEngine;

public class ParallaxRandomizer : MonoBehaviour {
	public float minSize = 1f;
	public float maxSize = 1f;
	// Use this for initialization
	void Start () {
		transform.Rotate(transform.up * Random.Range(0f, 360f));
		var size = Random.Range(minSize, maxSize);
		transform.localScale = new Vector3(size, size, size);
	}
}
