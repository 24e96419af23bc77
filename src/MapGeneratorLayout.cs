/*
 * Describes a map layout as data: nodes, connections that each name a source and a target node,
 * and portals from one node to a set of targets. Connections and portals also carry a group, a
 * difficulty pair, chances and a guard tier.
 */
using Fennelia.Collections;
using System;
using Unity.Mathematics;

namespace Fennelia.MapGenerator;

public enum GuardTier
{
    /// <summary>
    /// Random is the zero value, so a GuardTier left at its default is Random.
    /// </summary>
    Random,
    Low,
    Medium,
    High,
}

[Serializable]
public struct MapGeneratorLayout
{
    public bool randomizePlayerPositions;
    /// <summary>
    /// A byte, so the layout size ranges from 0 to 255.
    /// </summary>
    public byte size;
    public MapGeneratorLayoutNode[] nodes;
    public MapGeneratorLayoutConnection[] connections;
    public MapGeneratorLayoutPortal[] portals;
}

[Serializable]
public struct MapGeneratorLayoutConnection
{
    public int group;
    public int nodeFrom;
    public int nodeTo;
    public int2 difficulty;
    public float guardChance;
    public GuardTier guardTier;
    public int road;
    public float spawnChance;
    public bool wide;
}

[Serializable]
public struct MapGeneratorLayoutPortal
{
    public int id;
    public int nodeFrom;
    public NativeCollection8<int> portalTo;
    public float spawnChance;
    public int group;
    public float guardChance;
    public int2 difficulty;
    public GuardTier guardTier;
}
