/*
 * Paints roads into the output road grid as straight tile lines between the centres of connected
 * region areas. Each area walks its neighbour list, skips closed connections and connections with
 * no road type, converts both area positions to output tiles and draws the line. Plot overwrites
 * whatever was in a tile, so where lines cross, the later line's type remains.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Fennelia.Collections;

namespace Fennelia.MapGenerator.Internal.Jobs {

    [BurstCompile]
    internal struct CreateRoadsJob : IJob {

        private CoordinateConverter coordinateConverter;
        private NativeArray<RegionArea> regionAreas;
        private NativeArray<Road> resultRoads;

        public static string Schedule(RegionManager regionManager, MapGeneratorResult result) {

            CoordinateConverter converter = new CoordinateConverter(regionManager.translator, result.translator);

            CreateRoadsJob job = new CreateRoadsJob() {
                coordinateConverter = converter,
                regionAreas = regionManager.areas,
                resultRoads = result.roads,
            };
            JobHandle handle = job.Schedule();
            handle.Complete();
            return "Create roads";
        }

        public void Execute() {
            for (ushort i = 0; i < regionAreas.Length; i++) {
                DrawRoad(i);
            }
        }

        private void DrawRoad(ushort index) {
            RegionArea fromArea = regionAreas[index];
            for (int i = 0; i < fromArea.neighbors.count; i++) {
                RegionAreaNeighbor neighbor = fromArea.neighbors[i];
                if (neighbor.connection.IsClosed()) continue;
                RegionArea toArea = regionAreas[neighbor.areaIndex];
                // A link listed in both areas' neighbour lists is drawn once from each end.
                DrawRoad(fromArea, toArea, neighbor.RoadType);
            }
        }

        private void DrawRoad(RegionArea fromArea, RegionArea toArea, RoadType? type) {

            if (!type.HasValue) return;

            int2 fromPoint = coordinateConverter.Convert(fromArea.worldPosition);
            int2 toPoint = coordinateConverter.Convert(toArea.worldPosition);
            Line(fromPoint.x, fromPoint.y, toPoint.x, toPoint.y, type.Value);
        }

        private void Plot(int x, int y, RoadType value) {
            ushort index = CoordinateUtils.PointToIndex(x, y, coordinateConverter.toTranslator.size.x);
            resultRoads[index] = new Road() { type = value };
        }

        /// <summary>
        /// Integer line drawing in every direction: each step moves x, y or both by one, chosen by
        /// the error term. For example, (0,0) to (3,1) gives dx 3, dy -1, err 2, and plots (0,0),
        /// (1,0), (2,1), (3,1).
        /// </summary>
        private void Line(int x0, int y0, int x1, int y1, RoadType value) {
            int dx = math.abs(x1 - x0);
            int dy = -math.abs(y1 - y0);
            int sx = x0 < x1 ? 1 : -1;
            int sy = y0 < y1 ? 1 : -1;
            int err = dx + dy;
            Plot(x0, y0, value);
            // Both endpoints are plotted: the first before the loop, the last on the final step.
            while (x0 != x1 || y0 != y1) {
                int err2 = 2 * err;
                if (err2 >= dy) {
                    err += dy;
                    x0 += sx;
                }
                if (err2 <= dx) {
                    err += dx;
                    y0 += sy;
                }
                Plot(x0, y0, value);
            }
        }
    }
}
