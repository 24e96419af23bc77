/*
 * Computes the straight-line world distance from an area to its region's origin.
 */
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal {
internal static class RegionJobUtils {
    public static float GetAreaDistanceFromRegion(RegionArea area, Region region) {
        return math.distance(area.worldPosition, region.worldOrigin);
    }
}
}
