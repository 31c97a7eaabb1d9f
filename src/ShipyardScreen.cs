/*
 * Ship editor screen. Each frame it finds the grid cell under the mouse in the camera texture,
 * highlights that cell and moves the shipbuilder's light to follow the mouse. Pressing Delete
 * removes the selected module plus any modules the removal left orphaned. A click selects the
 * module in the hovered cell, or builds the current build selection there if the cell is empty. At
 * Start the module list is filled from the factory's prefabs, and each entry points back to this
 * screen.
 */
using UnityEngine;

public class ShipyardScreen : StationScreen {
	[Tooltip("Camera texture displaying the ship grid")]
	public CameraTexture cameraTexture;
    public ShipGrid shipGrid;
	public Color normalOutline;
	public Color hoverOutline;
	public Color hoverGlow;
	public ModuleSelection moduleSelectionPrefab;
    public RectTransform moduleListContainer;

    private Ship _ship;
    public Ship Ship {
        get { return _ship; }
        set { _ship = value;}
    }

    private ShipGridCell _mouseCell;
    /// <summary>
    /// The setter restores the previous cell's outline and glow colours and highlights the new
    /// cell. Assigning the cell that is already hovered does nothing.
    /// </summary>
    private ShipGridCell MouseCell {
		get { return _mouseCell; }
		set {
			if (_mouseCell != value) {
				if (_mouseCell != null) {
					_mouseCell.outline.SetColor(normalOutline, 0.2f);
					_mouseCell.glow.SetColor(Color.black, 0.2f);
				}
				if (value != null) {
					value.outline.SetColor(hoverOutline, 0.2f);
					value.glow.SetColor(hoverGlow, 0.2f);
				}
				_mouseCell = value;
			}
		}
	}

	private ShipModule _selectedShipModule;
	private ShipModule SelectedShipModule {
		get { return _selectedShipModule; }
		set { _selectedShipModule = value; }
	}

	private ShipModule _buildSelection;

	public ShipModule BuildSelection {
		get { return _buildSelection; }
		set {
			if (value != _buildSelection) {
				_buildSelection = value;
				Debug.Log("Build selection is " + value);
			}
		}
	}

    public void OnClick() {
        if (MouseCell == null) return;
        // Clicking a filled cell selects its module. Clicking an empty cell clears the selection
        // unless a module gets built there.
        SelectedShipModule = Ship.GetModuleAt(MouseCell.Coordinates);
		if (SelectedShipModule == null && BuildSelection != null) {
			ShipModule module = Shipbuilder.BuildModule(Ship, BuildSelection.name, MouseCell.Coordinates);
			SelectedShipModule = module;
			// The ship's build and total health are refreshed after every change to its modules.
			Ship.RefreshBuild();
			Ship.RefreshTotalHealth();
		}
    }

    void Start () {
        foreach(ShipGridCell cell in shipGrid.AllCells) {
			cell.outline.SetColor(normalOutline, 0);
			cell.glow.SetColor(Color.clear, 0);
		}

		PopulateModuleList();
    }

    void Update () {
        RaycastHit[] cameraHits = cameraTexture.MouseTargets;
        ShipGridCell currentCell = null;
        // When there are several hits, the last one wins. If that last hit has no ShipGridCell, no
        // cell is hovered, even if an earlier hit had one.
        foreach (RaycastHit mouseOverHit in cameraHits) {
            currentCell = mouseOverHit.collider.GetComponent<ShipGridCell>();
        }
		MouseCell = currentCell;

        Vector3 mousePos = cameraTexture.MousePosition;
        Vector3 lightPoint = cameraTexture.sourceCamera.ViewportToWorldPoint(mousePos);
        // The light is held at height 3, above the grid plane.
        lightPoint.y = 3;
        Manager<Shipbuilder>.Instance.shipLight.transform.position = lightPoint;

		if (Input.GetKeyDown(KeyCode.Delete) && SelectedShipModule != null) {
			Debug.Log("Removing " + SelectedShipModule);
			Ship.RemoveModule(SelectedShipModule);
			Shipbuilder.ReturnModuleInstance(SelectedShipModule);
			// Modules left disconnected by the removal are also removed and returned.
			var orphans = Shipbuilder.FindOrphans(Ship);
			foreach (ShipModule orphan in orphans) {
				Ship.RemoveModule(orphan);
				Shipbuilder.ReturnModuleInstance(orphan);
			}
			Ship.RefreshBuild();
			Ship.RefreshTotalHealth();
		}

        // The rotation keys work only in debug builds and turn the module in 60-degree steps.
        if (!Debug.isDebugBuild) return;
        if (Input.GetKeyDown(KeyCode.LeftBracket) && SelectedShipModule != null) {
            SelectedShipModule.Rotation -= 60;
        }
        if (Input.GetKeyDown(KeyCode.RightBracket) && SelectedShipModule != null) {
            SelectedShipModule.Rotation += 60;
        }
    }

    void PopulateModuleList() {
        // Existing entries are destroyed first so that filling the list again does not duplicate
        // them.
        foreach (Transform child in moduleListContainer) {
            Destroy(child.gameObject);
        }

        foreach (GameObject prefab in Shipbuilder.Factory.prefabs) {
            ShipModule module = prefab.GetComponent<ShipModule>();
            var moduleSelection = Instantiate(moduleSelectionPrefab);
            moduleSelection.transform.SetParent(moduleListContainer, false);
			moduleSelection.Module = module;
			moduleSelection.shipyard = this;
        }
    }
}
