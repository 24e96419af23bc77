/*
 * Scatters spawn points along roads. For every area, each side that is not closed and carries a
 * road of at least Single type gets points on the straight line from this area's centre toward the
 * neighbour's centre. Each area fills only its own half of that line, and the neighbour fills the
 * other half when it is visited. The points are tagged NearRoad and belong to the starting area's
 * region.
 */
using Fennelia.Grid;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal
{
    internal struct CreateSpawnPointsOnRoadsJob : IJob
    {
        // In:
        private NativeList<Region> regions;
        private NativeArray<RegionArea> areas;
        
        private NativeList<RegionSpawnPoint> spawnPoints;

        // in
        private Translator translator;
        private CreateSpawnPointsOnRoadsSettings settings;
        
        /// <summary>
        /// The job completes before this returns; the point spacing comes from the resolution in
        /// the road spawn-point settings.
        /// </summary>
        public static string Schedule(RegionManager regionManager, MapGeneratorSettings settings)
        {
            CreateSpawnPointsOnRoadsJob job = new CreateSpawnPointsOnRoadsJob()
            {
                regions = regionManager.regions,
                areas = regionManager.areas,
                spawnPoints = regionManager.spawnPoints,
                translator = regionManager.translator,
                settings = settings.createSpawnPointsOnRoads
            };
            JobHandle handle = job.Schedule();
            
            handle.Complete();
            return "Create spawn points on roads";
        }

        public void Execute()
        {
            for (ushort i = 0; i < areas.Length; i++)
            {
                RegionArea area =  areas[i];
                HandleArea(area, i);
            }
        }

        /// <summary>
        /// Areas with no region are visited too; HandleRoad drops them when the region lookup
        /// fails.
        /// </summary>
        private void HandleArea(RegionArea fromArea, ushort fromAreaIndex)
        {
            for (int i = 0; i < fromArea.neighbors.count; i++)
            {
                RegionAreaNeighbor neighbor = fromArea.neighbors[i];
                if (neighbor.connection.IsClosed()) continue;
                RegionArea toArea =  areas[neighbor.areaIndex];
                
                HandleRoad(fromArea, toArea, neighbor.RoadType, fromAreaIndex);
            }
        }

        private void HandleRoad(RegionArea fromArea, RegionArea toArea, RoadType? roadType, ushort fromAreaIndex)
        {
            if (!roadType.HasValue || roadType < RoadType.Single) return;
            // With a distance of 10 and a resolution of 3, the span is 3. Points go at 0 and 1/3 of
            // the way, the half on this area's side. A span of 0 produces no points.
            int areaSpan = (int) math.round(math.distance(fromArea.worldPosition, toArea.worldPosition) / settings.resolution);
            if (!ConnectRegionsJob.TryGetRegion(regions, fromArea.region, out Region region, out int _)) return;
            // Each side of a road is visited from both of its areas, so each visit covers its own
            // half of the road.
            for (float f = 0; f < areaSpan / 2f; f++)
            {
                // With an even span the midpoint is left out: a span of 4 gives points at 0 and
                // 0.25 only, and a span of 1 gives a single point at this area's centre.
                float progress = f / areaSpan;
                float3 point = math.lerp(fromArea.worldPosition, toArea.worldPosition, progress);
                spawnPoints.Add(new RegionSpawnPoint()
                {
                    worldPosition = point,
                    regionLocation = RegionLocation.NearRoad,
                    direction = CreateSpawnPointsAtCornersJob.GetDirection(point, fromArea.worldPosition),
                    region = fromArea.region,
                    distanceFromRegionOrigin = math.distance(point, region.worldOrigin), 
                    seed = (ushort)translator.random.NextInt(0, ushort.MaxValue),
                    area = fromAreaIndex,
                    difficultyModifier = region.difficultyModifier
                });
            }
        }
    }
}
