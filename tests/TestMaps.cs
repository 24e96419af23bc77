/*
 * Builds fixture data for the map generator tests: a fixed settings object, helpers for layout
 * nodes, connections, portals and spawn points, and a six-node layout wired from them. Create
 * pairs that layout and the settings with a seed. Generate then runs every step of the generator,
 * so tests get a finished map. Manager fills any null layout arrays and runs only the area setup
 * job, which gives a region manager without full generation.
 */
using Fennelia.Collections;
using Fennelia.MapGenerator;
using Fennelia.MapGenerator.Internal;
using Fennelia.MapGenerator.Internal.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.MapGenerator.Tests;

/// <summary>
/// A small layout as a game builds one: two players, a neutral node, a settlement, a node with a
/// child, a node of a game mode the map doesn't play (7), and a portal pair.
/// </summary>
internal static class TestMaps
{
    /// <summary>
    /// Layout gives this node game mode 3, while Create and Manager pass only mode 0. Tests can use
    /// it to check how a node outside the played modes, and its connection 7, are handled.
    /// </summary>
    public const int ExcludedNode = 7;

    public static readonly MapGeneratorSettings Settings = new()
    {
        createAreaRandomInnerConnections = new CreateAreaRandomInnerConnectionsSettings { minDistanceFromPlayerRegionOrigin = 1.5f },
        createSpawnPoints = new CreateSpawnPointsSettings { spawnPointPullBack = 0.3f },
        createSpawnPointsOnRoads = new CreateSpawnPointsOnRoadsSettings { resolution = 0.35f },
        removeCrowdedSpawnPoints = new RemoveCrowdedSpawnPointsSettings { minDistance = 0.09f, playerRegionCenterMinDistance = 1 },
        removeSpawnPointsToCloseToGuards = new RemoveSpawnPointsToCloseToGuardsSettings { minDistance = 0.4f },
        copyEdges = new CopyEdgesSettings { nearMapEdgePadding = 0.1f }
    };

    /// <summary>
    /// Each node is a 0.2 by 0.2 box centered on (x, y). For example, Node(1, 0.2, 0.2) spans (0.1,
    /// 0.1) to (0.3, 0.3). Large nodes get a wider fill range and set largeCenterArea.
    /// </summary>
    public static MapGeneratorLayoutNode Node(int id, float x, float y, byte player = 0, bool large = false)
    {
        return new MapGeneratorLayoutNode
        {
            id = id,
            minPoint = new float2(x - 0.1f, y - 0.1f),
            maxPoint = new float2(x + 0.1f, y + 0.1f),
            fill = large ? new float2(0.08f, 0.1f) : new float2(0.05f, 0.07f),
            player = player,
            spawnChance = 1,
            largeCenterArea = large
        };
    }

    /// <summary>
    /// Every connection gets difficulty 10 to 20 and a chance of 1 for guards and spawning. The
    /// road type is stored as its int value.
    /// </summary>
    public static MapGeneratorLayoutConnection Connection(int group, int from, int to, RoadType road)
    {
        return new MapGeneratorLayoutConnection
        {
            group = group, nodeFrom = from, nodeTo = to, difficulty = new int2(10, 20),
            guardChance = 1, road = (int)road, spawnChance = 1
        };
    }

    /// <summary>
    /// Each portal built here leads to exactly one target node.
    /// </summary>
    public static MapGeneratorLayoutPortal Portal(int id, int from, int to, int group)
    {
        return new MapGeneratorLayoutPortal
        {
            id = id, nodeFrom = from, portalTo = new NativeCollection8<int>(new[] { to }), spawnChance = 1, group = group
        };
    }

    public static MapGeneratorLayout Layout()
    {
        var parent = Node(4, 0.2f, 0.8f);
        // Node 6 hangs off node 4 as a child joined by a path.
        parent.children.AddLast(new MapGeneratorLayoutNodeChild
        {
            id = 6, fill = new float2(0.03f, 0.05f), road = (int)RoadType.Path, spawnChance = 1,
            parentGrowthBeforeBirth = new float2(0.3f, 0.6f)
        });
        var excluded = Node(ExcludedNode, 0.5f, 0.85f);
        excluded.gameMode = new NativeCollection8<int>(new[] { 3 });
        // Player nodes 1 and 2 sit at opposite corners and reach center node 5 by roads. Nodes 3
        // and 4 form side routes. Portals link 3 to 2 and 4 to 1.
        return new MapGeneratorLayout
        {
            randomizePlayerPositions = true,
            nodes = new[] { Node(1, 0.2f, 0.2f, 1, true), Node(2, 0.8f, 0.8f, 2, true), Node(3, 0.8f, 0.2f), parent, Node(5, 0.5f, 0.5f, large: true), excluded },
            connections = new[]
            {
                Connection(1, 1, 5, RoadType.Road), Connection(2, 2, 5, RoadType.Road), Connection(3, 1, 3, RoadType.Path),
                Connection(4, 3, 2, RoadType.Muddy), Connection(5, 1, 4, RoadType.Path), Connection(6, 4, 2, RoadType.Path),
                Connection(7, 4, ExcludedNode, RoadType.Road)
            },
            portals = new[] { Portal(1, 3, 2, 1), Portal(2, 4, 1, 1) }
        };
    }

    public static RandomMapGenerator Create(uint seed)
    {
        // The game-mode array holds only 0, so node 7's mode 3 is not among the played modes.
        return new RandomMapGenerator(seed, 70, 7, Layout(), new RegionRendererColors(), Settings, new[] { 0 });
    }

    public static RandomMapGenerator Generate(uint seed)
    {
        var generator = Create(seed);
        var steps = generator.Generate();
        // The loop body is empty because each MoveNext advances generation by one step. The
        // generator is returned only once the enumerator reports no more steps.
        while (steps.MoveNext())
        {
        }
        return generator;
    }

    /// <summary>
    /// A 10 by 10 region manager with its areas set up, as RandomMapGenerator makes it.
    /// </summary>
    public static RegionManager Manager(MapGeneratorLayout layout)
    {
        // RegionManager receives the layout after this, so the three arrays are swapped for empty
        // ones when null.
        layout.nodes ??= new MapGeneratorLayoutNode[0];
        layout.connections ??= new MapGeneratorLayoutConnection[0];
        layout.portals ??= new MapGeneratorLayoutPortal[0];
        var manager = new RegionManager(10, 1, 7, layout, new RegionRendererColors(), new NativeCollection8<int>(new[] { 0 }));
        SetupRegionAreasJob.Schedule(manager);
        return manager;
    }

    public static RegionSpawnPoint SpawnPoint(float x, int region, ushort area, float distanceFromOrigin = 2)
    {
        // Points lie on the x axis, so tests can set spacing with x alone. Every point is marked
        // NearMapEdge.
        return new RegionSpawnPoint
        {
            worldPosition = new float3(x, 0, 0), region = region, area = area, distanceFromRegionOrigin = distanceFromOrigin,
            regionLocation = RegionLocation.NearMapEdge
        };
    }
}
