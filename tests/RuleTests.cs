/*
 * Checks value-level rules without building a scene: hex coordinate conversion, equality and
 * arithmetic; sector wrapping, ids and map positions of super coordinates; weighted selection;
 * first-order intercept time. Each test builds its values directly and compares exact results, or
 * results within a tolerance for floats. The expected numbers are traced in the comments beside
 * the data, so a change to a constant or formula shows up as a specific failing case.
 */
using System;
using UnityEngine;
using Xunit;

public class HexCoordinatesRuleTests
{
    /// <summary>
    /// Every cubic triple here sums to zero with cubicX equal to the column, for example (3, -4,
    /// 1). The test converts offset to cubic, then cubic back to axial, so both directions must
    /// agree.
    /// </summary>
    [Theory]
    [InlineData(3, 2, -4, 1)]   // even-row example from the code's comment, odd column
    [InlineData(4, 3, -5, 1)]   // even column
    [InlineData(-3, 2, -1, 4)]  // negative odd column
    public void OffsetAndCubicConstructors_Agree(int col, int row, int cubicY, int cubicZ)
    {
        var fromOffset = new HexCoordinates(col, row);
        Assert.Equal(col, fromOffset.cubicX);
        Assert.Equal(cubicY, fromOffset.cubicY);
        Assert.Equal(cubicZ, fromOffset.cubicZ);

        var fromCubic = new HexCoordinates(col, cubicY, cubicZ);
        Assert.Equal(col, fromCubic.axialX);
        Assert.Equal(row, fromCubic.axialY);
    }

    [Fact]
    public void CubicNotSummingToZero_Throws()
    {
        // 1 + 1 - 1 is 1, not 0, so the triple is not a hex. xUnit's Throws<Exception> requires
        // exactly Exception, not a subclass.
        Assert.Throws<Exception>(() => new HexCoordinates(1, 1, -1));
    }

    /// <summary>
    /// Half the sum of absolute cubic components; for example (2, -1, -1) gives (2 + 1 + 1) / 2 =
    /// 2. Both directions are asserted, so the distance must be symmetric.
    /// </summary>
    [Theory]
    [InlineData(0, 0, 0, 0)]
    [InlineData(1, -1, 0, 1)]
    [InlineData(2, -1, -1, 2)]
    [InlineData(-3, 3, 0, 3)]
    public void Distance_IsHalfCubicManhattan(int x, int y, int z, int expected)
    {
        var origin = new HexCoordinates(0, 0, 0);
        var other = new HexCoordinates(x, y, z);
        Assert.Equal(expected, origin.Distance(other));
        Assert.Equal(expected, other.Distance(origin));
    }

    [Fact]
    public void Addition_AddsCubicComponents()
    {
        // (3,2) is cubic (3,-4,1), (1,0) is cubic (1,-1,0); the sum (4,-5,1) is offset (4,3).
        var sum = new HexCoordinates(3, 2) + new HexCoordinates(1, 0);
        Assert.Equal(new HexCoordinates(4, 3), sum);
    }

    [Fact]
    public void Subtraction_UndoesAddition()
    {
        // Cubically (4, -5, 1) minus (1, -1, 0) is (3, -4, 1), which is offset (3, 2). Any value
        // minus itself must equal Origin.
        var difference = new HexCoordinates(4, 3) - new HexCoordinates(1, 0);
        Assert.Equal(new HexCoordinates(3, 2), difference);
        Assert.Equal(HexCoordinates.Origin, difference - difference);
    }

    [Fact]
    public void Equality_ComparesPositionWhicheverConstructorBuiltIt()
    {
        // Equality and the hash code must match for the same hex however it was built, so HashSet
        // lookups of HexCoordinates work. The last check differs only in the row.
        var a = new HexCoordinates(3, 2);
        var b = new HexCoordinates(3, -4, 1);
        Assert.True(a == b);
        Assert.False(a != b);
        Assert.True(a.Equals((object)b));
        Assert.Equal(a.GetHashCode(), b.GetHashCode());

        var c = new HexCoordinates(3, 3);
        Assert.False(a == c);
        Assert.True(a != c);
        Assert.False(a.Equals((object)c));
    }
}

