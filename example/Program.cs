// Runs the map generator the way a game does: builds a layout, generates a map step by step,
// prints the result and draws the layout minimap.
// Usage: dotnet run --project example -- [seed] [size]
using System;
using System.Linq;
using Fennelia.Collections;
using Fennelia.MapGenerator;
using Fennelia.MapGenerator.Internal;
using Fennelia.MapGenerator.Internal.Jobs;
using Unity.Mathematics;
using UnityEngine;

// Seed defaults to 1 and size to 70. Size is parsed as a byte, so a value above 255 throws.
uint seed = args.Length > 0 ? uint.Parse(args[0]) : 1;
byte size = args.Length > 1 ? byte.Parse(args[1]) : (byte)70;

// Each node gets a box 0.2 wide centred on (x, y), so x = 0.2 spans 0.1 to 0.3. Only large centre
// areas get clearRoads 0.5; the others get 0.
MapGeneratorLayoutNode Node(int id, float x, float y, float2 fill, byte player = 0, bool largeCenterArea = false)
{
    return new MapGeneratorLayoutNode
    {
        id = id,
        minPoint = new float2(x - 0.1f, y - 0.1f),
        maxPoint = new float2(x + 0.1f, y + 0.1f),
        fill = fill,
        player = player,
        spawnChance = 1,
        largeCenterArea = largeCenterArea,
        clearRoads = largeCenterArea ? 0.5f : 0,
        difficultyModifier = 1
    };
}

// Every connection shares difficulty 10 to 20 and a medium guard tier. Only the road, the guard
// chance and the width vary.
MapGeneratorLayoutConnection Connection(int group, int from, int to, int road, float guardChance, bool wide = false)
{
    return new MapGeneratorLayoutConnection
    {
        group = group,
        nodeFrom = from,
        nodeTo = to,
        difficulty = new int2(10, 20),
        guardChance = guardChance,
        guardTier = GuardTier.Medium,
        road = road,
        spawnChance = 1,
        wide = wide
    };
}

// Each portal leads to a single other portal id. All portals are in group 1 with low-tier guards.
MapGeneratorLayoutPortal Portal(int id, int from, int to)
{
    return new MapGeneratorLayoutPortal
    {
        id = id,
        nodeFrom = from,
        portalTo = new NativeCollection8<int>(new[] { to }),
        spawnChance = 1,
        group = 1,
        guardChance = 0.5f,
        difficulty = new int2(5, 10),
        guardTier = GuardTier.Low
    };
}

var neutralFill = new float2(0.05f, 0.07f);
var largeFill = new float2(0.08f, 0.1f);
var children = new NativeCollection8<MapGeneratorLayoutNodeChild>();
children.AddLast(new MapGeneratorLayoutNodeChild
{
    id = 6,
    fill = new float2(0.03f, 0.05f),
    road = (int)RoadType.Path,
    difficulty = new int2(5, 10),
    guardChance = 1,
    guardTier = GuardTier.Low,
    parentGrowthBeforeBirth = new float2(0.3f, 0.6f),
    spawnChance = 1,
    difficultyModifier = 1
});
// This node is built before the array so its children can be set on it.
var withChild = Node(4, 0.2f, 0.8f, neutralFill);
withChild.children = children;

// Connections and portals name nodes by the ids given to Node, not by their position in the array.
var layout = new MapGeneratorLayout
{
    randomizePlayerPositions = true,
    nodes = new[]
    {
        Node(1, 0.2f, 0.2f, largeFill, player: 1, largeCenterArea: true),
        Node(2, 0.8f, 0.8f, largeFill, player: 2, largeCenterArea: true),
        Node(3, 0.8f, 0.2f, neutralFill),
        withChild,
        Node(5, 0.5f, 0.5f, largeFill, largeCenterArea: true)
    },
    connections = new[]
    {
        Connection(1, 1, 5, (int)RoadType.Road, 1),
        Connection(2, 2, 5, (int)RoadType.Road, 1),
        Connection(3, 1, 3, (int)RoadType.Path, 0.5f),
        Connection(4, 3, 2, (int)RoadType.Muddy, 1, wide: true),
        Connection(5, 1, 4, (int)RoadType.Single, 0.5f),
        Connection(6, 4, 2, (int)RoadType.Path, 1)
    },
    portals = new[] { Portal(1, 3, 2), Portal(2, 4, 1) }
};

var settings = new MapGeneratorSettings
{
    createAreaRandomInnerConnections = new CreateAreaRandomInnerConnectionsSettings { minDistanceFromPlayerRegionOrigin = 1.5f },
    createSpawnPoints = new CreateSpawnPointsSettings { spawnPointPullBack = 0.3f },
    createSpawnPointsOnRoads = new CreateSpawnPointsOnRoadsSettings { resolution = 0.35f },
    growRegions = new GrowRegionsSettings { waitForPlayerRegionsToGrowFirst = false },
    removeCrowdedSpawnPoints = new RemoveCrowdedSpawnPointsSettings { minDistance = 0.09f, playerRegionCenterMinDistance = 1, largeAreaRegionCenterMinDistance = 0.8f },
    removeSpawnPointsToCloseToGuards = new RemoveSpawnPointsToCloseToGuardsSettings { minDistance = 0.4f },
    copyEdges = new CopyEdgesSettings { nearMapEdgePadding = 0.1f }
};

