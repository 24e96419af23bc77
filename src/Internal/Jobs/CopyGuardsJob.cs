/*
 * Copies each region guard to the output grid. Its world position is converted to a result tile,
 * its difficulty is drawn at random from its stored x..y range, and the regions on both sides are
 * read from the two areas it links.
 */
using Unity.Burst;
using Unity.Jobs;
using Unity.Collections;

namespace Fennelia.MapGenerator.Internal.Jobs {

    [BurstCompile]
    internal struct CopyGuardsJob : IJob {

        public Fennelia.Grid.Translator translator;
        public CoordinateConverter coordinateConverter;

        public NativeArray<RegionArea> regionAreas;

        public NativeArray<RegionGuard> regionGuards;

        public NativeList<Guard> resultGuards;

        /// <summary>
        /// Runs to completion before returning the step label, so result.guards is filled when this
        /// returns.
        /// </summary>
        public static string Schedule(RegionManager regionManager, MapGeneratorResult result) {

            CoordinateConverter converter = new CoordinateConverter(regionManager.translator, result.translator);

            CopyGuardsJob job = new CopyGuardsJob() {
                translator = regionManager.translator,
                coordinateConverter = converter,
                regionAreas = regionManager.areas,
                regionGuards = regionManager.guards,
                resultGuards = result.guards,
            };
            JobHandle handle = job.Schedule();
            handle.Complete();
            return "Copy guards from regions";
        }

        public void Execute() {
            for (ushort i = 0; i < regionGuards.Length; i++) {
                CopyGuard(i);
            }
        }

        private void CopyGuard(ushort index) {

            RegionGuard guard = regionGuards[index];
            Unity.Mathematics.int2 point = coordinateConverter.Convert(guard.worldPosition);

            // areaA and areaB index regionAreas; the random draws use the translator copy held by
            // this job.
            resultGuards.Add(new Guard() {
                difficulty = translator.random.NextInt(guard.difficulty.x, guard.difficulty.y),
                guardTier = guard.guardTier,
                point = point,
                regionA = regionAreas[guard.areaA].region,
                regionB = regionAreas[guard.areaB].region,
                seed = guard.seed,
            });
        }
    }
}