public class SuperCoordinatesRuleTests
{
    /// <summary>
    /// Sectors are 4000 wide with local coordinates kept near ±2000, so localX moves to the nearest
    /// sector. 2500 becomes uX 4, -1500; 6100 shifts two sectors to uX 5, 6100 - 8000 = -1900; 1999
    /// stays.
    /// </summary>
    [Theory]
    [InlineData(2500f, 4, -1500f)]
    [InlineData(6100f, 5, -1900f)]
    [InlineData(-2500f, 2, 1500f)]
    [InlineData(1999f, 3, 1999f)]
    public void Normalized_WrapsLocalXToNearestSector(float localX, int expectedUX, float expectedLocalX)
    {
        var n = SuperCoordinates.Normalized(new SuperCoordinates("alpha", 3, 0, localX, 0));
        Assert.Equal(expectedUX, n.uX);
        Assert.Equal(expectedLocalX, n.localX);
    }

    [Fact]
    public void Normalized_WrapsZAndKeepsUniverse()
    {
        // -6100 in uZ -2 shifts by two sectors to uZ -4, with -6100 + 8000 = 1900. X and the
        // universe name are untouched.
        var n = SuperCoordinates.Normalized(new SuperCoordinates("alpha", 3, -2, 0, -6100));
        Assert.Equal("alpha", n.universe);
        Assert.Equal(3, n.uX);
        Assert.Equal(0f, n.localX);
        Assert.Equal(-4, n.uZ);
        Assert.Equal(1900f, n.localZ);
    }

    [Fact]
    public void SectorId_RoundTrips()
    {
        // The id is "sector_", the universe, then x and z joined by underscores, with a negative z
        // keeping its minus sign.
        var s = SuperCoordinates.FromSectorId("sector_alpha_2_-3");
        Assert.Equal("alpha", s.universe);
        Assert.Equal(2, s.uX);
        Assert.Equal(-3, s.uZ);
        Assert.Equal("sector_alpha_2_-3", s.GetSectorId());
    }

    /// <summary>
    /// The edge lies between 2001 and 2001.5 on each axis and each side. Two axes both at 2001
    /// still count as inside, so each axis is judged separately.
    /// </summary>
    [Theory]
    [InlineData(2001f, 0f, false)]
    [InlineData(-2001f, -2001f, false)]
    [InlineData(2001.5f, 0f, true)]
    [InlineData(-2001.5f, 0f, true)]
    [InlineData(0f, 2001.5f, true)]
    [InlineData(0f, -2001.5f, true)]
    public void OutOfSector_OnlyPastEdgeBuffer(float localX, float localZ, bool expected)
    {
        var s = new SuperCoordinates("alpha", 0, 0, localX, localZ);
        Assert.Equal(expected, s.OutOfSector);
    }

    [Fact]
    public void MapCoordinates_AreSectorUnitsFromCorner()
    {
        // Map units count sectors from the corner at local -2000: x = 3 + (1000 + 2000) / 4000 =
        // 3.75, and z = -2 + (-2000 + 2000) / 4000 = -2.
        var map = new SuperCoordinates("alpha", 3, -2, 1000, -2000).MapCoordinates;
        Assert.Equal(3.75f, map.x, 0.0001f);
        Assert.Equal(0f, map.y);
        Assert.Equal(-2f, map.z, 0.0001f);
    }
}

public class WeightedSelectorRuleTests
{
    /// <summary>
    /// A weight 1 then B weight 3, total 4, so the scaled draw gives A [0, 1) and B [1, 4).
    /// </summary>
    private static WeightedSelector<string> AOneBThree()
    {
        var selector = new WeightedSelector<string>();
        selector.Add("A", 1);
        selector.Add("B", 3);
        return selector;
    }

    /// <summary>
    /// The draw is scaled by the total and compared with running sums in insertion order. 0.2 * 4 =
    /// 0.8 is below 1, so A; 0.3 * 4 = 1.2, so B.
    /// </summary>
    [Theory]
    [InlineData(0.2, "A")]
    [InlineData(0.25, "B")]   // 0.25 * 4 = 1 is exactly A's threshold, so B
    [InlineData(0.3, "B")]
    public void ChooseElement_PicksByWeightInInsertionOrder(double random, string expected)
    {
        Assert.Equal(expected, AOneBThree().ChooseElement(random));
    }

