/*
 * Tries to give each layout node an origin area on the grid, and gives player and large-centre
 * regions a ring of surrounding areas as well. Schedule runs the job to completion before it
 * returns, then frees the two scratch lists. Execute first settles each nonzero group's spawn roll
 * and game mode, then walks the layout in order and creates regions for the nodes that pass the
 * game-mode filter. Each placed region is appended to the shared regions list and stamps its id
 * into the shared areas array. Large regions are also kept in largeRegions, so later placements in
 * the same run keep their distance from them.
 */
using Fennelia.Collections;
using Fennelia.Grid;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal
{   
    [BurstCompile]
    internal struct CreateRegionCentersJob : IJob
    {   
        // Output:
        // IN
        private NativeList<Region> regions;
        /// <summary>
        /// Areas are shared with RegionManager; a claimed area gets its owner's region id and its
        /// distance from the origin, and later jobs read both.
        /// </summary>
        private NativeArray<RegionArea> areas;

        // INTERNALS
        private NativeList<Region> largeRegions;
        /// <summary>
        /// Holds the groups whose spawn roll has already been made and copied to every member;
        /// group 0 is never added.
        /// </summary>
        private NativeList<int> syncedGroups;

        // INPUT:
        // IN
        private NativeArray<MapGeneratorLayoutNode> layout;
        /// <summary>
        /// Provides the grid size, the coordinate conversions and the random generator. Every roll
        /// in this job draws from its random state in sequence, so adding, removing or reordering
        /// rolls changes every later result.
        /// </summary>
        private Translator translator;
        /// <summary>
        /// Holds the active game modes; IsIncludedInCollection treats negative slots as empty.
        /// </summary>
        private NativeCollection8<int> gameMode;
        
        /// <summary>
        /// The job finishes before this returns, so the scratch lists can be disposed straight
        /// away; the returned text names the step.
        /// </summary>
        public static string Schedule(RegionManager regionManager)
        {
            var syncedGroups = new NativeList<int>(Allocator.TempJob);
            CreateRegionCentersJob job = new CreateRegionCentersJob
            {
                regions = regionManager.regions,
                areas =  regionManager.areas,
                layout = regionManager.layoutNodes,
                translator = regionManager.translator,
                largeRegions = new NativeList<Region>(Allocator.Persistent),
                syncedGroups = syncedGroups,
                gameMode = regionManager.gameMode
            };
            JobHandle handle = job.Schedule();
            
            handle.Complete();
            
            syncedGroups.Dispose();
            job.largeRegions.Dispose();
            
            return "Create regions centers";
        }

        /// <summary>
        /// SyncNodes must run first because it can overwrite a node's gameMode with its group
        /// leader's value, and the filter below reads the synced value.
        /// </summary>
        public void Execute()
        {
            SyncNodes();
            
            for (var i = 0; i < layout.Length; i++)
            {
                if (IsIncludedInCollection(layout[i].gameMode, gameMode)) CreateRegionFromNode(layout[i]);
            }
        }

        /// <summary>
        /// Returns true as soon as one non-negative value appears in both collections. For example,
        /// {2, -1, ...} against {0, 2, ...} matches on 2, while a collection whose slots are all
        /// negative never matches.
        /// </summary>
        public static bool IsIncludedInCollection(NativeCollection8<int> collectionA, NativeCollection8<int> collectionB)
        {
            for (int i = 0; i < 8; i++)
            {
                int a = collectionA[i];
                if (a >= 0)
                {
                    for (int ii = 0; ii < 8; ii++)
                    {
                        int b = collectionB[ii];
                        if (b >= 0)
                        {
                            if (a == b) return true;   
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// For each nonzero group, the first node met in layout order rolls shouldSpawn, and its
        /// result and gameMode are copied to every other member, so a group spawns all together or
        /// not at all. Group 0 is never recorded, so each such node keeps its own roll. The roll
        /// draws from [0, 0.999), so a spawnChance of 0.999 or more always passes.
        /// </summary>
        private void SyncNodes()
        {
            for (int i = 0; i < layout.Length; i++)
            {
                MapGeneratorLayoutNode node = layout[i];
                if (!syncedGroups.Contains(node.group))
                {
                    node.shouldSpawn = translator.random.NextFloat(0f, 0.999f) <= node.spawnChance;
                    layout[i] = node;
                    if (node.group != 0)
                    {
                        for (int ii = 0; ii < layout.Length; ii++)
                        {
                            MapGeneratorLayoutNode otherNode = layout[ii];
                            // The id test skips the leader itself, whose value was already written
                            // above.
                            if (otherNode.id != node.id && otherNode.group == node.group)
                            {
                                otherNode.shouldSpawn = node.shouldSpawn;
                                otherNode.gameMode = node.gameMode;
                                layout[ii] = otherNode;
                            }
                        }
                        syncedGroups.Add(node.group);
                    }
                }
            }
        }

        /// <summary>
        /// Nodes that failed their spawn roll are skipped. Up to eight random spots inside the
        /// node's minPoint–maxPoint box are tried, two draws per try; if none gives a usable area,
        /// the node gets no region. Player nodes and largeCenterArea nodes both use the wider edge
        /// margin and the spacing check against large regions.
        /// </summary>
        private void CreateRegionFromNode(MapGeneratorLayoutNode node)
        {
            if (!node.shouldSpawn) return;
            
            ushort areaIndex = 0;
            int2 areaPoint = int2.zero;

            //find area and make sure its not bumping into a large area
            bool foundArea = false;
            for (int i = 0; i < 8; i++)
            {
                float randX = translator.random.NextFloat(node.minPoint.x, node.maxPoint.x);
                float randY = translator.random.NextFloat(node.minPoint.y, node.maxPoint.y);

                if (TryFindClosestFreePoint(randX, randY, node.player > 0 || node.largeCenterArea, out areaIndex, out areaPoint))
                {
                    foundArea = true;
                    break;
                }
            }
            if (!foundArea) return;

            //update the area as the origin of this region
            RegionArea area = areas[areaIndex];
            // The origin is claimed at distance 0 right away, so later nodes in this run see it as
            // taken.
            area.region = node.id;
            area.distanceFromRegionOrigin = 0;
            areas[areaIndex] = area;
            
            //create the region
            NativeCollection32<ushort> areaIndices = new NativeCollection32<ushort>();
            areaIndices.AddLast(areaIndex);
            // wantedAreaCount is a share of the whole map drawn from the node's fill range: a draw
            // of 0.05 on 400 areas asks for 20 areas. The product is cast to byte.
            Region region = new Region()
            {
                id = node.id,
                origin = areaIndex,
                worldOrigin = translator.PointToWorld(areaPoint),
                areas = areaIndices,
                wantedAreaCount = (byte)(translator.random.NextFloat(node.fill.x, node.fill.y) * areas.Length),
                player = node.player,
                isStartingRegion =  node.player > 0,
                group = node.group,
                type = RegionManager.GetRegionType(node),
                largeCenterArea = node.largeCenterArea,
                clearRoadsDistance = node.clearRoads,
                difficultyModifier = node.difficultyModifier,
                isChild = false
            };
            regions.Add(region);

            //if region is large area, also keep a reference for easy lookup
            if (node.largeCenterArea || node.player > 0) largeRegions.Add(region);
            
            // The region was just appended, so regions.Length - 1 is its index.
            CreateStartingAreaForRegion(regions.Length - 1);
        }

        /// <summary>
        /// Only regions with belongsToPlayer or largeCenterArea grow here. Each on-map neighbour of
        /// the origin that no region owns is claimed, and an area that another region already owns
        /// stays with that region. The region is copied into a local and written back at the end,
        /// so the new area indices are stored in the list.
        /// </summary>
        private void CreateStartingAreaForRegion(int regionIndex)
        {
            Region region = regions[regionIndex];
            if (!region.belongsToPlayer && !region.largeCenterArea) return;
            
            // The origin index is turned back into grid coordinates so the code can step to its
            // neighbours.
            int2 area = CoordinateUtils.IndexToPoint(region.origin, translator.size.x).ToInt2();
            for (int i = 0; i < translator.neighborCount; i++)
            {
                // 0 = NE, 1 = SE, 2 = SW, 3 = NW, 4 = N, 5 = S
                int2 neighborPoint = translator.GetNeighbor(area, i);
                if (translator.IsWithinMap(neighborPoint))
                {
                    ushort index = CoordinateUtils.PointToIndex(neighborPoint.x, neighborPoint.y, translator.size.x);
                    // A region value of zero or below counts as unowned.
                    if (areas[index].region <= 0)
                    {
                        RegionArea neighborArea = areas[index];
                        neighborArea.region = region.id;
                        neighborArea.distanceFromRegionOrigin = RegionJobUtils.GetAreaDistanceFromRegion(neighborArea, region);
                        areas[index] = neighborArea;
                        
                        region.areas.AddLast(index);
                    }
                }
            }

            regions[regionIndex] = region;
        }

        /// <summary>
        /// x and y are fractions of the map size. The point is clamped away from the edges, with a
        /// margin of 2 for large regions and 1 otherwise, and odd rows lose one more column on the
        /// right. On a 20×20 map with a large region, y stays in 2..17, and x stays in 2..17 on
        /// even rows and 2..16 on odd rows. If that area fails the check, the diagonal neighbours
        /// are tried in order, each clamped the same way, and the first that passes replaces point.
        /// </summary>
        private bool TryFindClosestFreePoint(float x, float y, bool largeArea, out ushort index, out int2 point)
        {
            //find point closest to the wanted point
            point = translator.WorldToPoint(new float3(x * translator.size.x, 0, y * translator.size.y));
            
            //move regions away from edges
            point.y--; //this one is for oddq offset
            int distFromEdge = largeArea ? 2 : 1;
            point.y = math.clamp(point.y, distFromEdge, translator.size.y - (distFromEdge + 1));
            int oddqOffset = point.y % 2 == 0 ? 0 : 1;
            point.x = math.clamp(point.x, distFromEdge, translator.size.x - (distFromEdge + 1 + oddqOffset));
            
            index = CoordinateUtils.PointToIndex(point.x, point.y, translator.size.x);
            if (IsMinDistanceFromLargeArea(point, index, largeArea)) return true;
            
            //if point is not free to use, find neighbor closest to that point
            for (int i = 0; i < translator.diagonalNeighborCount; i++)
            {
                // The neighbour is taken from the already clamped point and then clamped again, so
                // near the margin it can land back on an area that was already tested.
                int2 neighborPoint = translator.GetDiagonalNeighbor(point, i);
                
                //move regions away from edges
                neighborPoint.y = math.clamp(neighborPoint.y, distFromEdge, translator.size.y - (distFromEdge + 1));
                oddqOffset = neighborPoint.y % 2 == 0 ? 0 : 1;
                neighborPoint.x = math.clamp(neighborPoint.x, distFromEdge, translator.size.x - (distFromEdge + 1 + oddqOffset));
                
                index = CoordinateUtils.PointToIndex(neighborPoint.x, neighborPoint.y, translator.size.x);
                if (IsMinDistanceFromLargeArea(neighborPoint, index, largeArea))
                {
                    point = neighborPoint;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An area that a region owns is never accepted. A normal region on an unowned area is
        /// accepted without the spacing check; a large one must be at least 2 grid units from every
        /// large region origin.
        /// </summary>
        private bool IsMinDistanceFromLargeArea(int2 point, ushort index, bool largeArea)
        {
            if (areas[index].region != 0) return false;
            if (!largeArea) return true;
            
            foreach (Region region in largeRegions)
            {
                int2 largeAreaPoint = translator.WorldToPoint(region.worldOrigin);
                // The distance is measured in raw grid coordinates: (5,5) against (6,6) is about
                // 1.41 and is rejected, while (5,5) against (7,5) is exactly 2 and passes.
                if (math.distance((float2)point, (float2)largeAreaPoint) < 2) return false;
            }

            return true;
        }
    }
}
