/*
 * Copies region item spawn points to the output grid and sorts them. Each point is converted to a
 * result tile, moved one row up when it faces up, and tagged with the owning region's player and
 * group. ShiftPosition may then move it onto a nearby road tile. Because ShiftPosition reads
 * result.roads, the roads must already be written when this runs.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Fennelia.Collections;

namespace Fennelia.MapGenerator.Internal.Jobs {

    [BurstCompile]
    internal struct CopyItemSpawnPointsJob : IJob {

        private CoordinateConverter coordinateConverter;

        private NativeArray<Region> regions;
        private NativeArray<RegionSpawnPoint> spawnPoints;

        private NativeList<ItemSpawnPoint> resultItemSpawnPoints;
        private NativeArray<Road> resultRoads;

        public static string Schedule(RegionManager regionManager, MapGeneratorResult result) {

            CoordinateConverter converter = new CoordinateConverter(regionManager.translator, result.translator);

            CopyItemSpawnPointsJob job = new CopyItemSpawnPointsJob() {
                coordinateConverter = converter,
                regions = regionManager.regions,
                spawnPoints = regionManager.spawnPoints,
                resultItemSpawnPoints = result.itemSpawnPoints,
                resultRoads = result.roads,
            };
            job.Schedule().Complete();

            // The sort runs only after the copy job completes, since both touch the same list.
            result.itemSpawnPoints.SortJob().Schedule().Complete();
            return "Copy item spawn points";
        }

        public void Execute() {
            for (ushort i = 0; i < spawnPoints.Length; i++) {
                CopySpawnPoint(i);
            }
        }

        private void CopySpawnPoint(ushort index) {
            RegionSpawnPoint spawnPoint = spawnPoints[index];
            int2 point = coordinateConverter.Convert(spawnPoint.worldPosition);
            // The one-row shift happens before ShiftPosition, so road lookups start from the
            // shifted tile.
            if (spawnPoint.direction == Direction.Up) point.y += 1;

            // get player id from the region
            byte player = 0;
            // Linear scan over all regions. If several share the id the last one wins, and with no
            // match player and group stay 0.
            int group = 0;
            for (int i = 0; i < regions.Length; i++) {
                Region region = regions[i];
                if (region.id == spawnPoint.region) {
                    player = region.player;
                    group = region.group;
                }
            }

            resultItemSpawnPoints.Add(new ItemSpawnPoint() {
                regionLocation = spawnPoint.regionLocation,
                direction = spawnPoint.direction,
                areaLocation = spawnPoint.areaLocation,
                point = ShiftPosition(spawnPoint, point),
                region = spawnPoint.region,
                distanceFromRegionOrigin = spawnPoint.distanceFromRegionOrigin,
                player = player,
                group = group,
                seed = spawnPoint.seed,
                isCrowded = spawnPoint.isSoftBlocked,
                difficultyModifier = spawnPoint.difficultyModifier,
            });
        }

        // if any spawn point is near the middle of a path, then nudge it into the path so the item is naturally discoverable
        private int2 ShiftPosition(RegionSpawnPoint spawnPoint, int2 point) {
            // Points within 0.05 of their region's origin, and points not marked NearRoad, stay
            // where they are.
            if (spawnPoint.distanceFromRegionOrigin <= 0.05f) return point;
            if (spawnPoint.regionLocation != RegionLocation.NearRoad) return point;

            ushort index = CoordinateUtils.PointToIndex(point.x, point.y, coordinateConverter.toTranslator.size.x);
            Road road = resultRoads[index];
            // If this tile already holds a road type below Path, the point is kept. Otherwise the
            // diagonal neighbours are tried in the translator's order, and the first one holding
            // such a type is returned.
            if (road.type.HasValue && road.type < RoadType.Path) return point;

            for (int neighbor = 0; neighbor < coordinateConverter.toTranslator.diagonalNeighborCount; neighbor++) {
                int2 neighborPoint = coordinateConverter.toTranslator.GetDiagonalNeighbor(point, neighbor);
                ushort neighborIndex = CoordinateUtils.PointToIndex(neighborPoint.x, neighborPoint.y, coordinateConverter.toTranslator.size.x);
                road = resultRoads[neighborIndex];
                if (road.type.HasValue && road.type < RoadType.Path) return neighborPoint;
            }

            // With no qualifying neighbour, the converted tile is used unchanged.
            return point;
        }
    }
}
