/*
 * A serializable position on a grid of square sectors 4000 units wide: a universe name, integer
 * sector indices, and a local offset from the sector centre. Normalized moves overflowing offsets
 * into the indices. MapCoordinates expresses a position in fractional sector units, which Distance
 * scales back to world units. FromSectorId parses the id form that GetSectorId builds.
 */
using UnityEngine;
using System;

[Serializable]
public class SuperCoordinates
{

    public const float SECTOR_SIZE = 4000;
    /// <summary>
    /// OutOfSector tolerates this many units past the sector edge.
    /// </summary>
    public const float EDGE_BUFFER = 1f;

    public string universe;
    public int uX;
    public int uZ;

    // Units centered around sector at ranges [-2000, 2000] in X and Z axis.
    public float localX;
    public float localZ;

    public SuperCoordinates() { }

    public SuperCoordinates(SuperCoordinates original)
    {
        universe = original.universe;
        uX = original.uX;
        uZ = original.uZ;
        localX = original.localX;
        localZ = original.localZ;
    }

    public SuperCoordinates(string universe, int ux, int uz, float x, float z)
    {
        this.universe = universe;
        this.uX = ux;
        this.uZ = uz;
        localX = x;
        localZ = z;
    }

    public static SuperCoordinates FromSectorId(string sectorId)
    {
        var super = new SuperCoordinates();
        // Example: "sector_Alpha_3_-2" gives universe "alpha", uX 3 and uZ -2; non-numeric parts
        // make Int32.Parse throw.
        var split = sectorId.Split(new char[] { '_' });
        if (split.Length > 1)
        {
            super.universe = split[1].ToLower();
        }
        if (split.Length > 3)
        {
            super.uX = Int32.Parse(split[2]);
            super.uZ = Int32.Parse(split[3]);
        }
        else
        {
            Debug.LogWarning("Not a valid SuperCoordinate scene name");
        }
        return super;
    }

    /// <summary>
    /// Returns a normalized super coordinate. Since localX and localZ are local to the unisector, they
    /// may wander beyond the -2000 to 2000 range. This method handles the bounds wrapping.
    /// </summary>
    public static SuperCoordinates Normalized(SuperCoordinates super)
    {
        // Example: localX 4500 gives 1.125, rounded to 1, so uX rises by 1 and localX becomes 500.
        // localX -2500 gives -0.625, rounded to -1, and becomes 1500. Exactly 2000 gives 0.5,
        // which Mathf.Round takes to 0, so it stays put.
        var newUX = (int)Mathf.Round(super.localX / SECTOR_SIZE);
        var newUZ = (int)Mathf.Round(super.localZ / SECTOR_SIZE);

        var newLocalX = super.localX - newUX * SECTOR_SIZE;
        var newLocalZ = super.localZ - newUZ * SECTOR_SIZE;

        return new SuperCoordinates()
        {
            universe = super.universe,
            uX = super.uX + newUX,
            uZ = super.uZ + newUZ,
            localX = newLocalX,
            localZ = newLocalZ
        };
    }

    public static float Distance(SuperCoordinates s1, SuperCoordinates s2)
    {
        // The universe is not compared.
        return Vector3.Distance(s1.MapCoordinates, s2.MapCoordinates) * SECTOR_SIZE;
    }

    public Vector3 LocalCoordinates
    {
        get
        {
            return new Vector3(localX, 0, localZ);
        }
    }

    public Vector3 MapCoordinates
    {
        get
        {
            // The 0.5 puts whole numbers on sector corners. Example: uX 3 with localX -2000 gives
            // 3.0, and with localX 0 gives 3.5.
            var x = uX + (localX / SECTOR_SIZE) + 0.5f;
            var z = uZ + (localZ / SECTOR_SIZE) + 0.5f;

            return new Vector3(x, 0, z);
        }
    }

    public bool OutOfSector
    {
        get
        {
            if (localX < -(2000 + EDGE_BUFFER)) return true;
            if (localX > (2000 + EDGE_BUFFER)) return true;
            if (localZ < -(2000 + EDGE_BUFFER)) return true;
            if (localZ > (2000 + EDGE_BUFFER)) return true;

            return false;
        }
    }

    public string GetSectorId()
    {
        return "sector_" + universe + "_" + uX + "_" + uZ;
    }

    public string DisplayFormat
    {
        get
        {
            // Maps the offset to 0 to 100 across the sector. Example: uX 3, localX 0, uZ -1,
            // localZ 1000 gives "3.50 x -1.75".
            var x = (int)((localX + 2000) * 100 / SECTOR_SIZE);
            var z = (int)((localZ + 2000) * 100 / SECTOR_SIZE);

            var xStr = x.ToString("D2");
            var zStr = z.ToString("D2");

            return uX + "." + xStr + " x " + uZ + "." + zStr;
        }
    }

    public override string ToString()
    {
        return GetSectorId() + " " + localX + " x " + localZ;
    }
}
