/*
 * Shows a hex cell's axial and cubic coordinates and recolours cells under the mouse. Hovering
 * tints the cell's neighbours with the grid's hover colour, and leaving restores the normal
 * colour. Pressing tints every cell the grid's flood fill collects from this cell, and releasing
 * restores them. The parent grid is looked up once and then cached.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExampleCell : MonoBehaviour, IHexCell
{
    public Text coordinateText;

    private Renderer _renderer;
    private ExampleGrid _grid;

    public HexCoordinates Coordinates { get; set; }

    public Color Color
    {
        // The tint is stored on the renderer's material under _TintColor, and _renderer is set
        // only in Start, so Color works only after Start.
        get { return _renderer.material.GetColor("_TintColor"); }
        set { _renderer.material.SetColor("_TintColor", value); }
    }

    public ExampleGrid ExampleGrid
    {
        get
        {
            if (_grid == null)
            {
                _grid = GetComponentInParent<ExampleGrid>();
            }

            return _grid;
        }
    }

    void Start()
    {
        _renderer = GetComponentInChildren<Renderer>();
        coordinateText.text = Coordinates.axialX + "," + Coordinates.axialY + "\n" + Coordinates.cubicX + "," + Coordinates.cubicY + "," + Coordinates.cubicZ;
    }

    private void OnMouseEnter()
    {
        Debug.Log(Coordinates);
        var neighbors = ExampleGrid.GetNeighbors(Coordinates);
        foreach (var nc in neighbors)
        {
            // _grid is already filled here because reading ExampleGrid just above set the cache.
            var n = _grid.GetCell(nc);
            n.Color = ExampleGrid.hoverColor;
        }
    }

    private void OnMouseExit()
    {
        var neighbors = ExampleGrid.GetNeighbors(Coordinates);
        foreach (var nc in neighbors)
        {
            var n = _grid.GetCell(nc);
            n.Color = ExampleGrid.normalColor;
        }
    }

    private void OnMouseDown()
    {
        var set = new HashSet<HexCoordinates>();

        ExampleGrid.FloodFill(Coordinates, set, null);

        foreach (var c in set)
        {
            var n = _grid.GetCell(c);
            n.Color = ExampleGrid.hoverColor;
        }
    }

    private void OnMouseUp()
    {
        var set = new HashSet<HexCoordinates>();

        ExampleGrid.FloodFill(Coordinates, set, null);

        foreach (var c in set)
        {
            var n = _grid.GetCell(c);
            n.Color = ExampleGrid.normalColor;
        }
    }
}
