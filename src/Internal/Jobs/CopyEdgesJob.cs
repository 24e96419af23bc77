/*
 * Rasterises every region edge onto the output grid. Schedule builds a converter from the region
 * grid to the result grid and a 32-slot scratch buffer, runs the job to completion, then frees the
 * buffer. For each edge the two world endpoints are converted to output tiles and the tiles
 * between them are written into the scratch buffer. One Edge per tile is then appended to the
 * result list, each carrying the segment's type, distance and seed.
 */
using Unity.Burst;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Collections;
using Fennelia.Collections;
using Fennelia.Grid;

namespace Fennelia.MapGenerator.Internal.Jobs {

    [BurstCompile]
    internal struct CopyEdgesJob : IJob {

        private CoordinateConverter coordinateConverter;

        private NativeArray<RegionArea> areas;

        private NativeArray<RegionEdge> edges;

        private NativeList<Edge> resultEdges;
        /// <summary>
        /// Scratch buffer reused by every edge; only the first lineCount entries written by
        /// PointsInLine are read.
        /// </summary>
        private NativeArray<int2> lineResults;

        private CopyEdgesSettings settings;

        public static string Schedule(RegionManager regionManager, MapGeneratorResult result, MapGeneratorSettings settings) {

            CoordinateConverter converter = new CoordinateConverter(regionManager.translator, result.translator);
            NativeArray<int2> lineResults = new NativeArray<int2>(32, Allocator.TempJob, NativeArrayOptions.ClearMemory);

            CopyEdgesJob job = new CopyEdgesJob() {
                coordinateConverter = converter,
                areas = regionManager.areas,
                edges = regionManager.edges,
                resultEdges = result.edges,
                lineResults = lineResults,
                settings = settings.copyEdges,
            };
            JobHandle handle = job.Schedule();
            handle.Complete();

            // Freed only after Complete, since the job reads it until it finishes.
            lineResults.Dispose();
            return "Copy edges";
        }

        public void Execute() {
            for (ushort i = 0; i < edges.Length; i++) {
                CopyEdge(i);
            }
        }

        private void CopyEdge(ushort index) {
            RegionEdge item = edges[index];
            float3 posA = item.worldPositionFrom;
            float3 posB = item.worldPositionTo;

            // if on map edge then step away from the edge
            if (item.type == RegionLocation.NearMapEdge) {
                RegionArea area = areas[item.fromAreaIndex];
                // A negative lerp factor extrapolates away from the area centre. With padding 0.1,
                // the endpoint moves a further 10% of its distance to the centre outward.
                posA = math.lerp(posA, area.worldPosition, -settings.nearMapEdgePadding);
                posB = math.lerp(posB, area.worldPosition, -settings.nearMapEdgePadding);
            }

            int2 pointA = coordinateConverter.Convert(posA);
            int2 pointB = coordinateConverter.Convert(posB);
            coordinateConverter.toTranslator.PointsInLine(pointA, pointB, lineResults, out int lineCount);

            for (int i = 0; i < lineCount; i++) {
                int2 point = lineResults[i];

                resultEdges.Add(new Edge() {
                    type = item.type,
                    point = point,
                    distanceFromRegionOrigin = item.distanceFromRegionOrigin,
                    seed = item.seed,
                });
            }
        }
    }
}
