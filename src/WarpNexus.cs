/*
 * Warp point for the player. While the player's ship exists and no transition is running, it pulls
 * the ship toward itself inside attractRadius. Inside triggerRadius it starts a WarpTransition and
 * hands it destination. destination is written to and read from WarpNexusData when saving and
 * loading.
 */
using UnityEngine;

public class WarpNexus : PersistentObject {
	public SuperCoordinates destination;
	public WarpTransition transitionPrefab;
	public float attractRadius = 30f;
	public float triggerRadius = 5f;
	public float attractForce = 1f;

	void Update () {
		if (Player.PlayerShip == null) {
			return;
		}
		// There is no pull and no trigger while a transition is active.
		if (GameManager.Transition != null) {
			return;
		}
		var dist = Vector3.Distance(Position, Player.PlayerPosition);
		if (dist < attractRadius) {
			// The pull is a fixed velocity change of attractForce per frame toward the nexus,
			// independent of distance and frame time.
			var d = (Position - Player.PlayerPosition).normalized * attractForce;
			Player.PlayerShip.Rigid.AddForce(d, ForceMode.VelocityChange);
			if (dist < triggerRadius) {
				// The cast requires transitionPrefab's StartTransition result to be a
				// WarpTransition.
				var t = (WarpTransition)GameManager.StartTransition(transitionPrefab);
				t.destination = destination;
			}
		}
	}

	public override void LoadFromData (PersistentData data)
	{
		base.LoadFromData(data);
		var nData = (WarpNexusData)data;
		destination = new SuperCoordinates(nData.destination);
	}

	public override PersistentData GetSaveData() {
		var data = new WarpNexusData();
		PopulateDefaultSave(data);
		data.destination = new SuperCoordinates(destination);
		return data;
	}
}

[System.Serializable]
public class WarpNexusData : PersistentData {
	public SuperCoordinates destination;
}
