/*
 * Stores a hex position both in cube form, with three components summing to zero, and in offset
 * column and row form, each constructor deriving one from the other. Arithmetic runs on cube
 * components through the checked three-value constructor, while equality and hashing use column
 * and row.
 */
using System;
using UnityEngine;

[Serializable]
public struct HexCoordinates
{
    // Cubic
    [SerializeField]
    private int cx, cy, cz;

    // Axial
    [SerializeField]
    private int col, row;

    public HexCoordinates(int x, int y) {
        col = x;
        row = y;
        cx = col;
        // Example: column 3, row 2 gives cx 3, cz 2 - (3 - 1) / 2 = 1 and cy -4; the three-value
        // constructor reverses this to row 1 + 1 = 2.
        cz = row - (col - (col & 1)) / 2;
        cy = -cx - cz;
    }

    public HexCoordinates(int x, int y, int z) {
        if(x + y + z != 0) {
            throw new Exception("Cubic hex coordinates must sum to 0");
        }

        cx = x;
        cy = y;
        cz = z;
        col = x;
        row = cz+ (cx - (cx & 1)) / 2;
    }

    private static HexCoordinates _origin;

    public static HexCoordinates Origin {
        get {
            return _origin;
        }
    }


    public static HexCoordinates operator + (HexCoordinates c1, HexCoordinates c2) {
        return new HexCoordinates(c1.cx + c2.cx, c1.cy + c2.cy, c1.cz + c2.cz);
    }

    public static HexCoordinates operator - (HexCoordinates c1, HexCoordinates c2) {
        return new HexCoordinates(c1.cx - c2.cx, c1.cy - c2.cy, c1.cz - c2.cz);
    }

    public static bool operator == (HexCoordinates c1, HexCoordinates c2) {
        return c1.col == c2.col && c1.row == c2.row;
    }

    public static bool operator != (HexCoordinates c1, HexCoordinates c2) {
        return !(c1 == c2);
    }

    public int axialX {
        get {
            return col;
        }
    }

    public int axialY {
        get {
            return row;
        }
    }

    public int cubicX {
        get {
            return cx;
        }
    }

    public int cubicY {
        get {
            return cy;
        }
    }

    public int cubicZ {
        get {
            return cz;
        }
    }

    public int Distance(HexCoordinates coord) {
        // Example: from the origin to cube (3, -4, 1) the absolute differences sum to 8, so the
        // distance is 4 steps.
        return (Math.Abs(cx - coord.cx) + Math.Abs(cy - coord.cy) + Math.Abs(cz - coord.cz)) / 2;
    }

    public override string ToString() {
        return "Hex (" + axialX + "," +  axialY + ")";
    }

    public override int GetHashCode() {
        // Built from the same column and row as ==, so equal values hash alike; column 3, row 2
        // hashes to 20003.
        return (row*10000 + col);
    }

    public override bool Equals(object obj) {
        return obj is HexCoordinates && this == (HexCoordinates)obj;
    }
}