var colors = new RegionRendererColors
{
    player1 = Color.blue,
    player2 = Color.yellow,
    background = Color.black,
    neutralStart = Color.gray,
    neutralEnd = Color.white,
    regionCenter = Color.white,
    roads = Color.gray,
    guards = Color.magenta,
    mapEdge = Color.black,
    regionEdge = Color.cyan
};

var generator = new RandomMapGenerator(seed, size, 7, layout, colors, settings, new[] { 0 });
// This runs after each step, so it reports the meshes as they stand mid-generation.
generator.OnProgress = progress =>
{
    var meshes = generator.GetCurrentMeshes().ToArray();
    Console.WriteLine($"{progress.progress,4:P0} {progress.message}: {meshes.Length} meshes, {meshes.Sum(x => x.vertexCount)} vertices");
};

// Each MoveNext runs one step. The empty loop only drains the steps, and Result is read after the
// last one.
var steps = generator.Generate();
while (steps.MoveNext())
{
}

var result = generator.Result;
Console.WriteLine($"Tiles ({result.size.x} by {result.size.y}; region id, # for a road):");
// Rows run from the top y down, so the highest row is printed first.
for (int y = result.size.y - 1; y >= 0; y--)
{
    var row = new char[result.size.x];
    for (int x = 0; x < result.size.x; x++)
    {
        int index = CoordinateUtils.PointToIndex(x, y, result.size.x);
        var road = result.roads[index].type;
        // Roads take precedence over regions. A null road type compares false and shows the region
        // instead. Region 0 shows '.', and ids over 9 become the characters after '9' (10 gives
        // ':').
        row[x] = road > RoadType.None ? '#' : result.tileRegions[index] == 0 ? '.' : (char)('0' + result.tileRegions[index]);
    }
    Console.WriteLine(new string(row));
}

// Prints the count, then at most the first five items.
void List<T>(string title, Unity.Collections.NativeList<T> items, Func<T, string> line) where T : struct
{
    Console.WriteLine($"{title}: {items.Length}");
    foreach (var item in items.Take(5))
    {
        Console.WriteLine($"  {line(item)}");
    }
}

List("Origins", result.origins, x => $"region {x.region} at {x.point}, player {x.player}, GetPlayerAt {result.GetPlayerAt(x.point)}");
List("Guards", result.guards, x => $"{x.point} between regions {x.regionA} and {x.regionB}, difficulty {x.difficulty}, {x.guardTier}");
List("Item spawn points", result.itemSpawnPoints, x => $"{x.point} region {x.region}, {x.regionLocation}, distance {x.distanceFromRegionOrigin:F2}");
List("Edges", result.edges, x => $"{x.point} {x.type}");
List("Portal spawn points", result.portalSpawnPoints, x => $"portal {x.id} at {x.point} in region {x.region}, to {x.to[0]}");

var rendered = result.Render();
Console.WriteLine($"Render: {rendered.Length} meshes, {rendered.Sum(x => x.vertexCount)} vertices");

// Makes a blank 32 by 32 sprite pivoted at its centre and named so it can be told apart.
Sprite Placeholder(string name)
{
    var sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
    sprite.name = name;
    return sprite;
}

var minimapSettings = ScriptableObject.CreateInstance<LayoutMinimapGeneratorSettings>();
minimapSettings.connectionScale = 0.2f;
minimapSettings.connectionColor = Color.white;
minimapSettings.connectionSprite = Placeholder("connection");
minimapSettings.neutralScale = 0.6f;
minimapSettings.neutralColor = Color.gray;
minimapSettings.neutralNodeSprite = Placeholder("neutral");
minimapSettings.neutralNodeBorderSprite = Placeholder("neutral border");
minimapSettings.playerScale = 1;
minimapSettings.playerColors = new[] { Color.blue, Color.yellow };
minimapSettings.playerNodeSprite = Placeholder("player");
minimapSettings.playerNodeBorderSprite = Placeholder("player border");
minimapSettings.settlementScale = 0.8f;
minimapSettings.settlementColor = Color.cyan;
minimapSettings.settlementNodeSprite = Placeholder("settlement");
minimapSettings.settlementNodeBorderSprite = Placeholder("settlement border");
minimapSettings.backgroundColor = Color.black;
minimapSettings.drawArea = 0.8f;
// The minimap is drawn from the layout alone, not from the generated map.
var texture = new LayoutMinimapGenerator(minimapSettings).Generate(layout);
Console.WriteLine($"Minimap: {texture.width} by {texture.height}");

// This comes after the last use of result, which was taken from this generator.
generator.Dispose();
