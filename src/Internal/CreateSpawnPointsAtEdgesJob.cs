/*
 * Adds one spawn point along each side of an owned area whose connection is not open, skipping the
 * origin area of a Single-type region. The point lies at a random 33–66% along the side and is
 * then pulled toward the area centre. GetPullBack and GetTypeOfNeighbor are also called by the
 * corner job, so both jobs weight and type their points the same way.
 */
using Fennelia.Collections;
using Fennelia.Grid;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal
{
    [BurstCompile]
    internal struct CreateSpawnPointsAtEdgesJob : IJob
    {
        // In:
        private NativeList<Region> regions;
        private NativeArray<RegionArea> areas;
        
        private NativeList<RegionSpawnPoint> spawnPoints;

        // in
        private Translator translator;
        private CreateSpawnPointsSettings settings;
        
        public static string Schedule(RegionManager regionManager, MapGeneratorSettings settings)
        {
            CreateSpawnPointsAtEdgesJob job = new CreateSpawnPointsAtEdgesJob()
            {
                regions = regionManager.regions,
                areas = regionManager.areas,
                spawnPoints = regionManager.spawnPoints,
                translator = regionManager.translator,
                settings =  settings.createSpawnPoints
            };
            JobHandle handle = job.Schedule();
            
            handle.Complete();
            return "Create spawn points at edges";
        }
        
        public void Execute()
        {
            for (ushort i = 0; i < areas.Length; i++)
            {
                RegionArea area =  areas[i];
                if (area.region != 0)
                {
                    int2 point = CoordinateUtils.IndexToPoint(i, translator.size.x).ToInt2();
                    float3 worldSpace = translator.PointToWorld(point);
                    
                    CreateSpawnPoints(area, point, worldSpace, i);
                }
            }
        }

        /// <summary>
        /// Only sides that are not open get a point, so an area that is open on every side adds
        /// none.
        /// </summary>
        private void CreateSpawnPoints(RegionArea area, int2 point, float3 worldSpace, ushort areaIndex)
        {
            if (!ConnectRegionsJob.TryGetRegion(regions, area.region, out Region region, out int _)) return;
            if (region.type == RegionType.Single && areaIndex == region.origin) return;

            for (int ii = 0; ii < area.neighbors.count; ii++)
            {
                if (area.neighbors[ii].connection.IsOpen()) continue;
                
                RegionLocation spawnPointType = GetTypeOfNeighbor(translator, areas, area, point, ii);
                int n = (ii + 1) % translator.neighborCount;

                float3 cornerA = worldSpace + translator.GetWorldSpaceCorner(ii);
                float3 cornerB = worldSpace + translator.GetWorldSpaceCorner(n);
                // Keeping the fraction between 0.33 and 0.66 holds the point in the middle third
                // of the side, away from both corners.
                float3 spawnPoint = math.lerp(cornerA, cornerB, translator.random.NextFloat(0.33f, 0.66f));
                spawnPoint = math.lerp(spawnPoint, worldSpace, GetPullBack(translator, spawnPointType, settings.spawnPointPullBack));
                spawnPoints.Add(new RegionSpawnPoint()
                {
                    worldPosition = spawnPoint,
                    regionLocation = spawnPointType,
                    direction = CreateSpawnPointsAtCornersJob.GetDirection(spawnPoint, area.worldPosition),
                    areaLocation = AreaLocation.Edge,
                    region = area.region,
                    distanceFromRegionOrigin = math.distance(spawnPoint, region.worldOrigin),
                    seed = (ushort)translator.random.NextInt(0, ushort.MaxValue),
                    area = areaIndex,
                    difficultyModifier = region.difficultyModifier
                });
            }
        }

        /// <summary>
        /// Returns the lerp weight toward the area centre. OutInTheOpen points draw from [0, 1.5)
        /// times the setting and all others from [1, 1.5) times it. With a setting of 0.2, open
        /// points move 0–30% of the way in and others 20–30%. A weight above 1 places the point
        /// past the centre.
        /// </summary>
        public static float GetPullBack(Translator translator, RegionLocation spawnPointType, float spawnPointPullBack)
        {
            if (spawnPointType == RegionLocation.OutInTheOpen) return translator.random.NextFloat(0, 1.5f) * spawnPointPullBack;
            return translator.random.NextFloat(1f, 1.5f) * spawnPointPullBack;
        }

        /// <summary>
        /// Returns the connection stored for side n of the area.
        /// </summary>
        public static RegionLocation GetTypeOfNeighbor(Translator translator, NativeArray<RegionArea> areas, RegionArea area, int2 areaPoint, int n)
        {
            return area.neighbors[n].connection;
        }
    }
}
