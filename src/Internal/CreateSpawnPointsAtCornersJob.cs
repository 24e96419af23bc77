/*
 * Adds spawn points near the corners of every owned area, one per neighbour slot, except at the
 * origin of a Single-type region. Each point starts at the corner that ends its side and is pulled
 * toward the area centre by a random weight from GetPullBack. It takes its location type from that
 * side, or from the next side when the first is NearAreaEdge. GetDirection is shared with the
 * other spawn-point jobs and turns a from–to offset into one of four directions.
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
    internal struct CreateSpawnPointsAtCornersJob : IJob
    {
        // In:
        private NativeList<Region> regions;
        private NativeArray<RegionArea> areas;
        
        private NativeList<RegionSpawnPoint> spawnPoints;

        // in
        private Translator translator;
        private CreateSpawnPointsSettings settings;
        
        /// <summary>
        /// The job completes before this returns; the pull-back setting comes from
        /// settings.createSpawnPoints.
        /// </summary>
        public static string Schedule(RegionManager regionManager, MapGeneratorSettings settings)
        {
            CreateSpawnPointsAtCornersJob job = new CreateSpawnPointsAtCornersJob()
            {
                regions = regionManager.regions,
                areas = regionManager.areas,
                spawnPoints = regionManager.spawnPoints,
                translator = regionManager.translator,
                settings = settings.createSpawnPoints
            };
            JobHandle handle = job.Schedule();
            
            handle.Complete();
            return "Create spawn points at corners";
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

        private void CreateSpawnPoints(RegionArea area, int2 point, float3 worldSpace, ushort areaIndex)
        {
            if (!ConnectRegionsJob.TryGetRegion(regions, area.region, out Region region, out int _)) return;
            if (region.type == RegionType.Single && areaIndex == region.origin) return;

            for (int ii = 0; ii < area.neighbors.count; ii++)
            {
                // Side ii and side n meet at corner n, so that corner is used; with six
                // neighbours, side 5 pairs with side 0.
                int n = (ii + 1) % translator.neighborCount;
                RegionLocation a = CreateSpawnPointsAtEdgesJob.GetTypeOfNeighbor(translator, areas, area, point, ii);
                RegionLocation b = CreateSpawnPointsAtEdgesJob.GetTypeOfNeighbor(translator, areas, area, point, n);
                RegionLocation spawnPointType = a != RegionLocation.NearAreaEdge ? a : b;
                float3 spawnPoint = worldSpace + translator.GetWorldSpaceCorner(n);
                // The pull-back weight moves the corner point toward the area centre; a weight of
                // 0.25 puts it a quarter of the way in.
                spawnPoint = math.lerp(spawnPoint, worldSpace, CreateSpawnPointsAtEdgesJob.GetPullBack(translator, spawnPointType, settings.spawnPointPullBack));
                spawnPoints.Add(new RegionSpawnPoint()
                {
                    worldPosition = spawnPoint,
                    regionLocation = spawnPointType,
                    direction = GetDirection(spawnPoint, area.worldPosition),
                    areaLocation = AreaLocation.Corner,
                    region = area.region,
                    distanceFromRegionOrigin = math.distance(spawnPoint, region.worldOrigin),
                    seed = (ushort)translator.random.NextInt(0, ushort.MaxValue),
                    area = areaIndex,
                    difficultyModifier = region.difficultyModifier
                });
            }
        }

        /// <summary>
        /// Works from the angle of the offset in the x–z plane, in degrees. Right covers -45 to 45
        /// inclusive, Left covers 135 and beyond in either direction, and the rest splits into Up
        /// for positive angles and Down for negative ones. An offset of (0, 0, 1) gives 90, which
        /// is Up; (1, 0, -1) gives -45, which is Right; a zero offset gives 0, which is Right.
        /// </summary>
        public static Direction GetDirection(float3 from, float3 to)
        {
            float3 delta = to - from;
            float angle = math.atan2(delta.z, delta.x) * 180.0f / math.PI;
            if (angle is <= 45 and >= -45) return Direction.Right;
            if (angle is >= 135 or <= -135) return Direction.Left;
            if (angle >= 0) return Direction.Up;
            return Direction.Down;
        }

    }
}
