/*
 * Converts each region's world origin to a tile on the output grid and appends one Origin per
 * region, in region order. Each carries the region id, player, group and difficulty modifier;
 * Schedule waits for the job before returning its step label.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal.Jobs {

    [BurstCompile]
    internal struct CopyOriginsJob : IJob {

        public CoordinateConverter coordinateConverter;

        public NativeArray<Region> regions;

        public NativeList<Origin> resultOrigins;

        public static string Schedule(RegionManager regionManager, MapGeneratorResult result) {

            CoordinateConverter converter = new CoordinateConverter(regionManager.translator, result.translator);

            CopyOriginsJob job = new CopyOriginsJob() {
                coordinateConverter = converter,
                regions = regionManager.regions,
                resultOrigins = result.origins,
            };
            JobHandle handle = job.Schedule();
            handle.Complete();
            return "Copy region origins";
        }

        public void Execute() {
            for (ushort i = 0; i < regions.Length; i++) {
                CopyRegionOrigin(i);
            }
        }

        private void CopyRegionOrigin(ushort index) {
            Region region = regions[index];
            // The origin is stored as a world position, so it goes through the world-to-output
            // conversion rather than a tile mapping.
            int2 point = coordinateConverter.Convert(region.worldOrigin);

            resultOrigins.Add(new Origin() {
                point = point,
                region = region.id,
                player = region.player,
                group = region.group,
                difficultyModifier = region.difficultyModifier,
            });
        }
    }
}
