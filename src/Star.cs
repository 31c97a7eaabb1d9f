/*
 * Persistent star with a map tint; it saves only the default fields through an empty StarData.
 */
using UnityEngine;

public class Star : PersistentObject {
	public Color mapTint;

	public override PersistentData GetSaveData() {
		var data = new StarData();
		PopulateDefaultSave(data);
		return data;
	}
}

[System.Serializable]
public class StarData : PersistentData {

}
