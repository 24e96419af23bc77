/*
 * Fills the output tile-region grid by sampling the region grid. Each output tile index becomes a
 * point, that point is mapped back to the nearest source tile, and the region of the area at that
 * source tile's index is stored.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Fennelia.Collections;

namespace Fennelia.MapGenerator.Internal.Jobs {

    [BurstCompile]
    internal struct CreateTilesFromRegionsAreasJob : IJob {

        public CoordinateConverter coordinateConverter;

        public NativeArray<RegionArea> regionAreas;

        public NativeArray<int> resultTileRegions;

        public static string Schedule(RegionManager regionManager, MapGeneratorResult result) {

            CoordinateConverter converter = new CoordinateConverter(regionManager.translator, result.translator);

            CreateTilesFromRegionsAreasJob job = new CreateTilesFromRegionsAreasJob() {
                coordinateConverter = converter,
                regionAreas = regionManager.areas,
                resultTileRegions = result.tileRegions,
            };
            JobHandle handle = job.Schedule();
            handle.Complete();
            return "Create tile regions";
        }

        public void Execute() {
            for (int i = 0; i < resultTileRegions.Length; i++) {
                SetTile(i);
            }
        }

        private void SetTile(int resultIndex) {

            // get the x and y coordinate in the output map
            Unity.Mathematics.int2 resultPoint = CoordinateUtils.IndexToPoint(resultIndex, coordinateConverter.toTranslator.size.x).ToInt2();

            // convert that point into the mapping size
            Unity.Mathematics.int2 fromPoint = coordinateConverter.Convert(resultPoint);

            // find what region this tile belongs to in the spawning map
            ushort fromIndex = CoordinateUtils.PointToIndex(fromPoint.x, fromPoint.y, coordinateConverter.fromTranslator.size.x);
            // regionAreas is indexed by source tile index, so it is treated as one area per source
            // tile in row order. Convert(int2) clamps into the source grid, so the index stays
            // inside it.
            RegionArea area = regionAreas[fromIndex];

            resultTileRegions[resultIndex] = area.region;
        }
    }
}
