/*
 * Builds a 17 by 17 block of hex cells with axial coordinates from -8 to 8, names each cell after
 * its coordinates, and shows an "x,y" debug label only when showCoordinates is set.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class ShipGrid : HexGrid<ShipGridCell> {

  public bool showCoordinates;

  public override void CreateCells() {
    for ( int i = -8 ; i <= 8 ; ++i ) {
      for ( int j = -8 ; j <= 8 ; ++j ) {
        this.AddCellAt( j, i );
      }
    }

    foreach ( ShipGridCell cell in this.AllCells ) {
      cell.gameObject.name = cell.Coordinates.ToString();
      cell.debugCanvas.gameObject.SetActive( this.showCoordinates );
      if ( this.showCoordinates ) {
        cell.debugText.text = cell.Coordinates.axialX + "," + cell.Coordinates.axialY;
      }
    }
  }
}
