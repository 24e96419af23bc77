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
    /// <summary>
    /// A side not labelled yet: the same value as OutInTheOpen, which SetupRegionAreasJob gives
    /// every side.
    /// </summary>
    Undefined = OutInTheOpen,
    NearMapEdge,
    NearRegionEdge,
    NearAreaEdge,
    NearRoad
}

public enum RoadType : byte
{
    None,
    Single,
    Path,
    Road,
    Muddy,
    Clear
}
