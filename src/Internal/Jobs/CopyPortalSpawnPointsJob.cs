/*
 * Copies region portal spawn points to the output grid. Each world position becomes a result tile,
 * up-facing points move one row up, all other fields pass through unchanged, and the finished list
 * is sorted.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Fennelia.Collections;

namespace Fennelia.MapGenerator.Internal.Jobs {

    [BurstCompile]
    internal struct CopyPortalSpawnPointsJob : IJob {

        private CoordinateConverter coordinateConverter;

        private NativeArray<RegionPortalSpawnPoint> spawnPoints;
        private NativeList<PortalSpawnPoint> resultPortalSpawnPoints;

        public static string Schedule(RegionManager regionManager, MapGeneratorResult result) {

            CoordinateConverter converter = new CoordinateConverter(regionManager.translator, result.translator);

            CopyPortalSpawnPointsJob job = new CopyPortalSpawnPointsJob() {
                coordinateConverter = converter,
                spawnPoints = regionManager.portalSpawnPoints,
                resultPortalSpawnPoints = result.portalSpawnPoints,
            };
            // Completed before the sort is scheduled, since the sort reads the list the job fills.
            job.Schedule().Complete();

            result.portalSpawnPoints.SortJob().Schedule().Complete();
            return "Copy portal spawn points";
        }

        public void Execute() {
            for (ushort i = 0; i < spawnPoints.Length; i++) {
                CopySpawnPoint(i);
            }
        }

        private void CopySpawnPoint(ushort index) {
            RegionPortalSpawnPoint spawnPoint = spawnPoints[index];
            Unity.Mathematics.int2 point = coordinateConverter.Convert(spawnPoint.worldPosition);
            // Up-facing points sit one row higher in the output; for example, a converted tile (4,
            // 7) becomes (4, 8).
            if (spawnPoint.direction == Direction.Up) point.y += 1;

            // Appended in source order; the order changes only in the sort that Schedule runs
            // afterwards.
            resultPortalSpawnPoints.Add(new PortalSpawnPoint() {
                id = spawnPoint.id,
                point = point,
                regionLocation = spawnPoint.regionLocation,
                direction = spawnPoint.direction,
                areaLocation = spawnPoint.areaLocation,
                region = spawnPoint.region,
                seed = spawnPoint.seed,
                area = spawnPoint.area,
                difficultyModifier = spawnPoint.difficultyModifier,
                group = spawnPoint.group,
                difficulty = spawnPoint.difficulty,
                tier = spawnPoint.tier,
                to = spawnPoint.to,
            });
        }
    }
}
