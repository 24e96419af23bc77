/*
 * Drives the whole generator from seed to finished result through TestMaps, then reads the result
 * as a game would: tile ownership, markers, progress reports, meshes, player lookup and reset. The
 * step test also reaches the private region manager by reflection to check what survives a
 * restart. The minimap test relies on the stub GameObject list, where Find only sees objects not
 * yet destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fennelia.Collections;
using Fennelia.MapGenerator.Internal;
using UnityEngine;
using Xunit;

namespace Fennelia.MapGenerator.Tests;

/// <summary>
/// One test a job, through the library's public calls as a game makes them.
/// </summary>
public class GeneratorTests
{
    private static int TileRegion(MapGeneratorResult result, Unity.Mathematics.int2 point)
    {
        // tileRegions is flat, so the point is turned into an index over the map width.
        return result.tileRegions[CoordinateUtils.PointToIndex(point.x, point.y, result.size.x)];
    }

    [Fact]
    public void GenerateMakesAMapOfTheLayout()
    {
        using var generator = TestMaps.Generate(3);
        var result = generator.Result;

        // The layout yields six regions numbered 1 to 6, each with one origin, and each origin's
        // tile belongs to its own region.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, result.origins.Select(x => x.region).OrderBy(x => x));
        Assert.All(result.origins, x => Assert.Equal(x.region, TileRegion(result, x.point)));
        // The excluded node's id must never show up as a tile's region.
        Assert.DoesNotContain(TestMaps.ExcludedNode, result.tileRegions);
        Assert.NotEmpty(result.guards);
        Assert.All(result.guards, x => Assert.NotEqual(x.regionA, x.regionB));
        // Item spawn points come out sorted by distance from their region origin, nearest first.
        var distances = result.itemSpawnPoints.Select(x => x.distanceFromRegionOrigin).ToArray();
        Assert.NotEmpty(distances);
        Assert.Equal(distances.OrderBy(x => x), distances);
        var portals = result.portalSpawnPoints.Select(x => x.id).ToArray();
        // Portals may be left out entirely, but if any are placed, ids 1 and 2 both appear, in
        // that order.
        Assert.True(portals.Length == 0 || portals.SequenceEqual(new[] { 1, 2 }));
        Assert.Contains(result.roads, x => x.type > RoadType.None);

        // Seed 3 again must give the same tiles and seed 4 different ones, so a run repeats from
        // its seed.
        using var same = TestMaps.Generate(3);
        using var other = TestMaps.Generate(4);
        Assert.Equal(result.tileRegions.ToArray(), same.Result.tileRegions.ToArray());
        Assert.NotEqual(result.tileRegions.ToArray(), other.Result.tileRegions.ToArray());
    }

    [Fact]
    public void GenerateStepReportsEachStepAndStartsOverAfterStep30()
    {
        var layout = TestMaps.Layout();
        using var generator = TestMaps.Create(5);
        var progress = new List<MapGeneratorProgress>();
        generator.OnProgress = progress.Add;

        // Steps 1 to 29 each report step / 30, for example 0.5 after step 15. Meshes number 5
        // during steps 21 to 29 and 1 otherwise.
        for (int step = 1; step <= 30; step++)
        {
            generator.GenerateStep();
            // Step 30 starts over, so it reports the reset counter.
            Assert.Equal(step < 30 ? step / 30f : 0, progress[^1].progress);
            Assert.Equal(step is >= 21 and < 30 ? 5 : 1, generator.GetCurrentMeshes().Count());
        }

        Assert.Equal("Create regions centers", progress[0].message);
        // progress[28] is the report of step 29. Step 30 reports a seed other than 5, so the
        // restart does not reuse it, and the result is emptied.
        Assert.Equal("Complete", progress[28].message);
        Assert.StartsWith("Seed: ", progress[29].message);
        Assert.NotEqual("Seed: 5", progress[29].message);
        Assert.Empty(generator.Result.origins);

        for (int step = 1; step <= 3; step++)
        {
            generator.GenerateStep();
        }
        // The first step after the restart reports 1/30 again.
        Assert.Equal(1 / 30f, progress[30].progress);
        // After three steps of the new run, the private manager holds exactly one connection entry
        // per layout connection, so the restart cleared the old run's entries.
        var manager = (RegionManager)typeof(RandomMapGenerator).GetField("_regionManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(generator);
        Assert.Equal(layout.connections.Length, manager.connectionInfo.Length);
    }

    [Fact]
    public void RenderGivesOneMeshPer1024TilesWithTheirTriangles()
    {
        using var generator = TestMaps.Generate(3);
        var result = generator.Result;

        var meshes = result.Render();

        // Each mesh covers a block of 1024 tiles, so five meshes mean between 4097 and 5120 tiles.
        Assert.Equal(5, meshes.Length);
        int markers = result.origins.Length + result.guards.Length + result.itemSpawnPoints.Length + result.edges.Length + result.portalSpawnPoints.Length;
        for (int i = 0; i < meshes.Length; i++)
        {
            int tiles = 0;
            for (int tile = i * 1024; tile < Math.Min((i + 1) * 1024, result.tileRegions.Length); tile++)
            {
                // A Path or higher road adds a second hex on its tile. Each hex costs 6 triangles
                // of 3 indices, so a block of 1024 tiles without roads needs 18432.
                tiles += result.roads[tile].type >= RoadType.Path ? 2 : 1;
            }
            // Markers for origins, guards, spawn points, edges and portals go only into the first
            // mesh.
            int hexes = tiles + (i == 0 ? markers : 0);
            Assert.Equal(hexes * 6 * 3, meshes[i].triangles.Length);
        }
    }

    [Fact]
    public void ResultAnswersPlayersAndResetsToItsSize()
    {
        using var generator = TestMaps.Generate(3);
        var result = generator.Result;
        var player = result.origins.First(x => x.player == 2);
        // The first tile owned by no region, used to check that such a tile has no player.
        int noRegion = Array.IndexOf(result.tileRegions.ToArray(), 0);

        Assert.Equal(2, result.GetPlayerAt(player.point));
        Assert.Equal(0, result.GetPlayerAt(CoordinateUtils.IndexToPoint(noRegion, result.size.x).ToInt2()));

        // Reset(9) must leave a 70 by 70 map with every tile unowned, every road type null and
        // every marker list empty.
        result.Reset(9);

        Assert.Equal(70, result.size.x);
        Assert.Equal(70 * 70, result.tileRegions.Length);
        Assert.All(result.tileRegions, x => Assert.Equal(0, x));
        Assert.All(result.roads, x => Assert.Null(x.type));
        Assert.True(result.origins.IsEmpty && result.guards.IsEmpty && result.itemSpawnPoints.IsEmpty && result.edges.IsEmpty && result.portalSpawnPoints.IsEmpty);
    }

    [Fact]
    public void MinimapDrawsTheLayoutAndDestroysItsCanvas()
    {
        var settings = ScriptableObject.CreateInstance<LayoutMinimapGeneratorSettings>();
        Sprite Blank(string name)
        {
            // Blank 16 by 16 sprites are enough, as the stub renders nothing.
            var sprite = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
        settings.connectionSprite = Blank("connection");
        settings.neutralNodeSprite = settings.settlementNodeSprite = settings.playerNodeSprite = Blank("node");
        settings.neutralNodeBorderSprite = settings.settlementNodeBorderSprite = settings.playerNodeBorderSprite = Blank("border");
        settings.playerColors = new[] { Color.blue, Color.yellow };

        var texture = new LayoutMinimapGenerator(settings).Generate(TestMaps.Layout());

        // The texture comes out at 256 by 256. No object named after the generator or named node
        // is left, so its canvas was destroyed with its children.
        Assert.Equal(256, texture.width);
        Assert.Equal(256, texture.height);
        Assert.Null(GameObject.Find(nameof(LayoutMinimapGenerator)));
        Assert.Null(GameObject.Find("node"));
    }
}
