/*
 * One hex cell of the ship grid, carrying outline and glow tints and coordinates set by the grid;
 * Awake finds its debug canvas and text among child components when they are not assigned.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class ShipGridCell : MonoBehaviour, IHexCell {

  public LerpTint outline;
  public LerpTint glow;

  // Debug zone

  public Canvas debugCanvas;
  public Text debugText;

  public HexCoordinates Coordinates {
    get;
    set;
  }

  // Use this for initialization
  private void Awake() {

    if ( this.debugCanvas == null ) {
      this.debugCanvas = this.GetComponentInChildren<Canvas>();
    }
    if ( this.debugText == null ) {
      this.debugText = this.GetComponentInChildren<Text>();
    }
  }
}
