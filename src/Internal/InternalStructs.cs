/*
 * Plain data records that the generator passes between its steps. They cover per-node,
 * per-connection and per-portal choices, region areas and the edges between them, guards, spawn
 * points and per-region maximum distances. None of them has methods or constructors, so every
 * field starts at its default value and whoever fills a record sets each field. Only
 * RegionRendererColors is public and serializable; the others have no access modifier and so stay
 * internal to the assembly.
 */
using System.Runtime.CompilerServices;
using Fennelia.Collections;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal;

struct ChildNodeInfo
{
    public int id;
    public int group;
    public float parentGrowthBeforeBirth;
    public int difficulty;
    public GuardTier guardTier;
    public bool shouldSpawnGuard;
    public bool shouldSpawn;
    public float fill;
    public NativeCollection8<int> gameMode;
}

struct ConnectionInfo
{
    public int group;
    public int difficulty;
    public GuardTier tier;
    public bool shouldSpawnGuard;
    public bool shouldSpawn;
}

struct GroupGrowthInfo
{
    public int group;
    public bool canGrowMore;
}

struct PortalInfo
{
    public bool shouldSpawn;
    public int group;
    public int difficulty;
    public GuardTier tier;
    public bool shouldSpawnGuard;
}

struct RegionArea
{
    public int region;
    public NativeCollection8<RegionAreaNeighbor> neighbors;
    public byte edgeCount;
    public float distanceFromRegionOrigin;
    public ushort seed;
    public float3 worldPosition;
    public NativeCollection8<bool> regionHexDirectionNeighbors;
}

struct RegionEdge
{
    /// <summary>
    /// Area indexes are ushort, so an edge can only refer to areas numbered 0 to 65535.
    /// </summary>
    public ushort fromAreaIndex;
    public ushort toAreaIndex;
    public float3 worldPositionFrom;
    public float3 worldPositionTo;
    public RegionLocation type;
    /// <summary>
    /// Stored as a byte (0 to 255), unlike the float distance kept on RegionArea and
    /// RegionSpawnPoint; the public Edge uses the same byte form.
    /// </summary>
    public byte distanceFromRegionOrigin;
    public ushort seed;
}

struct RegionGuard
{
    /// <summary>
    /// An int2 pair, the same shape as the layout's connection and portal difficulty, whereas
    /// ChildNodeInfo, ConnectionInfo and PortalInfo each carry a single int.
    /// </summary>
    public int2 difficulty;
    public GuardTier guardTier;
    public float3 worldPosition;
    public ushort areaA;
    public ushort areaB;
    public ushort seed;
}

struct RegionMaxDistance
{
    public int regionId;
    public float maxDistance;
}

struct RegionPortalSpawnPoint
{
    public int id;
    public float3 worldPosition;
    public RegionLocation regionLocation;
    public Direction direction;
    public AreaLocation areaLocation;
    public int region;
    public ushort seed;
    public ushort area;
    public float difficultyModifier;
    public int group;
    public int difficulty;
    public GuardTier tier;
    public NativeCollection8<int> to;
}

/// <summary>
/// Serializable with public fields so Unity can store and edit the palette when it is a serialized
/// field; it holds one color per player slot, eight in all.
/// </summary>
[System.Serializable]
public struct RegionRendererColors
{
    public UnityEngine.Color noRegion;
    public UnityEngine.Color player1;
    public UnityEngine.Color player2;
    public UnityEngine.Color player3;
    public UnityEngine.Color player4;
    public UnityEngine.Color player5;
    public UnityEngine.Color player6;
    public UnityEngine.Color player7;
    public UnityEngine.Color player8;
    public UnityEngine.Color background;
    public UnityEngine.Color neutralStart;
    public UnityEngine.Color neutralEnd;
    public UnityEngine.Color regionCenter;
    public UnityEngine.Color roads;
    public UnityEngine.Color softConnections;
    public UnityEngine.Color guards;
    public UnityEngine.Color spawnPointInner;
    public UnityEngine.Color spawnPointOuter;
    public UnityEngine.Color spawnPointRoad;
    public UnityEngine.Color mapEdge;
    public UnityEngine.Color regionEdge;
    public UnityEngine.Color areaEdge;
    public UnityEngine.Color road;
    public UnityEngine.Color crowdedSpawnPoints;
    public UnityEngine.Color portalSpawnPoints;
}

struct RegionSpawnPoint
{
    public float3 worldPosition;
    public RegionLocation regionLocation;
    public Direction direction;
    public AreaLocation areaLocation;
    public int region;
    public float distanceFromRegionOrigin;
    public ushort seed;
    public ushort area;
    public bool isSoftBlocked;
    public float difficultyModifier;
}
