/*
 * Manager subclass that holds the scene's Backdrop; Init has no work to do.
 */
using UnityEngine;

public class EnvironmentManager : Manager<EnvironmentManager> {
	public Backdrop backdrop;

	public override void Init() { }
}
