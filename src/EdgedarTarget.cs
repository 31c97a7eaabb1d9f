/*
 * At Start, registers with the UI manager's Edgedar and stores the icon it gets back. Disposition
 * reports this object's team disposition toward the player, or 0 when there is no Owner component.
 */
using UnityEngine;

public class EdgedarTarget : MonoBehaviour {
	public EdgedarIcon edgedarPrefab;
	public Collider visualCollider;
	public Color iconColor;

	Edgedar edgedar;
	EdgedarIcon icon;
	public EdgedarIcon Icon => icon;

	Owner owner;

	public float Disposition {
		get {
			if (owner == null) {
				return 0;
			}
			return TeamManager.GetDisposition(TeamId.PLAYER, owner.teamId);
		}
	}

	void Start () {
		edgedar = Manager<UIManager>.Instance.edgedar;
		// Without a prefab, the component disables itself and never gets an icon.
		if (edgedarPrefab == null) {
			Debug.LogWarning(this + " expected edgedar prefab");
			enabled = false;
			return;
		}
		icon = edgedar.RegisterEdgedarTarget(this);
		icon.target = this;

        owner = GetComponent<Owner>();
	}
}
