/*
 * Builds a weighted table from the inspector list at Start, and Drop picks one prefab and spawns
 * it below this object on the y = 0 plane.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Health))]
public class Dropper : MonoBehaviour {

	public List<DropEntry> drops;

	private WeightedSelector<Drop> dropLookup;

	void Start () {
		dropLookup = new WeightedSelector<Drop>();
		foreach(var entry in drops) {
			if(entry.drop == null) {
				// A null entry sets the default weight instead of adding a key; a null choice
				// later means nothing drops.
				dropLookup.SetDefaultFrequency(entry.frequency);
				continue;
			}
			dropLookup[entry.drop] = entry.frequency;
		}
	}

	public void Drop() {

		var drop = dropLookup.ChooseElement();

		if(drop == null) {
			// Nothing to drop
			return;
		}

		var dropped = Instantiate(drop);

		var point = transform.position;
		point.y = 0;

		dropped.transform.position = point;
	}
	
}
