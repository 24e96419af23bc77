/*
 * Burst job that draws a debug view of the map into a NativeMesh in a fixed order: region centers,
 * area cells colored by owner, guards, spawn points, then region edges. Each area cell is drawn as
 * a triangle fan around its center. Each of its neighbor links adds a short connection stub and,
 * where a road exists, a road line. Depth offsets passed to the mesh helpers separate overlapping
 * layers. Colors come from RegionRendererColors, and magenta marks any unhandled player id or
 * location.
 */
using Fennelia.Collections;
using Fennelia.Grid;
using Fennelia.MapGenerator.Utilities;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.MapGenerator.Internal;

[BurstCompile]
internal struct RegionRenderer : IJob
{
	public Translator translator;

	[ReadOnly]
	public NativeList<Region> regions;

	[ReadOnly]
	public NativeList<RegionGuard> guards;

	[ReadOnly]
	public NativeList<RegionSpawnPoint> spawnPoints;

	[ReadOnly]
	public NativeArray<RegionArea> areas;

	[ReadOnly]
	public NativeArray<RegionEdge> edges;

	public NativeMesh mesh;

	public RegionRendererColors colors;

	public void Execute()
	{
		for (int i = 0; i < regions.Length; i++)
		{
			DrawRegion(regions[i]);
		}
		for (ushort areaIndex = 0; areaIndex < areas.Length; areaIndex++)
		{
			DrawArea(areaIndex);
		}
		for (int j = 0; j < guards.Length; j++)
		{
			DrawGuard(guards[j]);
		}
		for (int k = 0; k < spawnPoints.Length; k++)
		{
			DrawSpawnPoint(spawnPoints[k]);
		}
		for (int l = 0; l < edges.Length; l++)
		{
			DrawEdge(edges[l]);
		}
	}

	/// <summary>
	/// Linear search by id. An unknown id, such as 0 for an unassigned area, returns
	/// default(Region), whose player is 0.
	/// </summary>
	private Region GetRegion(int id)
	{
		for (int i = 0; i < regions.Length; i++)
		{
			Region result = regions[i];
			if (result.id == id)
			{
				return result;
			}
		}
		return default(Region);
	}

	private void DrawRegion(Region region)
	{
		float3 position = translator.PointToWorld(CoordinateUtils.IndexToPoint(region.origin, translator.size.x).ToFloat2(), 0);
		mesh.DrawCircle(position, colors.regionCenter, 0.3f, 0.05f, 16);
	}

	private void DrawArea(ushort index)
	{
		byte2 point = CoordinateUtils.IndexToPoint(index, translator.size.x);
		// Skips indices whose grid point falls outside the map.
		if (!translator.IsWithinMap(point.ToInt2()))
		{
			return;
		}
		float3 position = translator.PointToWorld(point.ToFloat2(), 0);
		RegionArea regionArea = areas[index];
		Color color = GetColor(GetRegion(regionArea.region).player, regionArea.region, colors);
		float3 normal = new float3(0f, 1f, 0f);
		// One triangle per pair of adjacent corners, with the modulo wrapping the last corner back
		// to the first. lerp with t = 1 yields the corner itself.
		for (int i = 0; i < translator.cornerCount; i++)
		{
			float3 worldSpaceCorner = translator.GetWorldSpaceCorner(i);
			float3 nextWorldSpaceCorner = translator.GetWorldSpaceCorner((i + 1) % translator.cornerCount);
			float3 cornerPosition = position + worldSpaceCorner;
			float3 nextCornerPosition = position + nextWorldSpaceCorner;
			mesh.AddTriangle(position, normal, float4.zero, color, math.lerp(position, cornerPosition, 1f), normal, float4.zero, color, math.lerp(position, nextCornerPosition, 1f), normal, float4.zero, color);
		}
		for (int j = 0; j < regionArea.neighbors.count; j++)
		{
			DrawConnection(index, regionArea.neighbors[j], 0.05f, 0.02f);
			DrawRoad(index, regionArea.neighbors[j], 0.15f, 0.01f);
		}
	}

