/*
 * Owns the persistent native containers that the map generator's jobs share: regions, guards,
 * spawn points, edges, connection info, portal spawn points, a size-by-size area grid, and native
 * copies of the layout's nodes, connections and portals. Jobs such as SetupRegionAreasJob and
 * RemoveCrowdedSpawnPointsJob take these containers, fill or prune them, and complete before
 * returning. That makes the manager the single owner, and Dispose must run once after all of them.
 * Reset clears the lists and reseeds the translator's random between runs. Render draws the
 * current state into a Unity Mesh.
 */
using System;
using Fennelia.Collections;
using Fennelia.Grid;
using Fennelia.MapGenerator.Utilities;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.MapGenerator.Internal;

internal class RegionManager : IDisposable
{
	private readonly int _areaSizeInTiles;

	private readonly RegionRendererColors _colors;

	/// <summary>
	/// Stored but not disposed here; freeing it is left to whoever passed it in.
	/// </summary>
	public readonly NativeCollection8<int> gameMode;

	public bool randomizePlayerPositions;

	public NativeList<Region> regions;

	public NativeList<RegionGuard> guards;

	public NativeList<RegionSpawnPoint> spawnPoints;

	public NativeList<RegionEdge> edges;

	public NativeArray<RegionArea> areas;

	public Translator translator;

	public NativeArray<MapGeneratorLayoutNode> layoutNodes;

	public NativeArray<MapGeneratorLayoutConnection> layoutConnections;

	public NativeArray<MapGeneratorLayoutPortal> layoutPortals;

	public NativeList<ConnectionInfo> connectionInfo;

	public NativeList<RegionPortalSpawnPoint> portalSpawnPoints;

	public RegionManager(byte size, uint seed, int areaSizeInTiles, MapGeneratorLayout layout, RegionRendererColors colors, NativeCollection8<int> gameMode)
	{
		_areaSizeInTiles = areaSizeInTiles;
		_colors = colors;
		randomizePlayerPositions = layout.randomizePlayerPositions;
		regions = new NativeList<Region>(Allocator.Persistent);
		guards = new NativeList<RegionGuard>(Allocator.Persistent);
		spawnPoints = new NativeList<RegionSpawnPoint>(Allocator.Persistent);
		edges = new NativeList<RegionEdge>(Allocator.Persistent);
		// One RegionArea per grid cell. size is a byte, so there are at most 255*255 = 65025
		// entries, which fits the ushort area indices the jobs loop with.
		areas = new NativeArray<RegionArea>(size * size, Allocator.Persistent);
		connectionInfo = new NativeList<ConnectionInfo>(Allocator.Persistent);
		portalSpawnPoints = new NativeList<RegionPortalSpawnPoint>(Allocator.Persistent);
		translator = new Translator
		{
			type = TranslatorType.Flat,
			size = new int2(size, size),
			// Random takes no seed of 0; Reset picks the real seed before any draw.
			random = new Unity.Mathematics.Random(seed == 0 ? 1u : seed)
		};
		this.gameMode = gameMode;
		// Copies the managed layout arrays into persistent native arrays so Burst jobs can read
		// them.
		CreateNativeLayoutNodes(layout, size);
		CreateNativeLayoutConnections(layout, size);
		CreateNativePortals(layout, size);
	}

	private void CreateNativeLayoutNodes(MapGeneratorLayout layout, byte size)
	{
		layoutNodes = new NativeArray<MapGeneratorLayoutNode>(layout.nodes.Length, Allocator.Persistent);
		for (int i = 0; i < layout.nodes.Length; i++)
		{
			layoutNodes[i] = layout.nodes[i];
		}
	}

	private void CreateNativeLayoutConnections(MapGeneratorLayout layout, byte size)
	{
		layoutConnections = new NativeArray<MapGeneratorLayoutConnection>(layout.connections.Length, Allocator.Persistent);
		for (int i = 0; i < layout.connections.Length; i++)
		{
			layoutConnections[i] = layout.connections[i];
		}
	}

	private void CreateNativePortals(MapGeneratorLayout layout, byte size)
	{
		layoutPortals = new NativeArray<MapGeneratorLayoutPortal>(layout.portals.Length, Allocator.Persistent);
		for (int i = 0; i < layout.portals.Length; i++)
		{
			layoutPortals[i] = layout.portals[i];
		}
	}

	public void Dispose()
	{
		// Frees every persistent container allocated in the constructor; gameMode is left to its
		// owner.
		regions.Dispose();
		guards.Dispose();
		spawnPoints.Dispose();
		edges.Dispose();
		areas.Dispose();
		connectionInfo.Dispose();
		layoutNodes.Dispose();
		layoutConnections.Dispose();
		portalSpawnPoints.Dispose();
		layoutPortals.Dispose();
	}

	public void Render(Mesh toMesh)
	{
		NativeMesh nativeMesh = new NativeMesh(ushort.MaxValue, Allocator.TempJob, _areaSizeInTiles);
		RegionRenderer renderer = new RegionRenderer
		{
			translator = translator,
			regions = regions,
			guards = guards,
			spawnPoints = spawnPoints,
			edges = edges.AsArray(),
			areas = areas,
			mesh = nativeMesh,
			colors = _colors
		};
		// The job is completed synchronously before FillMesh reads the native mesh, which is then
		// disposed because it was allocated as TempJob.
		renderer.Schedule().Complete();
		nativeMesh.FillMesh(toMesh);
		nativeMesh.Dispose();
	}

	public void Reset(uint seed)
	{
		// The area grid is not cleared here because its length is fixed and SetupRegionAreasJob
		// rewrites every entry.
		regions.Clear();
		guards.Clear();
		spawnPoints.Clear();
		edges.Clear();
		portalSpawnPoints.Clear();
		connectionInfo.Clear();
		// Seed 0 means pick one from the clock. Millisecond is 0 to 999, so only 1000 seeds are
		// possible, none of them 0, which Random does not take.
		seed = ((seed == 0) ? ((uint)((DateTime.Now.Millisecond + 1) * 100000)) : seed);
		Debug.Log($"Reset using seed: {seed}");
		translator.random = new Unity.Mathematics.Random(seed);
	}

	public static RegionType GetRegionType(MapGeneratorLayoutNode node)
	{
		// math.length never returns a negative value, so this test amounts to a zero fill vector
		// marking a single-area region.
		if (math.length(node.fill) <= 0f)
		{
			return RegionType.Single;
		}
		return RegionType.Default;
	}

	public static RegionType GetRegionType(MapGeneratorLayoutNodeChild node)
	{
		// A child node counts as single only if it also lacks a large center area.
		if (math.length(node.fill) <= 0f && !node.largeCenterArea)
		{
			return RegionType.Single;
		}
		return RegionType.Default;
	}
}
