namespace Fennelia.MapGenerator;

/// <summary>
/// Backed by a byte, so each value must stay within 0 to 255 to fit the field.
/// </summary>
public enum AreaLocation : byte
{
    Edge,
    Corner
}

public enum Direction : byte
{
    Down,
    Up,
    Left,
    Right
}

public enum RegionLocation : byte
{
    OutInTheOpen,
    NearMapEdge,
    NearRegionEdge,
    NearAreaEdge,
    NearRoad
}

public enum RoadType : byte
{
    None,
    Path,
    Road
}
