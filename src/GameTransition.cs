/*
 * Base for transitions; by default blocks no controls and leaves the camera alone.
 */
using UnityEngine;

public class GameTransition : MonoBehaviour {
    public virtual bool BlocksControls { get { return false; } }
    public virtual bool ControlsCamera { get { return false; } }
}
