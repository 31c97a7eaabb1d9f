/*
 * Keeps a grid of cell components keyed by hex coordinates. Awake calls CreateCells, whose default
 * fills a 7 by 7 block through AddCellAt; AddCellAt instantiates the prefab under this object,
 * assigns its coordinates, positions it and records it in the lookup. GetNeighbors tries the six
 * cube directions and keeps those holding cells, FloodFill walks those neighbors breadth first,
 * and IsReachable runs a fill from the start and checks for the end.
 */
using System.Collections.Generic;
using UnityEngine;

public class HexGrid<T> : MonoBehaviour where T : MonoBehaviour, IHexCell
{
    public T cellPrefab;
    public float verticalSpacing = 1;
    public float horizontalSpacing = 1;

    protected Dictionary<HexCoordinates, T> _cellLookup = new Dictionary<HexCoordinates, T>();
    /// <summary>
    /// Filled on the first request per coordinate; a cached list reflects the cells present then,
    /// so cells added later are missing from it.
    /// </summary>
    private Dictionary<HexCoordinates, List<HexCoordinates>> _neighborCache = new Dictionary<HexCoordinates, List<HexCoordinates>>();

    public delegate bool HexTest(HexCoordinates coord);

    public List<T> AllCells
    {
        // A fresh copy each call, so changing it does not change the grid.
        get { return new List<T>(_cellLookup.Values); }
    }

    private void Awake()
    {
        CreateCells();
    }

    public T GetCell(int x, int y)
    {
        HexCoordinates coord = new HexCoordinates(x, y);
        if (_cellLookup.ContainsKey(coord))
        {
            return _cellLookup[coord];
        }
        else
        {
            return null;
        }
    }

    public T GetCell(HexCoordinates coord)
    {
        if (_cellLookup.ContainsKey(coord))
        {
            return _cellLookup[coord];
        }
        else
        {
            return null;
        }
    }

    private static HexCoordinates[] neighborDirs = new HexCoordinates[] {
        new HexCoordinates(1,-1,0),
        new HexCoordinates(1,0,-1),
        new HexCoordinates(0,1,-1),
        new HexCoordinates(-1,1,0),
        new HexCoordinates(-1,0,1),
        new HexCoordinates(0,-1,1)
    };

    public List<HexCoordinates> GetNeighbors(HexCoordinates coord) {
        if (_neighborCache.ContainsKey(coord)) {
            return _neighborCache[coord];
        }
        else {
            List<HexCoordinates> ret = new List<HexCoordinates>();

            for (int i = 0; i < neighborDirs.Length; i++) {
                HexCoordinates c = coord + neighborDirs[i];
                if (_cellLookup.ContainsKey(c)) {
                    ret.Add(c);
                }
            }

            _neighborCache[coord] = ret;

            return ret;
        }
    }

    public virtual void CreateCells()
    {
        if (cellPrefab == null)
        {
            Debug.LogWarning("No cell prefab");
            return;
        }

        for (int y = -3; y <= 3; y++)
        {
            for (int x = -3; x <= 3; x++)
            {
                AddCellAt(x, y);
            }
        }
    }

    public Vector3 GetCellPosition(HexCoordinates coord)
    {
        float x = coord.axialX * horizontalSpacing;
        float z = coord.axialY * verticalSpacing;
        // Odd columns sit half a row higher, and % keeps negative odd columns odd: column -1, row
        // 0 with spacing 1 gives (-1, 0, 0.5).
        if (coord.axialX % 2 != 0)
            z += verticalSpacing / 2;

        return new Vector3(x, 0, z);
    }

    protected virtual T AddCellAt(int x, int y)
    {
        HexCoordinates coord = new HexCoordinates(x, y);

        if (_cellLookup.ContainsKey(coord))
        {
            Debug.LogWarning("Already a cell at " + x + "," + y);
            return null;
        }
        else
        {
            T newCell = GameObject.Instantiate(cellPrefab);
            // Parenting before setting localPosition makes the position relative to the grid.
            newCell.transform.parent = transform;
            newCell.Coordinates = coord;
            newCell.transform.localPosition = GetCellPosition(coord);
            _cellLookup[coord] = newCell;
            return newCell;
        }
    }

    public bool IsReachable(HexCoordinates start, HexCoordinates end, HexTest hexPassable)
    {
        var visited = new HashSet<HexCoordinates>();

        FloodFill(start, visited, hexPassable);

        if (visited.Contains(end))
            return true;

        return false;
    }

    public virtual void FloodFill(HexCoordinates start, HashSet<HexCoordinates> visited, HexTest hexTest = null)
    {
        var queue = new Queue<HexCoordinates>();

        // A start that fails the test adds nothing, so the fill stops at once and IsReachable
        // returns false.
        if (hexTest == null || hexTest(start))
        {
            queue.Enqueue(start);
            visited.Add(start);
        }

        while (queue.Count > 0)
        {
            var c = queue.Dequeue();

            var neighbors = GetNeighbors(c);

            foreach (var n in neighbors)
            {
                // Marking on enqueue keeps each coordinate queued once; entries already in the
                // caller's visited set are never expanded, so the set can be preseeded to block
                // coordinates.
                if (!visited.Contains(n))
                {
                    if (hexTest == null || hexTest(n))
                    {
                        visited.Add(n);
                        queue.Enqueue(n);
                    }
                }
            }
        }
    }
}
