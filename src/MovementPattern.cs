using UnityEngine;

/// <summary>
/// A ScriptableObject does not get Start or Update calls, so these methods never run.
/// </summary>
public class MovementPattern : ScriptableObject {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
