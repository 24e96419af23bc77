/*
 * Adds one spawn point at the centre of the origin area of each region that belongs to a player or
 * has a large centre area. Areas are scanned in index order and each owned area's region is looked
 * up, so only an area whose index equals its region's origin yields a point. Each point is tagged
 * OutInTheOpen and Corner and carries the region's difficulty modifier.
 */
using Fennelia.Collections;
using Fennelia.Grid;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal
{
    internal struct CreateSpawnPointsAtCenterJob : IJob
    {
        // In:
        private NativeList<Region> regions;
        private NativeArray<RegionArea> areas;
        
        private NativeList<RegionSpawnPoint> spawnPoints;

        // in
        private Translator translator;
        
        /// <summary>
        /// The job completes before this returns and appends to RegionManager's spawnPoints list.
        /// </summary>
        public static string Schedule(RegionManager regionManager)
        {
            CreateSpawnPointsAtCenterJob job = new CreateSpawnPointsAtCenterJob()
            {
                regions = regionManager.regions,
                areas = regionManager.areas,
                spawnPoints = regionManager.spawnPoints,
                translator = regionManager.translator
            };
            JobHandle handle = job.Schedule();
            
            handle.Complete();
            return "Create spawn points at centers";
        }
        
        public void Execute()
        {
            for (ushort i = 0; i < areas.Length; i++)
            {
                RegionArea area =  areas[i];
                if (area.region == 0) continue;
                if (ConnectRegionsJob.TryGetRegion(regions, area.region, out Region region, out int _))
                {
                    if (i == region.origin && (region.belongsToPlayer || region.largeCenterArea))
                    {
                        int2 point = CoordinateUtils.IndexToPoint(i, translator.size.x).ToInt2();
                        float3 worldSpace = translator.PointToWorld(point);
                        // If worldSpace equals area.worldPosition, the offset is zero and
                        // GetDirection returns Right, because atan2(0, 0) is 0.
                        spawnPoints.Add(new RegionSpawnPoint
                        {
                            worldPosition = worldSpace,
                            regionLocation = RegionLocation.OutInTheOpen,
                            direction = CreateSpawnPointsAtCornersJob.GetDirection(worldSpace, area.worldPosition),
                            areaLocation = AreaLocation.Corner,
                            region = area.region,
                            distanceFromRegionOrigin = math.distance(worldSpace, region.worldOrigin),
                            seed = (ushort)translator.random.NextInt(0, ushort.MaxValue),
                            area = i,
                            difficultyModifier = region.difficultyModifier
                        });
                    }
                }
            }
        }
    }
}
