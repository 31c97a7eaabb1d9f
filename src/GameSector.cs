/*
 * Holds one sector's saved objects; the GameObject name is the sector id. Saving walks direct
 * children and records each alive, active PersistentObject that names a prefab, while loading
 * renames the object, clears its children and re-creates each persistent from the data under this
 * sector.
 */
using UnityEngine;

public class GameSector : MonoBehaviour, ISaveable<SectorData> {

	public Vector3 playerStart;

	private SuperCoordinates _center;

	public SuperCoordinates SuperCoordinates {
		get {
			// Recomputed when unset or when its universe is empty, so the reset of _center in
			// LoadFromData picks up the new name.
			if (_center == null || string.IsNullOrEmpty(_center.universe)){
				_center = SuperCoordinates.FromSectorId(SectorId);
			}
			return _center;
		} 
	}

	public string SectorId { get { return gameObject.name; } }
	
	public void ClearSector() {
	    foreach (Transform child in transform) {
			Destroy(child.gameObject);
		}
	}

	public void LoadFromData(SectorData data) {

		gameObject.name = data.sectorId;
		_center = null;

		ClearSector();

		// Load new stuff in
		foreach(var persist in data.persistents) {
			var p = GameWorld.LoadPersistent(persist);
			if(p == null) {
				Debug.LogError("Failed to load persistent");
				continue;
			}
			p.transform.parent = transform;
			p.LoadFromData(persist);
		}
	}
	
	public SectorData GetSaveData() {
		var data = new SectorData();

		data.sectorId = gameObject.name;

		foreach(Transform child in transform) {
			var persistent = child.GetComponent<PersistentObject>();
			if(persistent == null) {
				Debug.LogWarning("Child of Sector missing PersistentObject");
				continue;
			}
			if(!persistent.IsAlive || !persistent.gameObject.activeSelf) {
				continue;
			}
			var persistData = persistent.GetSaveData();
			if (string.IsNullOrEmpty(persistData.prefabName)) {
				Debug.LogWarning("Persistent Object failed to define prefab name");
				continue;
			}
			data.persistents.Add(persistent.GetSaveData());
		}

		return data;
	}
}
