/*
 * Each frame shows the player ship's crew and missile counts, and hides the missile widgets while
 * the ship has no missile modules. Nothing updates while there is no player ship.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ResourceHud : MonoBehaviour {
	public TextMeshProUGUI crewText;
	public Image missileIcon;
	public TextMeshProUGUI missileText;

	void Update () {
		if (Player.PlayerShip != null) {
			if (Player.PlayerShip.Missiles.HasModules) {
				missileIcon.gameObject.SetActive(true);
				missileText.gameObject.SetActive(true);
			} else {
				missileIcon.gameObject.SetActive(false);
				missileText.gameObject.SetActive(false);
			}
			crewText.text = Player.PlayerShip.Resources.Crew.ToString();
			missileText.text = Player.PlayerShip.Resources.Missiles.ToString();
		}

	}
}
