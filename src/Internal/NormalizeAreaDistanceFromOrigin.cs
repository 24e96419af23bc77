/*
 * Rescales each area's stored distance from its region origin into the range 0 to 1, relative to
 * the farthest area listed for its region. Schedule allocates a temporary table with one entry per
 * region, runs the job to completion and then frees the table. Execute first fills that table with
 * the largest world-space origin-to-area distance for each region. It then divides every area's
 * stored distance by the maximum for that area's region, which it finds by region id.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal {
[BurstCompile]
internal struct NormalizeAreaDistanceFromOrigin : IJob {
    private NativeList<Region> regions;
    private NativeArray<RegionArea> areas;
    private NativeArray<RegionMaxDistance> regionMaxDistances;

    public static string Schedule(RegionManager regionManager) {
        // One entry per region, in the same order as regions.
        NativeArray<RegionMaxDistance> regionMaxDistances =
            new(regionManager.regions.Length, Allocator.Persistent);

        NormalizeAreaDistanceFromOrigin job = new() {
            regions = regionManager.regions,
            areas = regionManager.areas,
            regionMaxDistances = regionMaxDistances,
        };

        // Complete blocks until the job ends, so the table can be disposed at once and the areas
        // are already updated when Schedule returns.
        job.Schedule().Complete();
        regionMaxDistances.Dispose();

        return "Normalize area distance from origin";
    }

    public void Execute() {
        // The table must be filled before any lookup, or NormalizeArea would read unfilled
        // entries.
        CalculateMaxDistances();

        for(int i = 0; i < areas.Length; i++) {
            NormalizeArea(i);
        }
    }

    private void CalculateMaxDistances() {
        for(int r = 0; r < regions.Length; r++) {
            // A region with no listed areas keeps 0 here.
            float maxDistance = 0;
            Region region = regions[r];

            for(int i = 0; i < region.areas.count; i++) {
                // region.areas holds indices into the shared areas array.
                RegionArea area = areas[region.areas[i]];

                float distance =
                    math.distance(region.worldOrigin, area.worldPosition);

                if(distance > maxDistance) {
                    maxDistance = distance;
                }
            }

            // The region id is stored alongside the maximum because lookups match on the id, not
            // on the position in the table.
            regionMaxDistances[r] = new RegionMaxDistance {
                regionId = region.id,
                maxDistance = maxDistance
            };
        }
    }

    /// <summary>
    /// Cells of an unlisted region, such as unclaimed cells with region 0, divide by this tiny
    /// value, so any positive distance clamps to 1. A region with only its origin cell has a
    /// maximum of 0 and divides by the same tiny value.
    /// </summary>
    private float GetRegionMaxDistance(int regionId) {
        // This linear scan runs once per area, so the total cost grows with areas times regions.
        for(int i = 0; i < regionMaxDistances.Length; i++) {
            RegionMaxDistance data = regionMaxDistances[i];

            if(data.regionId == regionId) {
                return math.max(data.maxDistance, 0.0001f);
            }
        }

        // Attempting to avoid divisions by zero
        return 0.0001f;
    }

    private void NormalizeArea(int index) {
        RegionArea area = areas[index];

        float regionMaxDistance = GetRegionMaxDistance(area.region);
        float normalizedDistance =
            math.clamp(area.distanceFromRegionOrigin / regionMaxDistance, 0, 1);

        area.distanceFromRegionOrigin = normalizedDistance;

        areas[index] = area;
    }
}
}
