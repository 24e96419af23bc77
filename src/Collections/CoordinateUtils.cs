using Unity.Mathematics;

namespace Fennelia.Collections;

/// <summary>
/// A grid point of a map at most 256 wide.
/// </summary>
public struct byte2
{
    public byte x;
    public byte y;

    public byte2(byte x, byte y)
    {
        this.x = x;
        this.y = y;
    }

    public int2 ToInt2() => new int2(x, y);

    public float2 ToFloat2() => new float2(x, y);
}

/// <summary>
/// Row-major indices of square grids: index = y * width + x.
/// </summary>
public static class CoordinateUtils
{
    public static byte2 IndexToPoint(int index, int width)
    {
        return new byte2((byte)(index % width), (byte)(index / width));
    }

    /// <summary>
    /// Clamps x and y into 0..width-1, so a point one step off the map reads the nearest border
    /// cell instead of running past the grid.
    /// </summary>
    public static ushort PointToIndex(int x, int y, int width)
    {
        return (ushort)(math.clamp(y, 0, width - 1) * width + math.clamp(x, 0, width - 1));
    }
}
