/*
 * Holds the tile-level output of a generation run in persistent native containers: a region id and
 * a road per tile, plus lists of origins, guards, item and portal spawn points and edges. Reset
 * reuses the containers across runs, and only Dispose frees them. Render turns the tiles into
 * Unity meshes in chunks by running one ResultRenderer job per chunk over a shared NativeMesh
 * buffer.
 */
using System;
using Fennelia.Collections;
using Fennelia.Grid;
using Fennelia.MapGenerator.Internal;
using Fennelia.MapGenerator.Utilities;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;
using Mesh = UnityEngine.Mesh;

namespace Fennelia.MapGenerator {
	public class MapGeneratorResult : IDisposable {
		private readonly RegionRendererColors _rendererColors;
		public Translator translator;
		public NativeArray<int> tileRegions;
		public NativeList<Origin> origins;
		public NativeList<Guard> guards;
		public NativeList<ItemSpawnPoint> itemSpawnPoints;
		public NativeList<Edge> edges;
		public NativeArray<Road> roads;
		public NativeList<PortalSpawnPoint> portalSpawnPoints;

		/// <summary>
		/// Tiles per rendered mesh chunk.
		/// </summary>
		private const int divider = 1024;

		public MapGeneratorResult(int2 actualSize, int2 wantedSize, uint seed, RegionRendererColors rendererColors) {
			_rendererColors = rendererColors;
			// The tile count sizes both per-tile arrays; e.g. a 140 by 140 map gives 19600
			// entries.
			var count = wantedSize.x * wantedSize.y;
			translator = new Translator {
				size = wantedSize,
				type = TranslatorType.FlatTopped,
				random = new Unity.Mathematics.Random(seed == 0 ? 1u : seed)
			};
			tileRegions = new NativeArray<int>(count, Allocator.Persistent);
			origins = new NativeList<Origin>(Allocator.Persistent);
			guards = new NativeList<Guard>(Allocator.Persistent);
			itemSpawnPoints = new NativeList<ItemSpawnPoint>(Allocator.Persistent);
			edges = new NativeList<Edge>(Allocator.Persistent);
			roads = new NativeArray<Road>(count, Allocator.Persistent);
			portalSpawnPoints = new NativeList<PortalSpawnPoint>(Allocator.Persistent);
		}

		public void Dispose() {
			tileRegions.Dispose();
			origins.Dispose();
			guards.Dispose();
			itemSpawnPoints.Dispose();
			portalSpawnPoints.Dispose();
			edges.Dispose();
			roads.Dispose();
		}

		public Mesh[] Render() {
			var nativeMesh = new NativeMesh(ushort.MaxValue, Allocator.Persistent, 1);

			// Ceiling division; e.g. 2500 tiles give three chunks covering 0–1024, 1024–2048 and
			// 2048–2500, with the last end clamped by min.
			var meshCount = (int)ceil(tileRegions.Length / (float)divider);
			var meshes = new Mesh[meshCount];
			for(var i = 0; i < meshCount; i++) {
				var indexStart = (ushort)(divider * i);
				var indexEnd = min(divider * (i + 1), tileRegions.Length);

				var job = new ResultRenderer {
					translator = translator,
					tileRegions = tileRegions,
					origins = origins,
					guards = guards,
					itemSpawnPoints = itemSpawnPoints,
					edges = edges,
					roads = roads,
					mesh = nativeMesh,
					colors = _rendererColors,
					startIndex = indexStart,
					endIndex = indexEnd,
					portalSpawnPoints = portalSpawnPoints
				};

				var jobHandle = job.Schedule();
				// Completing the job before FillMesh ensures it has finished writing nativeMesh.
				jobHandle.Complete();

				var mesh = new Mesh();
				nativeMesh.FillMesh(mesh);
				mesh.RecalculateBounds();
				meshes[i] = mesh;
				// All chunks share the buffer, so it is emptied before the next job writes into
				// it.
				nativeMesh.Clear();
			}

			nativeMesh.Dispose();
			return meshes;
		}

		/// <summary>
		/// Clears every container in place rather than reallocating it, keeping its size, then
		/// reseeds the translator's random.
		/// </summary>
		public void Reset(uint seed) {
			for(var i = 0; i < tileRegions.Length; i++) {
				tileRegions[i] = default;
			}

			origins.Clear();
			guards.Clear();
			itemSpawnPoints.Clear();
			portalSpawnPoints.Clear();
			edges.Clear();

			for(var i = 0; i < roads.Length; i++) {
				roads[i] = default;
			}

			// Random takes no seed of 0.
			translator.random = new Unity.Mathematics.Random(seed == 0 ? 1u : seed);
		}

		public int2 size => translator.size;

		/// <summary>
		/// Looks up the tile's region, then returns the player of the first origin in that region,
		/// or 0 when no origin matches.
		/// </summary>
		public byte GetPlayerAt(int2 point) {
			var index = CoordinateUtils.PointToIndex(point.x, point.y, translator.size.x);
			var regionId = tileRegions[index];
			for(var i = 0; i < origins.Length; i++) {
				if(origins[i].region != regionId) {
					continue;
				}

				return origins[i].player;
			}

			return 0;
		}
	}
}
