/*
 * Replaces the base grid layout with an 11 by 11 block of offset coordinates from -5 to 5, keeping
 * each cell with a 66% chance, so the shape changes each run.
 */
using UnityEngine;

public class ExampleGrid : HexGrid<ExampleCell>
{
    public Color normalColor = Color.white;
    public Color hoverColor;

    // Using the hex coordinate grid system from http://www.redblobgames.com/grids/hexagons/

    public override void CreateCells()
    {
        if (cellPrefab == null)
        {
            Debug.LogWarning("No cell prefab");
            return;
        }

        for (int y = -5; y <= 5; y++)
        {
            for (int x = -5; x <= 5; x++)
            {
                if(Random.Range(0.0f, 1.0f) < .66f)
                    AddCellAt(x, y);
            }
        }
    }

}
