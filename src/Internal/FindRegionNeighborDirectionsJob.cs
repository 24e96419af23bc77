/*
 * Records, for each owned area, which hex directions lead to another area of the same region. The
 * result is stored as boolean slots in regionHexDirectionNeighbors, which CreateRegionEdges checks
 * before it keeps a NearAreaEdge edge.
 */
using Fennelia.Collections;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace Fennelia.MapGenerator.Internal
{
    [BurstCompile]
    internal struct FindRegionNeighborDirectionsJob : IJob
    {
        // In:
        private NativeList<Region> regions;
        private NativeArray<RegionArea> areas;

        public static string Schedule(RegionManager regionManager)
        {
            FindRegionNeighborDirectionsJob job = new FindRegionNeighborDirectionsJob()
            {
                regions = regionManager.regions,
                areas = regionManager.areas
            };
            JobHandle handle = job.Schedule();
            
            handle.Complete();
            return "Find Region Neighbor Directions";
        }

        public void Execute()
        {
            for (ushort i = 0; i < areas.Length; i++)
            {
                FindRegionNeighborDirections(i);
            }
        }
        
        /// <summary>
        /// A direction is marked only when the neighbour has the same nonzero region id and the
        /// region's isChild flag matches.
        /// </summary>
        private void FindRegionNeighborDirections(ushort areaIndex)
        {
            RegionArea area = areas[areaIndex];
            if (area.region == 0) return;
            if (!ConnectRegionsJob.TryGetRegion(regions, area.region, out Region region, out int _)) return;
            NativeCollection8<bool> regionHexDirectionNeighbors = new NativeCollection8<bool>();
            for (int i = 0; i < HexUtils.HexDirectionLength; i++)
            {
                RegionAreaNeighbor areaNeighbor = area.neighbors[i];
                RegionArea neighborArea = areas[areaNeighbor.areaIndex];
                if (neighborArea.region != 0 &&
                    neighborArea.region == area.region &&
                    ConnectRegionsJob.TryGetRegion(regions, area.region, out Region neighborRegion, out int _) &&
                    neighborRegion.isChild == region.isChild)
                {
                    regionHexDirectionNeighbors[i] = true;
                }
            }

            // The area is rebuilt with an initializer, so only the listed fields carry over; a
            // field added to RegionArea must also be copied here, or it is reset to its default.
            areas[areaIndex] = new RegionArea()
            {
                region =  area.region,
                neighbors = area.neighbors,
                edgeCount = area.edgeCount,
                distanceFromRegionOrigin = area.distanceFromRegionOrigin,
                seed = area.seed,
                worldPosition = area.worldPosition,
                regionHexDirectionNeighbors = regionHexDirectionNeighbors
            };
        }
    }
}
