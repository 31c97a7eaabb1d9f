/*
 * Each frame copies the player ship's reactor energy and hull integrity into two status bars,
 * showing the hull as a percentage.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShipStats : MonoBehaviour {
	public StatusBar energyBar;
	public StatusBar hullBar;

	void Update () {
		if (Player.PlayerShip != null) {
			energyBar.maxValue = Player.PlayerShip.Reactor.MaxEnergy;
			energyBar.value = Player.PlayerShip.Reactor.Energy;
			hullBar.maxValue = 100;
			// Scaling by 100 matches the fixed maximum of 100, so an integrity of 0.75 shows as 75
			// of 100.
			hullBar.value = Player.PlayerShip.hullIntegrity * 100;
		}
	}
}
