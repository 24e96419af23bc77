/*
 * Builds the connections of a generated map laid out as a grid of areas, using Burst jobs that
 * share the lists and arrays held by a RegionManager. Each Schedule method copies the manager's
 * collections into a job, runs it to completion on the calling thread, frees its scratch buffers
 * and returns a short step label. Region links follow a straight line of areas between two region
 * origins, claim unowned areas along it and lay roads. Other jobs add random links inside a
 * region, mark the remaining open edges as map or region borders, put guards on guarded roads that
 * cross a region border, and pick portal spots from the manager's spawn points. Connection and
 * portal settings are rolled once per layout entry, and entries that share a nonzero group take
 * the rolls of the first entry in that group.
 */
using Fennelia.Collections;
using Fennelia.Grid;
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal
{
    /// <summary>
    /// Links the pairs of regions named by layout connections. Connection i is read together with
    /// connectionInfo[i], so the two lists must stay in the same order and have the same length.
    /// </summary>
    [BurstCompile]
    internal struct ConnectRegionsJob : IJob
    {
        /// <summary>
        /// Marked read-only for the job system, since the job only reads the layout entries.
        /// </summary>
        [ReadOnly]
        private NativeArray<MapGeneratorLayoutConnection> connections;
        private NativeList<Region> regions;
        private NativeList<ConnectionInfo> connectionInfo;
        private NativeArray<RegionArea> areas;
        /// <summary>
        /// Scratch buffer of 128 points that PointsInLine fills with the line between two region
        /// origins; it is reused for every connection.
        /// </summary>
        private NativeArray<int2> pointsInLine;
        /// <summary>
        /// Supplies the map size, the neighbor directions and the random generator used to turn
        /// area indices into points and to roll values.
        /// </summary>
        private Translator translator;

        /// <summary>
        /// When syncConnections is true, a fresh ConnectionInfo is rolled for every layout
        /// connection before the job runs; otherwise the manager's existing infos are used as they
        /// are. The job completes before the method returns, so the line buffer can be disposed
        /// straight away.
        /// </summary>
        public static string Schedule(RegionManager regionManager, bool syncConnections)
        {
            var pointsInLine = new NativeArray<int2>(128, Allocator.TempJob);

            if (syncConnections)
            {
                CreateConnectionInfo(regionManager);
            }

            var job = new ConnectRegionsJob
            {
                connections = regionManager.layoutConnections,
                connectionInfo = regionManager.connectionInfo,
                regions = regionManager.regions,
                areas = regionManager.areas,
                pointsInLine = pointsInLine,
                translator = regionManager.translator,
            };

            var handle = job.Schedule();
            handle.Complete();

            pointsInLine.Dispose();

            return "Connect regions";
        }

        /// <summary>
        /// Appends one rolled entry per layout connection to the manager's list, then makes each
        /// nonzero group uniform. Difficulty is drawn from [difficulty.x, difficulty.y) because
        /// Unity's NextInt excludes the upper bound. Each chance is compared against a roll in [0,
        /// 0.999), so a guard chance of 0 never gives a guard and a spawn chance of 1 always
        /// spawns.
        /// </summary>
        private static void CreateConnectionInfo(RegionManager regionManager)
        {
            var processedGroups = new NativeList<int>(Allocator.Temp);

            foreach (var connection in regionManager.layoutConnections)
            {
                regionManager.connectionInfo.Add(new ConnectionInfo
                {
                    group = connection.group,
                    difficulty = regionManager.translator.random.NextInt(connection.difficulty.x, connection.difficulty.y),
                    shouldSpawnGuard = regionManager.translator.random.NextFloat(0f, 0.999f) < connection.guardChance,
                    shouldSpawn = regionManager.translator.random.NextFloat(0f, 0.999f) <= connection.spawnChance,
                    tier = connection.guardTier
                });
            }

            // Example: entries with groups 2, 0, 2 that rolled difficulties 3, 5, 7 end up with 3,
            // 5, 3. processedGroups stops a later member of the group from overwriting the others
            // again with its own rolls.
            for (int i = 0; i < regionManager.connectionInfo.Length; i++)
            {
                var currentInfo = regionManager.connectionInfo[i];

                // Check if the group has already been processed; group 0 is no group and keeps
                // each entry's own rolls
                if (currentInfo.group != 0 && !processedGroups.Contains(currentInfo.group))
                {
                    // Update all infos within the same group
                    for (int j = 0; j < regionManager.connectionInfo.Length; j++)
                    {
                        var infoToUpdate = regionManager.connectionInfo[j];
                        if (infoToUpdate.group == currentInfo.group)
                        {
                            infoToUpdate.difficulty = currentInfo.difficulty;
                            infoToUpdate.shouldSpawnGuard = currentInfo.shouldSpawnGuard;
                            infoToUpdate.shouldSpawn = currentInfo.shouldSpawn;
                            infoToUpdate.tier = currentInfo.tier;
                            regionManager.connectionInfo[j] = infoToUpdate;
                        }
                    }

                    // Mark the group as processed
                    processedGroups.Add(currentInfo.group);
                }
            }

            processedGroups.Dispose();
        }

        /// <summary>
        /// Connections are handled in layout order, so each one sees the areas claimed and the
        /// roads laid by earlier ones.
        /// </summary>
        public void Execute()
        {
            for (int i = 0; i < this.connections.Length; i++)
            {
                var connection = this.connections[i];
                var connectionInfo = this.connectionInfo[i];
                if (!connectionInfo.shouldSpawn)
                {
                    continue;
                }

                // Without a guard roll the difficulty passed is 0. The int widens to an int2 with
                // both components equal, and CreateGuardsJob skips edges whose difficulty is 0 or
                // less, so such roads get no guard.
                TryConnect(this.translator, this.regions, this.areas, this.pointsInLine,
                   connection.nodeFrom, connection.nodeTo, connectionInfo.shouldSpawnGuard ? connectionInfo.difficulty : 0, connection.road, connectionInfo.tier);
            }
        }

        /// <summary>
        /// Linear search of regions by id. On failure, region is default and index holds the last
        /// position scanned (0 for an empty list), so callers must ignore index when false is
        /// returned.
        /// </summary>
        public static bool TryGetRegion(NativeList<Region> regions, int id, out Region region, out int index)
        {
            index = 0;
            for (int i = 0; i < regions.Length; i++)
            {
                index = i;
                region = regions[i];
                if (region.id == id)
                {
                    return true;
                }
            }

            region = default;
            return false;
        }

        /// <summary>
        /// Joins two regions along a straight line of areas running from the origin of one to the
        /// origin of the other. It first checks the whole line and returns without changing
        /// anything if any area on it belongs to a third region. It then claims unowned areas, lays
        /// a road of the given type between each pair of consecutive areas, and finally links the
        /// last area to the destination origin. Returns false if either region id is unknown or a
        /// check fails.
        /// </summary>
        public static bool TryConnect(Translator translator,
            NativeList<Region> regions, NativeArray<RegionArea> areas,
            NativeArray<int2> pointsInLine, int from, int to, int2 difficulty, int road, GuardTier tier)
        {
            // road is the layout's integer road value, cast directly to the RoadType enum.
            var type = (RoadType)road;
            if (!TryGetRegion(regions, from, out var regionA, out var regionAIndex))
            {
                return false;
            }

            if (!TryGetRegion(regions, to, out var regionB, out var regionBIndex))
            {
                return false;
            }

            // Region origins are stored as area indices; converting them with the map width gives
            // the grid points the line is drawn between.
            var pointA = CoordinateUtils.IndexToPoint(regionA.origin, translator.size.x);
            var pointB = CoordinateUtils.IndexToPoint(regionB.origin, translator.size.x);
            translator.PointsInLine(pointA.ToInt2(), pointB.ToInt2(), pointsInLine, out var count);

            // Positions up to and including half go to the first region and the rest to the
            // second. Example: count 5 gives half 2, so positions 0, 1 and 2 go to regionA and
            // positions 3 and 4 go to regionB.
            int half = count / 2;

            // Validation pass. prevIndex is not advanced in this loop, so each step pairs
            // regionA's origin with the current point, which amounts to checking every point on
            // the line.
            ushort prevIndex = regionA.origin;
            for (int i = 0; i < count; i++)
            {
                var point = pointsInLine[i];
                var areaIndex = CoordinateUtils.PointToIndex(point.x, point.y, translator.size.x);
                if (!CanConnectWithRoads(areas, regionA.id, regionB.id, prevIndex, areaIndex))
                {
                    return false;
                }
            }

            // Writing pass. Here prevIndex follows the line, so each step links the previous area
            // to the current one.
            prevIndex = regionA.origin;
            for (int i = 0; i < count; i++)
            {
                var point = pointsInLine[i];
                var areaIndex = CoordinateUtils.PointToIndex(point.x, point.y, translator.size.x);
                var area = areas[areaIndex];

                // Only unowned areas are claimed; areas already in regionA or regionB keep their
                // region and distance.
                bool hasNoRegion = area.region == 0;
                if (hasNoRegion)
                {
                    var region = i <= half ? regionA : regionB;
                    area.region = region.id;
                    area.distanceFromRegionOrigin = RegionJobUtils.GetAreaDistanceFromRegion(area, region);
                }
                // The areas array holds structs, so the changed copy must be written back before
                // CanConnectWithRoads reads it.
                areas[areaIndex] = area;

                // The result of TryConnectWithRoads is not checked. If two consecutive points are
                // not grid neighbors, or a higher road type is already there, that step gets no
                // new road and the walk continues.
                if (CanConnectWithRoads(areas, regionA.id, regionB.id, prevIndex, areaIndex))
                {
                    TryConnectWithRoads(translator, areas, prevIndex, areaIndex, type, difficulty, tier);
                }

                // Newly claimed areas are added to the area list of the region they were given to,
                // using the region copies that are stored back at the end.
                if (hasNoRegion)
                {
                    if (area.region == regionA.id)
                    {
                        regionA.areas.AddLast(areaIndex);
                    }
                    else
                    {
                        regionB.areas.AddLast(areaIndex);
                    }
                }

                prevIndex = areaIndex;
            }

            // If this final pairing is refused, false is returned and the region copies are not
            // stored back, while the area changes made above stay in place.
            if (CanConnectWithRoads(areas, regionA.id, regionB.id, prevIndex, regionB.origin))
            {
                TryConnectWithRoads(translator, areas, prevIndex, regionB.origin, type, difficulty, tier);
            }
            else
            {
                return false;
            }

            // The regions list holds copies, so the updated area lists are written back here.
            regions[regionAIndex] = regionA;
            regions[regionBIndex] = regionB;
            return true;
        }

        /// <summary>
        /// Allows a link when each of the two areas is either unowned or belongs to one of the two
        /// regions being joined; any third region blocks it.
        /// </summary>
        private static bool CanConnectWithRoads(NativeArray<RegionArea> areas, int fromRegion, int toRegion, ushort fromAreaIndex, ushort toAreaIndex)
        {
            var fromArea = areas[fromAreaIndex];
            if (fromArea.region != 0 && fromArea.region != toRegion && fromArea.region != fromRegion)
            {
                return false;
            }
            var toArea = areas[toAreaIndex];
            if (toArea.region != 0 && toArea.region != toRegion && toArea.region != fromRegion)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets a road of roadType on the matching neighbor slot of both areas, which must be
        /// direct grid neighbors found through GetAreaNeighborIndex in each direction. A slot is
        /// overwritten when it has no road or one whose RoadType value is not greater than
        /// roadType, so a lower type never replaces a higher one. Returns false for the same index,
        /// for areas that are not neighbors, or for a slot that already holds a higher road.
        /// </summary>
        public static bool TryConnectWithRoads(Translator translator, NativeArray<RegionArea> areas, ushort fromIndex, ushort toIndex, RoadType roadType, int2 connectionDifficulty = default, GuardTier tier = default)
        {
            if (fromIndex == toIndex)
            {
                return false;
            }

            int fromAreaNeighborIndex = GetAreaNeighborIndex(translator, fromIndex, toIndex);
            int toAreaNeighborIndex = GetAreaNeighborIndex(translator, toIndex, fromIndex);
            if (fromAreaNeighborIndex == -1 || toAreaNeighborIndex == -1)
            {
                return false;
            }

            // One roll per link, stored on both slots, so the edge carries the same difficulty
            // when read from either area.
            var difficulty = translator.random.NextInt(connectionDifficulty.x, connectionDifficulty.y);

            var fromArea = areas[fromIndex];
            var fromAreaNeighbor = fromArea.neighbors[fromAreaNeighborIndex];
            if (fromAreaNeighbor.RoadType == null || fromAreaNeighbor.RoadType <= roadType)
            {
                fromAreaNeighbor.RoadType = roadType;
                fromAreaNeighbor.connectionDifficulty = difficulty;
                fromAreaNeighbor.guardTier = tier;
                fromArea.neighbors[fromAreaNeighborIndex] = fromAreaNeighbor;
                areas[fromIndex] = fromArea;
            }
            else
            {
                return false;
            }

            var toArea = areas[toIndex];
            var toAreaNeighbor = toArea.neighbors[toAreaNeighborIndex];
            if (toAreaNeighbor.RoadType == null || toAreaNeighbor.RoadType <= roadType)
            {
                toAreaNeighbor.RoadType = roadType;
                toAreaNeighbor.connectionDifficulty = difficulty;
                toAreaNeighbor.guardTier = tier;
                toArea.neighbors[toAreaNeighborIndex] = toAreaNeighbor;
                areas[toIndex] = toArea;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the direction number i for which stepping from fromIndex in direction i lands on
        /// toIndex, or -1 when the areas are not adjacent. The same number indexes an area's
        /// neighbor slots, so calling it both ways gives the slot on each side of an edge.
        /// </summary>
        public static int GetAreaNeighborIndex(Translator translator, ushort fromIndex, ushort toIndex)
        {
            var fromPoint = CoordinateUtils.IndexToPoint(fromIndex, translator.size.x).ToInt2();
            var toPoint = CoordinateUtils.IndexToPoint(toIndex, translator.size.x).ToInt2();

            for (int i = 0; i < translator.neighborCount; i++)
            {
                if (math.all(translator.GetNeighbor(fromPoint, i) == toPoint))
                {
                    return i;
                }
            }

            return -1;
        }
    }

    /// <summary>
    /// Tries to add one extra link from each area to a random neighbor in the same region, marked
    /// NearAreaEdge with difficulty 0 and a random guard tier.
    /// </summary>
    [BurstCompile]
    internal struct CreateAreaRandomInnerConnectionsJob : IJob
    {
        private NativeList<Region> regions;
        private NativeArray<RegionArea> areas;
        private Translator translator;
        /// <summary>
        /// Holds the direction numbers 0 to neighborCount - 1. It is shuffled in place for each
        /// area, so it always remains a permutation of those numbers.
        /// </summary>
        private NativeArray<byte> randomizedNeighbours;
        private CreateAreaRandomInnerConnectionsSettings settings;
        /// <summary>
        /// Fills the direction table in order, runs the job to completion and then disposes the
        /// table.
        /// </summary>
        public static string Schedule(RegionManager regionManager, MapGeneratorSettings settings)
        {
            var randomizedNeighbours = new NativeArray<byte>(regionManager.translator.neighborCount, Allocator.TempJob);
            for (byte i = 0; i < regionManager.translator.neighborCount; i++)
            {
                randomizedNeighbours[i] = i;
            }

            var job = new CreateAreaRandomInnerConnectionsJob
            {
                regions = regionManager.regions,
                areas = regionManager.areas,
                translator = regionManager.translator,
                randomizedNeighbours = randomizedNeighbours,
                settings = settings.createAreaRandomInnerConnections
            };

            var handle = job.Schedule();
            handle.Complete();

            randomizedNeighbours.Dispose();

            return "Create random inner area connections";
        }

        public void Execute()
        {
            for (ushort index = 0; index < this.areas.Length; index++)
            {
                CreateConnectionsFor(index);
            }
        }

        /// <summary>
        /// Skips areas that are unowned, that have exactly one open slot, or whose region id is not
        /// in the list. It then tries up to connectionCount shuffled directions. A neighbor is
        /// taken only if it is on the map, is in the same region and has more than three open
        /// slots. For player or large-center regions, the midpoint between the two areas must also
        /// lie at least minDistanceFromPlayerRegionOrigin from the region's world origin.
        /// </summary>
        private void CreateConnectionsFor(ushort index)
        {
            var area = this.areas[index];
            if (area.region == 0)
            {
                return;
            }

            if (CountOpenConnections(area) == 1)
            {
                return;
            }

            if (!ConnectRegionsJob.TryGetRegion(this.regions, area.region, out var region, out var regionIndex))
            {
                return;
            }

            var point = CoordinateUtils.IndexToPoint(index, translator.size.x).ToInt2();
            ShuffleArray(this.randomizedNeighbours, this.translator.random);

            // NextInt excludes the upper bound, so 0 to 3 directions are tried; with 0 the area
            // gets no extra link.
            var connectionCount = translator.random.NextInt(0, 4);
            for (int i = 0; i < connectionCount; i++)
            {
                var neighborPoint = translator.GetNeighbor(point, this.randomizedNeighbours[i]);
                if (!translator.IsWithinMap(neighborPoint))
                {
                    continue;
                }

                var neighborIndex = CoordinateUtils.PointToIndex(neighborPoint.x, neighborPoint.y, translator.size.x);
                var neighborArea = this.areas[neighborIndex];
                if (neighborArea.region != area.region)
                {
                    continue;
                }

                // A neighbor with three or fewer open slots ends the search for this area entirely
                // instead of moving on to the next direction.
                if (CountOpenConnections(neighborArea) <= 3)
                {
                    return;
                }

                var between = math.lerp(area.worldPosition, neighborArea.worldPosition, 0.5f);
                if ((region.belongsToPlayer || region.largeCenterArea) &&
                    math.distance(between, region.worldOrigin) < this.settings.minDistanceFromPlayerRegionOrigin)
                {
                    continue;
                }

                // The first accepted link ends the loop, so each area starts at most one inner
                // link, though it can still receive links started from other areas.
                if (TryConnect(this.translator, this.areas, index, neighborIndex, RegionLocation.NearAreaEdge, 0, GuardTier.Random))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Counts the neighbor slots, up to the translator's direction count, whose connection is
        /// still Undefined.
        /// </summary>
        private int CountOpenConnections(RegionArea area)
        {
            int n = 0;
            for (int i = 0; i < translator.neighborCount; i++)
            {
                if (area.neighbors[i].connection == RegionLocation.Undefined)
                {
                    n++;
                }
            }
            return n;
        }

        /// <summary>
        /// Marks the edge between two adjacent areas with connectionType on both sides. A slot that
        /// is closed or already has a road is refused, so roads laid by ConnectRegionsJob are never
        /// replaced here.
        /// </summary>
        private static bool TryConnect(Translator translator, NativeArray<RegionArea> areas,
            ushort fromIndex, ushort toIndex, RegionLocation connectionType, int connectionDifficulty, GuardTier guardTier)
        {
            if (fromIndex == toIndex)
            {
                return false;
            }

            int fromAreaNeighborIndex = ConnectRegionsJob.GetAreaNeighborIndex(translator, fromIndex, toIndex);
            int toAreaNeighborIndex = ConnectRegionsJob.GetAreaNeighborIndex(translator, toIndex, fromIndex);
            if (fromAreaNeighborIndex == -1 || toAreaNeighborIndex == -1)
            {
                return false;
            }

            var fromArea = areas[fromIndex];
            var fromAreaNeighbor = fromArea.neighbors[fromAreaNeighborIndex];
            if (fromAreaNeighbor.connection.IsClosed())
            {
                return false;
            }
            if (fromAreaNeighbor.RoadType != null)
            {
                return false;
            }

            fromAreaNeighbor.connection = connectionType;
            fromAreaNeighbor.connectionDifficulty = connectionDifficulty;
            fromAreaNeighbor.guardTier = guardTier;
            fromArea.neighbors[fromAreaNeighborIndex] = fromAreaNeighbor;
            areas[fromIndex] = fromArea;

            var toArea = areas[toIndex];
            var toAreaNeighbor = toArea.neighbors[toAreaNeighborIndex];
            if (toAreaNeighbor.connection.IsClosed())
            {
                return false;
            }
            if (toAreaNeighbor.RoadType != null)
            {
                return false;
            }
            toAreaNeighbor.connection = connectionType;
            toAreaNeighbor.connectionDifficulty = connectionDifficulty;
            toAreaNeighbor.guardTier = guardTier;
            toArea.neighbors[toAreaNeighborIndex] = toAreaNeighbor;
            areas[toIndex] = toArea;

            return true;
        }

        /// <summary>
        /// Fisher-Yates shuffle
        /// </summary>
        public static void ShuffleArray<T>(NativeArray<T> array, Unity.Mathematics.Random random) where T : unmanaged
        {
            // Swaps each position with a random position between itself and the end. NextInt's
            // exclusive upper bound keeps index in i to Length - 1, and an element may stay where
            // it is.
            for (int i = 0; i < array.Length; i++)
            {
                var item = array[i];
                var index = random.NextInt(i, array.Length);
                array[i] = array[index];
                array[index] = item;
            }
        }
    }

    /// <summary>
    /// Gives a border type to every edge of an owned area that is still undefined and has no road,
    /// based on what lies across that edge.
    /// </summary>
    [BurstCompile]
    internal struct CreateDefaultAreaConnectionsJob : IJob
    {
        private NativeArray<RegionArea> areas;
        private Translator translator;

        public static string Schedule(RegionManager regionManager)
        {
            var job = new CreateDefaultAreaConnectionsJob
            {
                areas = regionManager.areas,
                translator = regionManager.translator,
            };

            var handle = job.Schedule();
            handle.Complete();

            return "Create default area connections";
        }
        public void Execute()
        {
            for (ushort index = 0; index < this.areas.Length; index++)
            {
                CalculateConnectionFor(index);
            }
        }

        /// <summary>
        /// An edge that leads off the map or into an unowned area becomes NearMapEdge, one into
        /// another region becomes NearRegionEdge, and one inside the same region stays Undefined.
        /// Slots that already have a connection or a road keep it.
        /// </summary>
        private void CalculateConnectionFor(ushort index)
        {
            var area = this.areas[index];
            if (area.region == 0)
            {
                return;
            }

            var point = CoordinateUtils.IndexToPoint(index, this.translator.size.x).ToInt2();
            for (int i = 0; i < this.translator.neighborCount; i++)
            {
                var neighbor = area.neighbors[i];
                if (neighbor.connection == RegionLocation.Undefined && neighbor.RoadType == null)
                {
                    var neighborPoint = this.translator.GetNeighbor(point, i);
                    var neighborIndex = CoordinateUtils.PointToIndex(neighborPoint.x, neighborPoint.y, this.translator.size.x);
                    // The area is read only when the point lies on the map; the index computed for
                    // an off-map point is never used to access areas.
                    var neighborArea = this.translator.IsWithinMap(neighborPoint) ? this.areas[neighborIndex] : default;
                    if (!this.translator.IsWithinMap(neighborPoint) || neighborArea.region == 0)
                    {
                        neighbor.connection = RegionLocation.NearMapEdge;
                    }
                    else if (area.region != neighborArea.region)
                    {
                        neighbor.connection = RegionLocation.NearRegionEdge;
                    }

                    area.neighbors[i] = neighbor;
                }
            }

            // area is a local copy, so it is written back once after all its slots have been
            // updated.
            this.areas[index] = area;
        }
    }

    /// <summary>
    /// Places at most one guard per pair of areas joined by a guarded road that crosses from one
    /// region into another.
    /// </summary>
    [BurstCompile]
    internal struct CreateGuardsJob : IJob
    {
        private NativeArray<RegionArea> areas;
        private NativeList<RegionGuard> guards;
        private Translator translator;

        public static string Schedule(RegionManager regionManager)
        {
            var job = new CreateGuardsJob
            {
                areas = regionManager.areas,
                guards = regionManager.guards,
                translator = regionManager.translator,
            };

            var handle = job.Schedule();
            handle.Complete();

            return "Create region guards";
        }

        public void Execute()
        {
            for (ushort index = 0; index < this.areas.Length; index++)
            {
                FindGuardSpawnPoint(index);
            }
        }

        /// <summary>
        /// For each neighbor slot of an owned area that has a positive difficulty and a road and
        /// leads into another region, adds a guard at the midpoint between the two areas' world
        /// positions unless the pair already has one. Each crossing is seen from both of its areas,
        /// and HasGuardBetween lets only the first one create a guard.
        /// </summary>
        private void FindGuardSpawnPoint(ushort index)
        {
            var fromArea = this.areas[index];
            if (fromArea.region == 0)
            {
                return;
            }

            for (int i = 0; i < fromArea.neighbors.count; i++)
            {
                var neighbor = fromArea.neighbors[i];
                if (neighbor.connectionDifficulty <= 0)
                {
                    continue;
                }

                if (neighbor.RoadType == null)
                {
                    continue;
                }

                // neighbor.areaIndex holds the index of the area on the other side of this edge.
                var toArea = this.areas[neighbor.areaIndex];
                if (toArea.region == fromArea.region)
                {
                    continue;
                }

                if (HasGuardBetween(index, neighbor.areaIndex))
                {
                    continue;
                }

                float3 fromPos = this.translator.PointToWorld(CoordinateUtils.IndexToPoint(index, this.translator.size.x).ToInt2());
                float3 toPos = this.translator.PointToWorld(CoordinateUtils.IndexToPoint(neighbor.areaIndex, this.translator.size.x).ToInt2());
                float3 between = math.lerp(fromPos, toPos, 0.5f);
                // The int difficulty widens to an int2 with both components equal. The seed is
                // drawn from 0 to ushort.MaxValue - 1 because NextInt excludes its upper bound.
                guards.Add(new RegionGuard()
                {
                    difficulty = (int2)neighbor.connectionDifficulty,
                    guardTier = neighbor.guardTier,
                    worldPosition = between,
                    areaA = index,
                    areaB = neighbor.areaIndex,
                    seed = (ushort)translator.random.NextInt(0, ushort.MaxValue)
                });
            }
        }

        /// <summary>
        /// Linear scan of all guards, including any already in the manager's list before this job
        /// ran, matching the pair in either order.
        /// </summary>
        private bool HasGuardBetween(ushort areaA, ushort areaB)
        {
            for (int j = 0; j < this.guards.Length; j++)
            {
                var guard = this.guards[j];
                if (guard.areaA == areaA && guard.areaB == areaB)
                {
                    return true;
                }
                if (guard.areaA == areaB && guard.areaB == areaA)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Picks a spawn point for each layout portal in its source region, and publishes a group's
    /// portals only as a whole.
    /// </summary>
    [BurstCompile]
    internal struct CreatePortalSpawnPointsJob : IJob
    {
        [ReadOnly] private NativeArray<MapGeneratorLayoutPortal> portals;
        private NativeList<Region> regions;
        private NativeList<PortalInfo> tempPortalInfo;
        private NativeArray<RegionArea> areas;
        private NativeList<RegionSpawnPoint> spawnPoints;
        private Translator translator;
        private NativeList<RegionPortalSpawnPoint> portalSpawnPoints;
        private NativeList<RegionSpawnPoint> tempSpawnPoints;
        private NativeList<int> tempFailedGroups;
        private NativeList<RegionPortalSpawnPoint> tempStorage;
        /// <summary>
        /// Spawn points at or within this distance of their region origin are never used for
        /// portals.
        /// </summary>
        private const float DistanceThreshold = 1f;

        /// <summary>
        /// Rolls the portal settings on the calling thread, runs the job, and frees the four
        /// scratch lists. Layout portal i pairs with tempPortalInfo[i].
        /// </summary>
        public static string Schedule(RegionManager regionManager)
        {
            var tempSpawnPoints = new NativeList<RegionSpawnPoint>(Allocator.TempJob);
            var tempPortalInfo = new NativeList<PortalInfo>(Allocator.TempJob);
            var tempFailedGroups = new NativeList<int>(Allocator.TempJob);
            var tempStorage = new NativeList<RegionPortalSpawnPoint>(Allocator.TempJob);
            PopulatePortalInfoList(regionManager, tempPortalInfo);

            var job = new CreatePortalSpawnPointsJob
            {
                portals = regionManager.layoutPortals,
                regions = regionManager.regions,
                tempPortalInfo = tempPortalInfo,
                areas = regionManager.areas,
                translator = regionManager.translator,
                spawnPoints = regionManager.spawnPoints,
                tempSpawnPoints = tempSpawnPoints,
                portalSpawnPoints = regionManager.portalSpawnPoints,
                tempFailedGroups = tempFailedGroups,
                tempStorage = tempStorage,
            };

            var handle = job.Schedule();
            handle.Complete();

            tempSpawnPoints.Dispose();
            tempPortalInfo.Dispose();
            tempFailedGroups.Dispose();
            tempStorage.Dispose();

            return "Add portals";
        }

        /// <summary>
        /// Portals that did not roll a spawn are skipped. When a portal finds no spot, its group is
        /// recorded as failed; later portals of that group are then skipped, and the second loop
        /// drops the spots already chosen for it. A group is therefore published only if every
        /// member that was attempted succeeded.
        /// </summary>
        public void Execute()
        {
            for (int i = 0; i < this.portals.Length; i++)
            {
                var portal = this.portals[i];
                var info = this.tempPortalInfo[i];

                if (!info.shouldSpawn)
                {
                    continue;
                }

                if (this.tempFailedGroups.Contains(portal.group))
                {
                    continue;
                }

                if (!TryAdd(portal, info))
                {
                    this.tempFailedGroups.Add(portal.group);
                }
            }

            // The chosen spots are copied into the manager's portal list only now, once every
            // group's outcome is known.
            foreach (var spawnPoint in this.tempStorage)
            {
                if (this.tempFailedGroups.Contains(spawnPoint.group))
                {
                    continue;
                }

                this.portalSpawnPoints.Add(spawnPoint);
            }
        }

        /// <summary>
        /// Only OutInTheOpen spawn points qualify.
        /// </summary>
        private bool IsValidLocation(RegionLocation location)
        {
            if (location == RegionLocation.OutInTheOpen)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Collects candidates from the shared spawn point list that lie in the portal's source
        /// region, are more than DistanceThreshold from the origin and are in the open, then picks
        /// one uniformly. The chosen spot goes into tempStorage together with the portal's id and
        /// destination and its rolled group, difficulty and tier. Returns false when there are no
        /// candidates.
        /// </summary>
        private bool TryAdd(MapGeneratorLayoutPortal portal, PortalInfo info)
        {
            this.tempSpawnPoints.Clear();
            foreach (var candidate in this.spawnPoints)
            {
                // The lookup only confirms that the spawn point's region id exists in the list;
                // the match against nodeFrom is then made on that region's id.
                if (ConnectRegionsJob.TryGetRegion(this.regions, candidate.region, out Region region, out int _))
                {
                    if (region.id == portal.nodeFrom && candidate.distanceFromRegionOrigin > DistanceThreshold && IsValidLocation(candidate.regionLocation))
                    {
                        this.tempSpawnPoints.Add(candidate);
                    }
                }
            }

            if (this.tempSpawnPoints.IsEmpty)
            {
                return false;
            }

            var randIndex = this.translator.random.NextInt(0, this.tempSpawnPoints.Length);
            var spawnPoint = this.tempSpawnPoints[randIndex];

            this.tempStorage.Add(new RegionPortalSpawnPoint
            {
                id = portal.id,
                worldPosition = spawnPoint.worldPosition,
                regionLocation = spawnPoint.regionLocation,
                direction = spawnPoint.direction,
                areaLocation = spawnPoint.areaLocation,
                region = spawnPoint.region,
                seed = spawnPoint.seed,
                area = spawnPoint.area,
                difficultyModifier = spawnPoint.difficultyModifier,

                group = info.group,
                difficulty = info.difficulty,
                tier = info.tier,
                to = portal.portalTo,
            });

            //We remove it so portals cannot spawn in the same spot and overlap with each other
            for (int i = 0; i < this.spawnPoints.Length; i++)
            {
                var point = this.spawnPoints[i];
                // Positions are matched axis by axis within 0.001 rather than by exact equality,
                // and only the first match is removed.
                if (Math.Abs(point.worldPosition.x - spawnPoint.worldPosition.x) < 0.001 &&
                    Math.Abs(point.worldPosition.y - spawnPoint.worldPosition.y) < 0.001 &&
                    Math.Abs(point.worldPosition.z - spawnPoint.worldPosition.z) < 0.001)
                {
                    // RemoveAt shifts the later entries down, which does not affect this loop
                    // because it stops right after. The list is the manager's own, so the removal
                    // stays in effect after the job.
                    this.spawnPoints.RemoveAt(i);
                    break;
                }
            }

            return true;
        }


        /// <summary>
        /// Clears the list, then rolls one PortalInfo per layout portal with the same rules and
        /// group sharing as CreateConnectionInfo, so portal i lines up with entry i.
        /// </summary>
        private static void PopulatePortalInfoList(RegionManager regionManager, NativeList<PortalInfo> portalInfo)
        {
            portalInfo.Clear();
            var processedGroups = new NativeList<int>(Allocator.Temp);

            foreach (var portal in regionManager.layoutPortals)
            {
                portalInfo.Add(new PortalInfo
                {
                    group = portal.group,
                    difficulty = regionManager.translator.random.NextInt(portal.difficulty.x, portal.difficulty.y),
                    shouldSpawnGuard = regionManager.translator.random.NextFloat(0f, 0.999f) < portal.guardChance,
                    shouldSpawn = regionManager.translator.random.NextFloat(0f, 0.999f) <= portal.spawnChance,
                    tier = portal.guardTier
                });
            }


            // Example: groups 4, 4, 0 rolling shouldSpawn false, true, true end up false, false,
            // true, so neither group-4 portal is placed while the group-0 entry keeps its own
            // roll.
            for (int i = 0; i < portalInfo.Length; i++)
            {
                var currentInfo = portalInfo[i];

                // Check if the group has already been processed; group 0 is no group and keeps
                // each entry's own rolls
                if (currentInfo.group != 0 && !processedGroups.Contains(currentInfo.group))
                {
                    // Update all infos within the same group
                    for (int j = 0; j < portalInfo.Length; j++)
                    {
                        var infoToUpdate = portalInfo[j];
                        if (infoToUpdate.group == currentInfo.group)
                        {
                            infoToUpdate.difficulty = currentInfo.difficulty;
                            infoToUpdate.shouldSpawnGuard = currentInfo.shouldSpawnGuard;
                            infoToUpdate.shouldSpawn = currentInfo.shouldSpawn;
                            infoToUpdate.tier = currentInfo.tier;
                            portalInfo[j] = infoToUpdate;
                        }
                    }

                    // Mark the group as processed
                    processedGroups.Add(currentInfo.group);
                }
            }

            processedGroups.Dispose();
        }
    }
}
