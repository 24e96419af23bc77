/*
 * Public records for map data: Edge and Origin locate a point by int2 cell, Road holds an optional
 * road type, and MapGeneratorProgress pairs a message with a float progress value.
 */
using System.Runtime.CompilerServices;
using Unity.Mathematics;

namespace Fennelia.MapGenerator;

public struct Edge
{
    public RegionLocation type;
    public int2 point;
    public byte distanceFromRegionOrigin;
    public ushort seed;
}

public struct Origin
{
    public int2 point;
    public int region;
    public byte player;
    public int group;
    public float difficultyModifier;
}

public struct Road
{
    /// <summary>
    /// Nullable, so a Road whose type was never set can be told apart from one set to
    /// RoadType.None.
    /// </summary>
    public RoadType? type;
}

public struct MapGeneratorProgress
{
    public string message;
    public float progress;
}
