/*
 * Map icon for a ship. Assigning Persistent scales the visual to scale divided by the sector size
 * and tints it with the enemy or the friendly team colour.
 */
using UnityEngine;

public class ShipIcon : MapIcon {
	// The ship whose map icon this is
	private Ship ship;
	public float scale = 50.0f;

	public override PersistentObject Persistent {
		get {
			return ship;
		}
		set {
			ship = (Ship)value;
			float s = scale / SuperCoordinates.SECTOR_SIZE;
			visual.transform.localScale = new Vector3(s, s, s);
            // Every team that is not an enemy gets the friendly colour.
            if (ship.Owner.IsEnemy(TeamId.PLAYER)) {
				visual.GetComponent<Renderer>().material.SetColor("_TintColor", Manager<TeamManager>.Instance.enemyColor);
            } else {
				visual.GetComponent<Renderer>().material.SetColor("_TintColor", Manager<TeamManager>.Instance.friendlyColor);
			}
		}
	}
}
