/*
 * Checks the hex Translator on a 10 by 10 map in both layouts, the clamping index helpers, the
 * fixed-size NativeCollection structs, and the game-mode and direction helpers the jobs use. Grid
 * gives each test a fresh translator value. World positions are compared within 1e-4 because they
 * come from float math.
 */
using System;
using Fennelia.Collections;
using Fennelia.Grid;
using Fennelia.MapGenerator.Internal;
using Fennelia.MapGenerator.Internal.Jobs;
using Unity.Collections;
using Unity.Mathematics;
using Xunit;

namespace Fennelia.MapGenerator.Tests;

/// <summary>
/// The grid, collections and direction rules that every job rests on.
/// </summary>
public class GridTests
{
    private static Translator Grid(TranslatorType type) => new() { size = new int2(10, 10), type = type };

    [Fact]
    public void FlatGridIsTheOneCoordinateConverterReads()
    {
        var grid = Grid(TranslatorType.Flat);
        // Converting from a flat grid to itself must give every in-map point back unchanged.
        var converter = new CoordinateConverter(grid, grid);
        for (int y = 0; y < 10; y++)
        {
            for (int x = 0; x < 10; x++)
            {
                var point = new int2(x, y);
                if (grid.IsWithinMap(point))
                {
                    Assert.Equal(point, converter.Convert(point));
                }
            }
        }
    }

    [Theory]
    [InlineData(TranslatorType.Flat)]
    [InlineData(TranslatorType.FlatTopped)]
    public void NeighboursRingTheCellAcrossItsSidesAndCorners(TranslatorType type)
    {
        var grid = Grid(type);
        var point = new int2(4, 5);
        float3 center = grid.PointToWorld(point);
        Assert.Equal(point, grid.WorldToPoint(center));
        for (int i = 0; i < grid.neighborCount; i++)
        {
            // A neighbour's center lies at twice the vector to the midpoint of corners i and i +
            // 1, and a diagonal neighbour lies at three times corner i. The % 6 joins corner 5
            // back to corner 0.
            float3 side = (grid.GetWorldSpaceCorner(i) + grid.GetWorldSpaceCorner((i + 1) % 6)) / 2;
            AssertNear(center + side * 2, grid.PointToWorld(grid.GetNeighbor(point, i)));
            AssertNear(center + grid.GetWorldSpaceCorner(i) * 3, grid.PointToWorld(grid.GetDiagonalNeighbor(point, i)));
            // WorldToPoint must map that center back to the same neighbour, so both conversions
            // agree.
            Assert.Equal(grid.GetNeighbor(point, i), grid.WorldToPoint(center + side * 2));
        }
        // E comes first and the ring turns through north.
        Assert.True(grid.GetWorldSpaceCorner(0).x > 0 && grid.GetWorldSpaceCorner(1).z > grid.GetWorldSpaceCorner(0).z);
    }

    private static void AssertNear(float3 expected, float3 actual)
    {
        Assert.True(math.distance(expected, actual) < 1e-4f, $"{expected} != {actual}");
    }

    [Fact]
    public void PointsInLineStepsFromNeighbourToNeighbourWithinTheBuffer()
    {
        var grid = Grid(TranslatorType.Flat);
        var buffer = new NativeArray<int2>(32, Allocator.Temp);

        grid.PointsInLine(new int2(0, 0), new int2(8, 5), buffer, out int count);

        // Both ends are included, so a line of distance n fills n + 1 points, each one step from
        // the last.
        Assert.Equal(grid.Distance(new int2(0, 0), new int2(8, 5)) + 1, count);
        Assert.Equal(new int2(0, 0), buffer[0]);
        Assert.Equal(new int2(8, 5), buffer[count - 1]);
        for (int i = 1; i < count; i++)
        {
            Assert.Equal(1, grid.Distance(buffer[i - 1], buffer[i]));
        }

        // With only 4 slots, the count stops at 4 instead of running past the buffer.
        grid.PointsInLine(new int2(0, 0), new int2(8, 5), new NativeArray<int2>(4, Allocator.Temp), out count);
        Assert.Equal(4, count);
    }

    [Fact]
    public void PointToIndexClampsPointsOffTheMap()
    {
        // A negative x clamps to column 0, and (10, 10) on a width of 10 clamps to 99, the last of
        // the 100 indices. An in-map point such as (3, 4) survives the round trip.
        Assert.Equal(CoordinateUtils.PointToIndex(0, 3, 10), CoordinateUtils.PointToIndex(-1, 3, 10));
        Assert.Equal(99, CoordinateUtils.PointToIndex(10, 10, 10));
        Assert.Equal(new int2(3, 4), CoordinateUtils.IndexToPoint(CoordinateUtils.PointToIndex(3, 4, 10), 10).ToInt2());
    }

    [Fact]
    public void NativeCollectionsAreFixedInlineValues()
    {
        var eight = new NativeCollection8<int>(new[] { 1, 2, 3, 4, 5, 6, 7, 8 });
        // copy is an independent value, so writing to it leaves eight unchanged.
        var copy = eight;
        copy[0] = 9;
        var areas = new NativeCollection32<ushort>();
        for (ushort i = 0; i < 32; i++)
        {
            areas.AddLast(i);
        }

        Assert.Equal(1, eight[0]);
        // AddLast past capacity throws, at 8 items for NativeCollection8 and 32 for
        // NativeCollection32.
        Assert.Throws<InvalidOperationException>(() => eight.AddLast(9));
        Assert.Throws<InvalidOperationException>(() => areas.AddLast(32));
        Assert.True(areas.Contains(31));
        // Reading past the count gives -1 instead of throwing.
        Assert.Equal(-1, new NativeCollection8<int>(new[] { 1 })[1]);
    }

    [Fact]
    public void GameModesMatchOnSharedNonNegativeEntries()
    {
        var empty = new NativeCollection8<int>(new int[0]);

        // Two collections match when they share an entry; two empty ones do not.
        Assert.True(CreateRegionCentersJob.IsIncludedInCollection(new NativeCollection8<int>(new[] { 2, 5 }), new NativeCollection8<int>(new[] { 5 })));
        Assert.False(CreateRegionCentersJob.IsIncludedInCollection(new NativeCollection8<int>(new[] { 2 }), new NativeCollection8<int>(new[] { 5 })));
        Assert.False(CreateRegionCentersJob.IsIncludedInCollection(empty, empty));
    }

    [Fact]
    public void AdjacentDirectionsWrapRoundTheRing()
    {
        var southEast = new NativeCollection8<bool>();
        southEast[(int)HexUtils.HexDirection.SE] = true;
        var west = new NativeCollection8<bool>();
        west[(int)HexUtils.HexDirection.W] = true;

        // E counts as adjacent to SE, and SW to W, but E is not adjacent to its opposite, W.
        Assert.True(HexUtils.DirectionHaveAdjacentNeighbor(HexUtils.HexDirection.E, southEast));
        Assert.True(HexUtils.DirectionHaveAdjacentNeighbor(HexUtils.HexDirection.SW, west));
        Assert.False(HexUtils.DirectionHaveAdjacentNeighbor(HexUtils.HexDirection.E, west));
    }
}
