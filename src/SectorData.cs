/*
 * Serializable save record: a sector id and its persistent objects.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SectorData {
	
	public string sectorId;

	public List<PersistentData> persistents = new List<PersistentData>();
}
