/*
 * Clears the corners out of the output road grid. One pass in tile-index order looks at each road
 * tile whose own type is above None and checks its four side neighbours. A tile whose only road
 * neighbours are two at right angles has its type reset to the enum's default. Changes are written
 * back into the same array during the pass, so later tiles see the new values of earlier ones.
 */
using Unity.Burst;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Collections;
using Fennelia.Collections;
using Fennelia.Grid;

namespace Fennelia.MapGenerator.Internal.Jobs {

    [BurstCompile]
    internal struct CleanupRoadsJob : IJob {

        private Translator translator;
        private NativeArray<Road> roads;

        /// <summary>
        /// Schedules the job, waits for it to finish, then returns the label of this step.
        /// </summary>
        public static string Schedule(MapGeneratorResult result) {

            CleanupRoadsJob job = new CleanupRoadsJob() {
                translator = result.translator,
                roads = result.roads,
            };
            JobHandle handle = job.Schedule();
            handle.Complete();
            return "Clean up roads";
        }

        public void Execute() {
            for (int i = 0; i < roads.Length; i++) {
                CleanRoad(i);
            }
        }

        private void CleanRoad(int index) {

            Road road = roads[index];
            if (!road.type.HasValue) return;

            int2 point = CoordinateUtils.IndexToPoint(index, translator.size.x).ToInt2();
            bool left = IsNeighborRoad(point + new int2(-1, 0), road.type.Value);
            bool up = IsNeighborRoad(point + new int2(0, +1), road.type.Value);
            bool right = IsNeighborRoad(point + new int2(+1, 0), road.type.Value);
            bool down = IsNeighborRoad(point + new int2(0, -1), road.type.Value);

            // A straight run through the tile (both horizontal or both vertical neighbours) keeps
            // it. With three or four neighbours one such pair always exists, so only an L-shaped
            // pair of two reaches the reset.
            if (left && right) return;
            if (up && down) return;
            
            int count = 0;
            if (left) count++;
            if (up) count++;
            if (right) count++;
            if (down) count++;
            if (count < 2) return;

            road.type = default(RoadType);
            roads[index] = road;
        }

        private bool IsNeighborRoad(int2 point, RoadType type) {
            if (!translator.IsWithinMap(point)) return false;
            ushort index = CoordinateUtils.PointToIndex(point.x, point.y, translator.size.x);
            Road road = roads[index];
            if (road.type.HasValue && road.type > RoadType.None) return type > RoadType.None;
            return false;
        }
    }
}