	private void DrawConnection(ushort area, RegionAreaNeighbor neighbor, float thickness, float depthOffset)
	{
		// Links whose connection is the enum's zero value are not drawn.
		if (neighbor.connection == default(RegionLocation))
		{
			return;
		}
		float3 from = translator.PointToWorld(CoordinateUtils.IndexToPoint(area, translator.size.x).ToFloat2(), 0);
		float3 to = translator.PointToWorld(CoordinateUtils.IndexToPoint(neighbor.areaIndex, translator.size.x).ToFloat2(), 0);
		// Both ends are pulled toward each other, leaving only a short stub across the shared
		// border. For centers at x = 0 and x = 1, the line runs from 0.46 to 0.54.
		float3 insetFrom = math.lerp(from, to, 0.46f);
		float3 insetTo = math.lerp(to, from, 0.46f);
		from = insetFrom;
		to = insetTo;
		Color locationColor = GetLocationColor(neighbor.connection);
		// Area-edge links are drawn 25% thinner and with a 0.001 smaller depth offset than other
		// location kinds.
		thickness *= ((neighbor.connection == RegionLocation.NearAreaEdge) ? 0.75f : 1f);
		depthOffset -= ((neighbor.connection == RegionLocation.NearAreaEdge) ? 0.001f : 0f);
		mesh.DrawLineBetween(from, to, locationColor, thickness, depthOffset);
	}

	private void DrawRoad(ushort area, RegionAreaNeighbor neighbor, float thickness, float depthOffset)
	{
		if (!neighbor.RoadType.HasValue)
		{
			return;
		}
		float3 from = translator.PointToWorld(CoordinateUtils.IndexToPoint(area, translator.size.x).ToFloat2(), 0);
		float3 to = translator.PointToWorld(CoordinateUtils.IndexToPoint(neighbor.areaIndex, translator.size.x).ToFloat2(), 0);
		// This is a lifted nullable comparison. Roads at or above Path keep full thickness, and
		// lower road types get a third of it (0.15 becomes 0.0495) with a 0.001 smaller depth
		// offset.
		thickness *= ((neighbor.RoadType >= RoadType.Path) ? 1f : 0.33f);
		depthOffset -= ((neighbor.RoadType >= RoadType.Path) ? 0f : 0.001f);
		mesh.DrawLineBetween(from, to, colors.roads, thickness, depthOffset);
	}

	public static Color GetColor(int playerId, int regionId, RegionRendererColors colors)
	{
		if (regionId == 0)
		{
			return colors.background;
		}
		if (playerId == 0)
		{
			// Neutral regions get a blend by id. Color.Lerp clamps t, so for example region 13
			// gives t = 0.5, ids up to 8 get neutralStart and ids from 18 get neutralEnd.
			float t = (regionId - 8) / 10f;
			return Color.Lerp(colors.neutralStart, colors.neutralEnd, t);
		}
		return playerId switch
		{
			1 => colors.player1, 
			2 => colors.player2, 
			3 => colors.player3, 
			4 => colors.player4, 
			5 => colors.player5, 
			6 => colors.player6, 
			7 => colors.player7, 
			8 => colors.player8, 
			_ => Color.magenta, 
		};
	}

	private void DrawGuard(RegionGuard guard)
	{
		// A road-colored circle and a smaller guard-colored one at the same position form an
		// outlined marker.
		mesh.DrawCircle(guard.worldPosition, colors.roads, 0.25f, 0.02f, 12);
		mesh.DrawCircle(guard.worldPosition, colors.guards, 0.17f, 0.021f, 12);
	}

	private void DrawSpawnPoint(RegionSpawnPoint spawnPoint)
	{
		Color locationColor = GetLocationColor(spawnPoint.regionLocation);
		// Corner spawn points are darkened by multiplying with gray.
		if (spawnPoint.areaLocation == AreaLocation.Corner)
		{
			locationColor *= Color.gray;
		}
		mesh.DrawCircle(spawnPoint.worldPosition, locationColor, 0.075f, 0.08f, 8);
	}

	private void DrawEdge(RegionEdge edge)
	{
		// Region edges get half the thickness of the other edge kinds (0.05 against 0.1).
		float thickness = ((edge.type == RegionLocation.NearRegionEdge) ? 0.05f : 0.1f);
		mesh.DrawLineBetween(edge.worldPositionFrom, edge.worldPositionTo, GetLocationColor(edge.type), thickness, 0.01f);
	}

	private Color GetLocationColor(RegionLocation location)
	{
		return location switch
		{
			RegionLocation.NearMapEdge => colors.mapEdge, 
			RegionLocation.NearRegionEdge => colors.regionEdge, 
			RegionLocation.NearAreaEdge => colors.areaEdge, 
			RegionLocation.OutInTheOpen => colors.spawnPointInner, 
			RegionLocation.NearRoad => colors.spawnPointRoad, 
			_ => Color.magenta, 
		};
	}
}
