/*
 * A Drop that uses only the base pickup behaviour.
 */
using UnityEngine;

public class ResourceDrop : Drop {
	
}
