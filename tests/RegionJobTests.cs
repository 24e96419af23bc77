/*
 * Sets up a RegionManager or MapGeneratorResult by hand through TestMaps, runs one job through its
 * static Schedule call and checks the rule that job keeps. Own and AddRegion stand in for the
 * earlier jobs by marking areas as owned and adding regions, so each test starts from just the
 * state it needs. Indices are built with a width of 10 to match the manager's grid.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fennelia.Collections;
using Fennelia.MapGenerator.Internal;
using Fennelia.MapGenerator.Internal.Jobs;
using Unity.Mathematics;
using Xunit;

namespace Fennelia.MapGenerator.Tests;

/// <summary>
/// The rules of single jobs, run on a region manager or result set up by hand.
/// </summary>
public class RegionJobTests
{
    /// <summary>
    /// Gives the area at x, y of a 10 by 10 manager to a region, as the jobs before would.
    /// </summary>
    private static ushort Own(RegionManager manager, int x, int y, int region)
    {
        ushort index = CoordinateUtils.PointToIndex(x, y, 10);
        // The area is copied out, changed and written back, since a change made only to the copy
        // of a struct element would not reach the manager.
        var area = manager.areas[index];
        area.region = region;
        manager.areas[index] = area;
        return index;
    }

    private static void AddRegion(RegionManager manager, int id, int x, int y, byte wanted = 0, byte player = 0)
    {
        ushort origin = Own(manager, x, y, id);
        // The region owns its origin area from the start. Its group equals its id, so no two test
        // regions share a group, and a player number above 0 makes it a starting region.
        var region = new Region
        {
            id = id, origin = origin, worldOrigin = manager.areas[origin].worldPosition, wantedAreaCount = wanted,
            player = player, isStartingRegion = player > 0, group = id
        };
        region.areas.AddLast(origin);
        manager.regions.Add(region);
    }

    [Fact]
    public void ConnectionsOfAGroupShareTheirRolls()
    {
        // Group 1 rolls difficulty over 1 to 1000 and both chances at 0.5, so equal results for
        // its two members are unlikely unless the roll is shared.
        var connections = new[]
        {
            new MapGeneratorLayoutConnection { group = 1, difficulty = new int2(1, 1000), guardChance = 0.5f, spawnChance = 0.5f },
            new MapGeneratorLayoutConnection { group = 1, difficulty = new int2(1, 1000), guardChance = 0.5f, spawnChance = 0.5f },
            new MapGeneratorLayoutConnection { group = 2, difficulty = new int2(500, 501) },
            new MapGeneratorLayoutConnection { group = 0, difficulty = new int2(10, 11) },
            new MapGeneratorLayoutConnection { group = 0, difficulty = new int2(500, 501) }
        };
        using var manager = TestMaps.Manager(new MapGeneratorLayout { connections = connections });

        ConnectRegionsJob.Schedule(manager, true);

        var info = manager.connectionInfo;
        Assert.Equal((info[0].difficulty, info[0].shouldSpawn, info[0].shouldSpawnGuard), (info[1].difficulty, info[1].shouldSpawn, info[1].shouldSpawnGuard));
        // A range of (500, 501) yields 500.
        Assert.Equal(500, info[2].difficulty);
        // Group 0 is no group: each of its connections keeps its own rolls.
        Assert.Equal((10, 500), (info[3].difficulty, info[4].difficulty));
    }

    [Fact]
    public void NodesNeverTakeAnAreaAnotherRegionOwns()
    {
        MapGeneratorLayoutNode AtCenter(int id)
        {
            var node = TestMaps.Node(id, 0.5f, 0.5f);
            // Both nodes are pinned to the map center, so the second must fall back to another
            // area.
            node.minPoint = node.maxPoint = new float2(0.5f, 0.5f);
            return node;
        }
        using var manager = TestMaps.Manager(new MapGeneratorLayout { nodes = new[] { AtCenter(1), AtCenter(2) } });

        CreateRegionCentersJob.Schedule(manager);

        Assert.Equal(2, manager.regions.Length);
        Assert.All(manager.regions, x => Assert.Equal(x.id, manager.areas[x.origin].region));
    }

    [Fact]
    public void NoEdgeIsDrawnAlongAWideConnection()
    {
        var connections = new[]
        {
            new MapGeneratorLayoutConnection { nodeFrom = 3, nodeTo = 4 },
            new MapGeneratorLayoutConnection { nodeFrom = 1, nodeTo = 2, wide = true }
        };
        using var manager = TestMaps.Manager(new MapGeneratorLayout { connections = connections });
        // connectionInfo runs parallel to the layout connections: entry 1 belongs to the wide link
        // between nodes 1 and 2 and is marked to spawn.
        manager.connectionInfo.Add(new ConnectionInfo { shouldSpawn = false });
        manager.connectionInfo.Add(new ConnectionInfo { shouldSpawn = true });
        AddRegion(manager, 1, 4, 4);
        AddRegion(manager, 2, 5, 4);
        ushort a = manager.regions[0].origin, b = manager.regions[1].origin;

        CreateRegionEdges.Schedule(manager);

        // Edges are drawn elsewhere, yet none joins the origins of regions 1 and 2 in either
        // direction.
        Assert.NotEmpty(manager.edges);
        Assert.DoesNotContain(manager.edges, x => (x.fromAreaIndex == a && x.toAreaIndex == b) || (x.fromAreaIndex == b && x.toAreaIndex == a));
    }

    [Fact]
    public void RoadsGiveWayOnlyToTheSameOrAHigherType()
    {
        using var manager = TestMaps.Manager(new MapGeneratorLayout());
        var translator = manager.translator;
        ushort from = CoordinateUtils.PointToIndex(4, 4, 10);
        // Side 0 of (4, 4) leads to its east neighbour, whose side 3 points back, so the road is
        // stored on both ends.
        var east = translator.GetNeighbor(new int2(4, 4), 0);
        ushort to = CoordinateUtils.PointToIndex(east.x, east.y, 10);
        RoadType? Road() => manager.areas[from].neighbors[0].RoadType;

        Assert.True(ConnectRegionsJob.TryConnectWithRoads(translator, manager.areas, from, to, RoadType.Road));
        Assert.Equal(RoadType.Road, manager.areas[to].neighbors[3].RoadType);
        // A Path is refused over a Road, and the Road stays. Muddy is accepted over it and takes
        // the difficulty rolled from (7, 7), which is 7.
        Assert.False(ConnectRegionsJob.TryConnectWithRoads(translator, manager.areas, from, to, RoadType.Path));
        Assert.Equal(RoadType.Road, Road());
        Assert.True(ConnectRegionsJob.TryConnectWithRoads(translator, manager.areas, from, to, RoadType.Muddy, new int2(7, 7)));
        Assert.Equal((RoadType.Muddy, 7), (Road(), manager.areas[from].neighbors[0].connectionDifficulty));
        // (6, 4) is two columns away, not a neighbour, so no road is made.
        Assert.False(ConnectRegionsJob.TryConnectWithRoads(translator, manager.areas, from, CoordinateUtils.PointToIndex(6, 4, 10), RoadType.Road));
    }

    [Fact]
    public void CleanupRemovesCornersAndKeepsStraightRunsAndDeadEnds()
    {
        using var result = new MapGeneratorResult(new int2(10, 10), new int2(10, 10), 1, new RegionRendererColors());
        void Road(int x, int y) => result.roads[CoordinateUtils.PointToIndex(x, y, 10)] = new Road { type = RoadType.Road };
        RoadType? At(int x, int y) => result.roads[CoordinateUtils.PointToIndex(x, y, 10)].type;
        // A straight run along y 2, and an L of three tiles at y 6 and 7 with its corner at (2,
        // 6).
        for (int x = 1; x <= 4; x++)
        {
            Road(x, 2);
        }
        Road(1, 6);
        Road(2, 6);
        Road(2, 7);

        CleanupRoadsJob.Schedule(result);

        Assert.All(Enumerable.Range(1, 4), x => Assert.Equal(RoadType.Road, At(x, 2)));
        // The corner is set to None rather than left null, and both ends of the L stay.
        Assert.Equal(RoadType.None, At(2, 6));
        Assert.Equal((RoadType.Road, RoadType.Road), (At(1, 6), At(2, 7)));

        // 65536 tiles, as many as ushort indices reach.
        using var large = new MapGeneratorResult(new int2(256, 256), new int2(256, 256), 1, new RegionRendererColors());
        // A ushort counter cannot pass the last index, so the job must end its loop some other
        // way. The 30 second wait turns a job that never returns into a failure instead of a hung
        // run.
        Assert.True(Task.Run(() => CleanupRoadsJob.Schedule(large)).Wait(TimeSpan.FromSeconds(30)));
    }

    [Fact]
    public void RoadTilesKeepWithinHalfATileOfTheStraightLine()
    {
        using var manager = TestMaps.Manager(new MapGeneratorLayout());
        // Areas live on the 10 by 10 manager grid and roads on a 70 by 70 tile grid; the converter
        // maps an area's world position to its tile.
        using var result = new MapGeneratorResult(new int2(70, 70), new int2(70, 70), 1, new RegionRendererColors());
        var converter = new CoordinateConverter(manager.translator, result.translator);
        int2 At(int index) => converter.Convert(manager.areas[index].worldPosition);
        int2 Delta(int index, int side) => At(manager.areas[index].neighbors[side].areaIndex) - At(index);
        // A link 7 tiles across and 1 along, where a line that steps wrong leaves the nearest tiles.
        var inner = Enumerable.Range(0, 100).Where(i => i % 10 is > 1 and < 8 && i / 10 is > 1 and < 8);
        // Only areas two or more from every edge are tried, each with all six of its sides.
        var (from, side) = inner.SelectMany(i => Enumerable.Range(0, 6).Select(j => (i, j)))
            .First(x => Math.Abs(Delta(x.i, x.j).x) == 7 && Math.Abs(Delta(x.i, x.j).y) == 1);
        var area = manager.areas[from];
        var neighbor = area.neighbors[side];
        // The road is set on this one side of this one area, so the job draws just this link.
        neighbor.RoadType = RoadType.Road;
        area.neighbors[side] = neighbor;
        manager.areas[from] = area;

        CreateRoadsJob.Schedule(manager, result);

        int2 start = At(from), d = Delta(from, side);
        var tiles = Enumerable.Range(0, 4900).Where(x => result.roads[x].type.HasValue).Select(x => CoordinateUtils.IndexToPoint(x, 70).ToInt2()).ToArray();
        Assert.Equal(8, tiles.Length);
        // Seven steps give 8 tiles. |cross| / |d| is a tile's distance from the line and |d| is
        // about 7.07, so 2 |cross| <= 7 keeps each tile within about half a tile of it. With start
        // (0, 0) and d (7, 1), tile (4, 1) gives |4 - 7| = 3 and 6 <= 7, but tile (3, 1) gives 4
        // and 8 > 7.
        Assert.All(tiles, x => Assert.True(2 * Math.Abs((x.x - start.x) * d.y - (x.y - start.y) * d.x) <= 7, $"{x} off the line from {start} by {d}"));
    }

    [Fact]
    public void EachHalfOfARoadGetsItsOwnSpawnPoints()
    {
        using var manager = TestMaps.Manager(new MapGeneratorLayout());
        AddRegion(manager, 1, 4, 4);
        // The to area is also given to region 1, so both halves of the road lie in one region.
        ushort from = manager.regions[0].origin, to = Own(manager, 5, 4, 1);
        ConnectRegionsJob.TryConnectWithRoads(manager.translator, manager.areas, from, to, RoadType.Road);

        CreateSpawnPointsOnRoadsJob.Schedule(manager, TestMaps.Settings);

        var points = manager.spawnPoints.Select(x => x.worldPosition).ToArray();
        Assert.NotEmpty(points);
        // Each point finds exactly one point within 0.01, itself, so the two halves never put a
        // point on the same spot.
        Assert.All(points, x => Assert.Single(points, y => math.distance(x, y) < 0.01f));
    }

    [Fact]
    public void AnOriginOnlyRegionKeepsDistanceZero()
    {
        using var manager = TestMaps.Manager(new MapGeneratorLayout());
        AddRegion(manager, 1, 4, 4);

        NormalizeAreaDistanceFromOrigin.Schedule(manager);

        // With only its origin, the largest distance in the region is 0. Dividing by it would give
        // NaN, since 0f / 0f is NaN, and the check against 0 would fail.
        Assert.Equal(0, manager.areas[manager.regions[0].origin].distanceFromRegionOrigin);
    }

    [Fact]
    public void SpawnPointsWithinThePlainGuardDistanceAreRemoved()
    {
        using var manager = TestMaps.Manager(new MapGeneratorLayout());
        // The guard keeps its default values, and the points at x 3 and x 4.5 are measured against
        // it.
        manager.guards.Add(new RegionGuard());
        manager.spawnPoints.Add(TestMaps.SpawnPoint(3, 1, 0));
        manager.spawnPoints.Add(TestMaps.SpawnPoint(4.5f, 1, 0));
        var settings = new MapGeneratorSettings { removeSpawnPointsToCloseToGuards = { minDistance = 4 } };

        RemoveSpawnPointsToCloseToGuardsJob.Schedule(manager, settings);

        // Plain distance is compared with plain minDistance: 3 < 4 goes and 4.5 stays. Squared
        // distance against 4 would keep both (9 and 20.25), and distance against 4 squared would
        // drop both.
        Assert.Equal(new[] { 4.5f }, manager.spawnPoints.Select(x => x.worldPosition.x));
    }

    [Fact]
    public void CrowdedSpawnPointsAreThinnedBySquaredDistanceAndNearPlayerCenters()
    {
        using var manager = TestMaps.Manager(new MapGeneratorLayout());
        manager.regions.Add(new Region { id = 1 });
        manager.regions.Add(new Region { id = 2, player = 1, isStartingRegion = true });
        foreach (var point in new[] { TestMaps.SpawnPoint(0, 1, 10), TestMaps.SpawnPoint(3, 1, 10), TestMaps.SpawnPoint(10, 1, 11), TestMaps.SpawnPoint(11.5f, 1, 11), TestMaps.SpawnPoint(20, 2, 12, 0.5f) })
        {
            manager.spawnPoints.Add(point);
        }
        var settings = new MapGeneratorSettings { removeCrowdedSpawnPoints = { minDistance = 4, playerRegionCenterMinDistance = 1 } };

        RemoveCrowdedSpawnPointsJob.Schedule(manager, settings);

        var kept = manager.spawnPoints.Select(x => x.worldPosition.x).ToArray();
        // Squared distance is compared with the unsquared minDistance of 4: points 3 apart give 9
        // and both stay, while points 1.5 apart give 2.25 and one goes. The point at x 20 goes
        // too, leaving three.
        Assert.Equal(3, kept.Length);
        Assert.Contains(0f, kept);
        Assert.Contains(3f, kept);
        Assert.DoesNotContain(20f, kept);
    }

    [Fact]
    public void PortalsTakeAnOpenSpotOrDropTheirWholeGroup()
    {
        var portals = new[] { TestMaps.Portal(1, 1, 2, 1), TestMaps.Portal(2, 2, 1, 1), TestMaps.Portal(3, 1, 4, 2) };
        using var manager = TestMaps.Manager(new MapGeneratorLayout { portals = portals });
        manager.regions.Add(new Region { id = 1 });
        manager.regions.Add(new Region { id = 2 });
        foreach (var point in new[] { TestMaps.SpawnPoint(0, 1, 10), TestMaps.SpawnPoint(5, 1, 10), TestMaps.SpawnPoint(9, 2, 20, 0.5f) })
        {
            var open = point;
            // Every spot is made OutInTheOpen with a difficulty modifier of 2, which the placed
            // portal takes over.
            open.regionLocation = RegionLocation.OutInTheOpen;
            open.difficultyModifier = 2;
            manager.spawnPoints.Add(open);
        }

        CreatePortalSpawnPointsJob.Schedule(manager);

        // Only portal 3 is placed; portals 1 and 2 are both left out.
        Assert.Equal(new[] { 3 }, manager.portalSpawnPoints.Select(x => x.id));
        Assert.Equal(2, manager.portalSpawnPoints[0].difficultyModifier);
    }

    [Fact]
    public void AChildIsBornBesideItsParentWithItsLayoutValues()
    {
        var parent = TestMaps.Node(1, 0.5f, 0.5f);
        // With spawnChance 1 the child is always born, and its clearRoads becomes the child
        // region's clearRoadsDistance.
        parent.children.AddLast(new MapGeneratorLayoutNodeChild
        {
            id = 2, fill = new float2(0.03f, 0.05f), road = (int)RoadType.Path, spawnChance = 1, clearRoads = 0.5f
        });
        using var manager = TestMaps.Manager(new MapGeneratorLayout { nodes = new[] { parent } });
        CreateRegionCentersJob.Schedule(manager);

        GrowRegionsJob.Schedule(manager, TestMaps.Settings);

        Assert.True(ConnectRegionsJob.TryGetRegion(manager.regions, 2, out var child, out _));
        Assert.True(child.isChild);
        Assert.Equal(0.5f, child.clearRoadsDistance);
        var origin = CoordinateUtils.IndexToPoint(child.origin, 10).ToInt2();
        // The child's origin must touch an area of its parent, region 1, on one of its six sides.
        var neighbors = Enumerable.Range(0, 6).Select(i => manager.translator.GetNeighbor(origin, i));
        Assert.Contains(neighbors, x => manager.areas[CoordinateUtils.PointToIndex(x.x, x.y, 10)].region == 1);
    }

    [Fact]
    public void AChildBornLateStillGrowsToItsSize()
    {
        var parent = TestMaps.Node(1, 0.5f, 0.5f);
        parent.fill = new float2(0.1f, 0.1f);
        // A parentGrowthBeforeBirth of (1, 1) holds the child back until the parent has grown. It
        // must still reach 20 areas, which matches a fill of 0.2 of the 100 areas.
        parent.children.AddLast(new MapGeneratorLayoutNodeChild
        {
            id = 2, fill = new float2(0.2f, 0.2f), spawnChance = 1, parentGrowthBeforeBirth = new float2(1, 1)
        });
        using var manager = TestMaps.Manager(new MapGeneratorLayout { nodes = new[] { parent } });
        CreateRegionCentersJob.Schedule(manager);

        GrowRegionsJob.Schedule(manager, TestMaps.Settings);

        Assert.True(ConnectRegionsJob.TryGetRegion(manager.regions, 2, out var child, out _));
        Assert.Equal(20, child.areas.count);
    }

    [Fact]
    public void OtherRegionsWaitUntilEveryPlayerRegionIsDone()
    {
        using var manager = TestMaps.Manager(new MapGeneratorLayout());
        for (int i = 0; i < 100; i++)
        {
            // A wall everywhere but a pocket of 24 areas and one area beside player 1.
            bool pocket = i % 10 is >= 2 and <= 7 && i / 10 is >= 3 and <= 6;
            // Wall areas go to region 99, so no test region can take them. AddRegion then claims
            // each origin over the wall.
            Own(manager, i % 10, i / 10, pocket || i == 13 ? 0 : 99);
        }
        AddRegion(manager, 1, 2, 1, 0, 1);
        // Player 2 and neutral region 3 both want 20 areas and both start inside the 24-area
        // pocket, which leaves 22 free areas.
        AddRegion(manager, 2, 2, 4, 20, 2);
        AddRegion(manager, 3, 7, 5, 20);
        var settings = new MapGeneratorSettings { growRegions = { waitForPlayerRegionsToGrowFirst = true } };

        GrowRegionsJob.Schedule(manager, settings);

        // Because neutral growth waits until every player region is done, player 2 gets its full
        // 20 before region 3 can take any.
        Assert.Equal(20, manager.regions[1].areas.count);
    }

    [Fact]
    public void RoadsFromMuddyUpClearNearARegionOrigin()
    {
        using var manager = TestMaps.Manager(new MapGeneratorLayout());
        manager.regions.Add(new Region { id = 1, clearRoadsDistance = 0.5f });
        void Area(int index, float distance, params RoadType[] roads)
        {
            var area = manager.areas[index];
            area.region = 1;
            area.distanceFromRegionOrigin = distance;
            for (int i = 0; i < roads.Length; i++)
            {
                var neighbor = area.neighbors[i];
                neighbor.RoadType = roads[i];
                area.neighbors[i] = neighbor;
            }
            manager.areas[index] = area;
        }
        Area(11, 0.3f, RoadType.Muddy, RoadType.Road);
        Area(12, 0.8f, RoadType.Muddy);

        ClearRoadsJob.Schedule(manager);

        // Area 11 lies within the 0.5 clear distance, so its Muddy side turns Clear while its Road
        // side stays. Area 12, at 0.8, is beyond that distance and keeps Muddy.
        Assert.Equal((RoadType.Clear, RoadType.Road), (manager.areas[11].neighbors[0].RoadType, manager.areas[11].neighbors[1].RoadType));
        Assert.Equal(RoadType.Muddy, manager.areas[12].neighbors[0].RoadType);
    }
}