    [Fact]
    public void ChooseElement_InDefaultShare_ReturnsDefault()
    {
        var selector = AOneBThree();
        selector.SetDefaultFrequency(4);   // total 8: A [0,1), B [1,4), default [4,8)
        // 0.45 * 8 = 3.6 lies in B's share. 0.6 * 8 = 4.8 lies in the default share, which yields
        // null for string.
        Assert.Equal("B", selector.ChooseElement(0.45));
        Assert.Null(selector.ChooseElement(0.6));
    }

    [Fact]
    public void ResettingWeight_MovesKeyToEnd()
    {
        var selector = AOneBThree();
        selector["A"] = 1;   // order is now B (3), A (1)
        // With B first, B spans [0, 3) and A spans [3, 4): 0.2 * 4 = 0.8 picks B, and 0.9 * 4 =
        // 3.6 picks A.
        Assert.Equal("B", selector.ChooseElement(0.2));
        Assert.Equal("A", selector.ChooseElement(0.9));
    }

    [Theory]
    [InlineData(-0.1)]
    [InlineData(1.1)]
    public void ChooseElement_OutsideZeroToOne_Throws(double random)
    {
        // Draws must lie within 0 to 1; values just outside on either side throw exactly
        // Exception.
        Assert.Throws<Exception>(() => AOneBThree().ChooseElement(random));
    }

    [Fact]
    public void TotalValue_TracksWeightsAndDefault()
    {
        // 1 + 3 + default 2 = 6; setting A to 5 gives 5 + 3 + 2 = 10; removing B gives 5 + 2 = 7.
        var selector = AOneBThree();
        selector.SetDefaultFrequency(2);
        Assert.Equal(6, selector.TotalValue);
        selector["A"] = 5;
        Assert.Equal(10, selector.TotalValue);
        selector.Remove("B");
        Assert.Equal(7, selector.TotalValue);
    }
}

public class InterceptRuleTests
{
    /// <summary>
    /// The time solves |p + v t| = s t. In the first row, 100 + 25t² = 100t², so t = √(4/3) ≈
    /// 1.1547. In the second, the t² terms cancel, leaving 100 - 100t = 0, so t = 1. In the third,
    /// 100 + 100t² = 25t² has no real root, so the result is 0.
    /// </summary>
    [Theory]
    [InlineData(10f, 0f, 0f, 0f, 5f, 0f, 10f, 1.1547f)]   // crossing target, two roots, positive one
    [InlineData(10f, 0f, 0f, -5f, 0f, 0f, 5f, 1f)]        // similar speeds: linear case
    [InlineData(10f, 0f, 0f, 0f, 10f, 0f, 5f, 0f)]        // target too fast: no solution
    [InlineData(10f, 0f, 0f, 0f, 0f, 0f, 10f, 0f)]        // stationary target
    public void FirstOrderInterceptTime_SolvesInterceptOrReturnsZero(
        float px, float py, float pz, float vx, float vy, float vz, float shotSpeed, float expected)
    {
        float t = Intercept.FirstOrderInterceptTime(shotSpeed, new Vector3(px, py, pz), new Vector3(vx, vy, vz));
        Assert.Equal(expected, t, 0.001f);
    }

    [Fact]
    public void FirstOrderIntercept_AdvancesTargetByRelativeVelocity()
    {
        // Relative position (10,0,0), relative velocity (0,5,0), shot speed 10: t = 1.1547.
        var aim = Intercept.FirstOrderIntercept(
            new Vector3(5, 0, 0), new Vector3(0, 0, 1), 10f,
            new Vector3(15, 0, 0), new Vector3(0, 5, 1));
        // The aim is the target position plus the relative velocity times t. Along y, 5 * 1.1547 =
        // 5.7735. Along z it stays 0, because both z velocities are 1 and cancel.
        Assert.Equal(15f, aim.x, 0.001f);
        Assert.Equal(5.7735f, aim.y, 0.001f);
        Assert.Equal(0f, aim.z, 0.001f);
    }
}
