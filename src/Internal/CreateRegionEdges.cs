/*
 * Builds the region edge list from the grid. For each owned area and each hex side, it records a
 * segment between two corners of the area where the side is not open, or where it opens onto a
 * different region that no wide layout connection joins. A side shared by two areas is recorded
 * once, by whichever area reaches it first in index order. Each recorded edge raises the area's
 * edgeCount, and the area is written back to the shared array.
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
    internal struct CreateRegionEdges : IJob
    {
        // In:
        [ReadOnly] private NativeArray<MapGeneratorLayoutConnection> connections;
        private NativeList<Region> regions;
        private NativeArray<RegionArea> areas;
        private NativeList<RegionEdge> edges;
        private NativeList<ConnectionInfo> connectionInfo;
        private Translator translator;

        /// <summary>
        /// The job completes before this returns; it writes straight into RegionManager's edges
        /// list and areas array.
        /// </summary>
        public static string Schedule(RegionManager regionManager)
        {
            CreateRegionEdges job = new CreateRegionEdges
            {
                connections = regionManager.layoutConnections,
                regions = regionManager.regions,
                areas = regionManager.areas,
                edges = regionManager.edges,
                translator =  regionManager.translator,
                connectionInfo = regionManager.connectionInfo,
            };
            JobHandle handle = job.Schedule();
            
            handle.Complete();
            return "Create region edges";
        }

        public void Execute()
        {
            //try to create edges
            for (ushort i = 0; i < areas.Length; i++)
            {
                TryFindEdgeForArea(i);
            }
        }
        
        /// <summary>
        /// A side is skipped when it is open into the same region, or when it faces a region joined
        /// by a wide connection, whatever the side's state. Every other side becomes an edge. It is
        /// typed NearRegionEdge if it opens into another region; otherwise it takes the side's own
        /// connection type.
        /// </summary>
        private void TryFindEdgeForArea(ushort areaIndex)
        {
            //start with open side of regions
            RegionArea area = areas[areaIndex];
            if (area.region == 0) return; //just to be sure
            if (!ConnectRegionsJob.TryGetRegion(regions, area.region, out Region region, out int _)) return;
            
            int2 areaPoint = CoordinateUtils.IndexToPoint(areaIndex, translator.size.x).ToInt2();
            for (int i = 0; i < HexUtils.HexDirectionLength; i++)
            {
                RegionAreaNeighbor areaNeighbor = area.neighbors[i];
                RegionArea neighborArea = areas[areaNeighbor.areaIndex];
                bool isEdge = neighborArea.region != area.region && areaNeighbor.connection.IsOpen();
                bool isWideConnection = neighborArea.region != area.region && IsWideConnection(area.region, neighborArea.region);
                if ((!isEdge && areaNeighbor.connection.IsOpen()) || isWideConnection) continue;
                if (HasEdge(areaIndex, areaNeighbor.areaIndex)) continue;

                RegionLocation type = isEdge ? RegionLocation.NearRegionEdge : areaNeighbor.connection;
                float3 areaWorldSpace = translator.PointToWorld(areaPoint);
                // Side i runs from corner i to corner i + 1, wrapping back to corner 0 after the
                // last corner.
                float3 cornerA = areaWorldSpace + translator.GetWorldSpaceCorner(i);
                float3 cornerB = areaWorldSpace + translator.GetWorldSpaceCorner((i + 1) % translator.cornerCount);

                // A NearAreaEdge side is kept only if regionHexDirectionNeighbors, filled by
                // FindRegionNeighborDirectionsJob, shows an adjacent same-region neighbour for
                // that direction.
                if (type == RegionLocation.NearAreaEdge && !HexUtils.DirectionHaveAdjacentNeighbor((HexUtils.HexDirection)i, area.regionHexDirectionNeighbors)) continue;
                
                // distanceFromRegionOrigin is measured from the side's midpoint to the region's
                // world origin and truncated to a byte, so 7.8 units is stored as 7.
                edges.Add(new RegionEdge()
                {
                    fromAreaIndex = areaIndex,
                    toAreaIndex = areaNeighbor.areaIndex,
                    type = type,
                    worldPositionFrom = cornerA,
                    worldPositionTo = cornerB,
                    distanceFromRegionOrigin = (byte)math.distance(math.lerp(cornerA, cornerB, 0.5f), region.worldOrigin),
                    seed = (ushort)translator.random.NextInt(0, ushort.MaxValue)
                });
                area.edgeCount++;
            }
            
            areas[areaIndex] = area;
        }

        /// <summary>
        /// connectionInfo is indexed in parallel with connections. Entries whose shouldSpawn is false
        /// are passed over.
        /// </summary>
        private bool IsWideConnection(int regionId, int neighborRegionId)
        {
            for (int i = 0; i < connections.Length; i++)
            {
                if (!connectionInfo[i].shouldSpawn) continue;
                MapGeneratorLayoutConnection connection = connections[i];
                // A pair matches in either order, and the first matching connection decides the
                // result.
                if ((connection.nodeFrom == regionId && connection.nodeTo == neighborRegionId) ||
                    (connection.nodeFrom == neighborRegionId && connection.nodeTo == regionId)) return connection.wide;
            }
            return false;
        }
        
        /// <summary>
        /// Scans every edge recorded so far, matching in either direction, so when the neighbour
        /// later visits the same side it finds the edge and adds no duplicate.
        /// </summary>
        private bool HasEdge(ushort fromAreaIndex, ushort toAreaIndex)
        {
            for (int j = 0; j < edges.Length; j++)
            {
                RegionEdge edge = edges[j];
                if (edge.toAreaIndex == toAreaIndex && edge.fromAreaIndex == fromAreaIndex) return true;
                if (edge.toAreaIndex == fromAreaIndex && edge.fromAreaIndex == toAreaIndex) return true;
            }

            return false;
        }
    }
}
