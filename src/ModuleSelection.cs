/*
 * List entry for one ship module. Assigning Module shows the module's name, and OnSelect makes
 * that module the shipyard's build selection.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ModuleSelection : MonoBehaviour {
	public TextMeshProUGUI moduleName;
	public Image icon;
	public TextMeshProUGUI cost;
	public Image resourceIcon;


	private ShipModule module;
    [System.NonSerialized]
    public ShipyardScreen shipyard;
    public ShipModule Module {
		set {
			module = value;
			moduleName.text = module.moduleName;
		}
	}

	public void OnSelect() {
		shipyard.BuildSelection = module;
	}
}
