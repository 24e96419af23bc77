/*
 * Builds a preview mesh of a generated map. Each job instance draws the tiles in [startIndex,
 * endIndex) as flat polygons coloured from their region's player and id, with a raised road
 * overlay. The instance whose startIndex is 0 also draws markers for origins, guards, item and
 * portal spawn points, and edges. Markers are lifted by small y offsets so they render above the
 * tiles.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Fennelia.Collections;
using Fennelia.Grid;
using Fennelia.MapGenerator.Utilities;

namespace Fennelia.MapGenerator.Internal {

    [BurstCompile]
    public struct ResultRenderer : IJob {

        public Translator translator;
        public NativeArray<int> tileRegions;
        public NativeArray<Origin> origins;
        public NativeArray<Guard> guards;
        public NativeArray<ItemSpawnPoint> itemSpawnPoints;
        public NativeList<Edge> edges;
        public NativeArray<Road> roads;
        public NativeMesh mesh;
        public RegionRendererColors colors;

        public NativeList<PortalSpawnPoint> portalSpawnPoints;

        public ushort startIndex;
        public int endIndex;

        /// <summary>
        /// Tile indices are ushort, so tiles up to index 65535 can be drawn; endIndex is exclusive
        /// and may be 65536.
        /// </summary>
        public void Execute() {
            for (int i = startIndex; i < endIndex; i++) {
                DrawTile(i);
            }

            // Markers are drawn only by the chunk starting at 0, so splitting the tiles over
            // several jobs does not draw them twice.
            if (startIndex == 0) {
                for (int i = 0; i < origins.Length; i++) {
                    DrawOrigin(i);
                }

                for (int i = 0; i < guards.Length; i++) {
                    DrawGuard(i);
                }

                for (int i = 0; i < itemSpawnPoints.Length; i++) {
                    DrawItemSpawnPoint(itemSpawnPoints[i]);
                }

                for (int i = 0; i < edges.Length; i++) {
                    DrawEdge(edges[i]);
                }

                for (int i = 0; i < portalSpawnPoints.Length; i++) {
                    DrawPortalSpawnPoint(portalSpawnPoints[i]);
                }
            }
        }

        /// <summary>
        /// Linear search by region id; the first match is returned. A missing id gives a default
        /// Origin, whose player value is then passed to GetColor.
        /// </summary>
        private Origin GetOrigin(int regionId) {

            for (int i = 0; i < origins.Length; i++) {
                Origin origin = origins[i];
                if (origin.region == regionId) {
                    return origin;
                }
            }

            return default(Origin);
        }

        private void DrawTile(int index) {

            int regionId = tileRegions[index];
            Origin origin = GetOrigin(regionId);
            int2 point = CoordinateUtils.IndexToPoint(index, translator.size.x).ToInt2();
            Color color = RegionRenderer.GetColor(origin.player, regionId, colors);

            DrawTile(point, color);

            Road road = roads[index];
            // Only Path and higher road types get the overlay, lifted 0.14 above the tile.
            if (road.type.HasValue && road.type >= RoadType.Path) {
                DrawTile(point, colors.roads, 0.14f);
            }
        }

        private void DrawOrigin(int index) {
            Origin item = origins[index];
            // Heights stack the layers: edges 0.1, origins 0.12, roads 0.14, spawn points 0.15 and
            // guards 0.2, all above the tile at 0.
            DrawTile(item.point, colors.regionCenter, 0.12f);
        }

        private void DrawGuard(int index) {
            Guard item = guards[index];
            DrawTile(item.point, colors.guards, 0.2f);
        }

        private void DrawItemSpawnPoint(ItemSpawnPoint sp) {

            // Crowded points get one colour regardless of direction; the others are coloured by
            // direction.
            if (sp.isCrowded) {
                DrawTile(sp.point, colors.crowdedSpawnPoints, 0.15f);
            } else {
                DrawTile(sp.point, GetDirectionColor(sp.direction), 0.15f);
            }
        }

        private void DrawPortalSpawnPoint(PortalSpawnPoint sp) {
            DrawTile(sp.point, colors.portalSpawnPoints, 0.15f);
        }

        private void DrawEdge(Edge edge) {
            DrawTile(edge.point, Color.black, 0.1f);
        }

        /// <summary>
        /// Builds a fan of triangles from the centre, one per corner, joining corner a to the next
        /// and wrapping at the last; a six-corner tile gives six triangles. lerp with factor 1
        /// yields the corner itself, and all vertices face straight up with zero uv.
        /// </summary>
        private void DrawTile(int2 point, Color color, float offset = 0f) {
            float3 center = translator.PointToWorld(point);
            center.y += offset;
            float3 normal = new float3(0, 1f, 0);
            float4 uv = float4.zero;
            for (int a = 0; a < translator.cornerCount; a++) {
                float3 cornerA = center + translator.GetWorldSpaceCorner(a);
                float3 cornerB = center + translator.GetWorldSpaceCorner((a + 1) % translator.cornerCount);
                mesh.AddTriangle(
                    center, normal, uv, color,
                    math.lerp(center, cornerA, 1), normal, uv, color,
                    math.lerp(center, cornerB, 1), normal, uv, color
                );
            }
        }

        /// <summary>
        /// Any location not listed falls to the default case and shows magenta.
        /// </summary>
        private Color GetLocationColor(RegionLocation location) {
            switch (location) {
                default: return Color.magenta;
                case RegionLocation.NearMapEdge: return colors.mapEdge;
                case RegionLocation.NearRegionEdge: return colors.regionEdge;
                case RegionLocation.NearAreaEdge: return colors.areaEdge;
                case RegionLocation.OutInTheOpen: return colors.spawnPointInner;
                case RegionLocation.NearRoad: return colors.spawnPointRoad;
            }
        }

        /// <summary>
        /// Maps each direction to a fixed colour; an unlisted value shows magenta.
        /// </summary>
        private Color GetDirectionColor(Direction direction) {
            switch (direction) {
                default: return Color.magenta;
                case Direction.Down: return Color.blue;
                case Direction.Up: return Color.white;
                case Direction.Left: return Color.yellow;
                case Direction.Right: return Color.cyan;
            }
        }
    }
}
