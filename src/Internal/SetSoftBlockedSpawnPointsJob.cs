/*
 * Flags spawn points as soft blocked, without removing any, when they lie within a band of
 * distance from one particular neighbor area's world position. For each area assigned to a region,
 * it looks for the first hex direction whose flag in regionHexDirectionNeighbors is set while
 * HexUtils.DirectionHaveAdjacentNeighbor reports no adjacent neighbor. Only that one direction
 * goes into tempNeighborIndex. The area's spawn points are then tested against that neighbor.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal;

[BurstCompile]
internal struct SetSoftBlockedSpawnPointsJob : IJob
{
	private NativeArray<RegionArea> areas;

	private NativeList<RegionSpawnPoint> spawnPoints;

	private NativeList<int> tempNeighborIndex;

	public static string Schedule(RegionManager regionManager)
	{
		NativeList<int> tempNeighborIndex = new NativeList<int>(Allocator.TempJob);
		SetSoftBlockedSpawnPointsJob job = new SetSoftBlockedSpawnPointsJob
		{
			areas = regionManager.areas,
			spawnPoints = regionManager.spawnPoints,
			tempNeighborIndex = tempNeighborIndex
		};
		job.Schedule().Complete();
		tempNeighborIndex.Dispose();
		return "Set soft blocked spawn points";
	}

	public void Execute()
	{
		for (ushort areaIndex = 0; areaIndex < areas.Length; areaIndex++)
		{
			FindCrowdedSpawnPoints(areaIndex);
			// Cleared after each area so a direction never carries over to the next one.
			tempNeighborIndex.Clear();
		}
	}

	private void FindCrowdedSpawnPoints(ushort areaIndex)
	{
		RegionArea regionArea = areas[areaIndex];
		// Areas with region 0 are not assigned to a region and are skipped.
		if (regionArea.region == 0)
		{
			return;
		}
		bool hasLoneNeighbor = false;
		for (int i = 0; i < HexUtils.HexDirectionLength; i++)
		{
			if (regionArea.regionHexDirectionNeighbors[i] && !HexUtils.DirectionHaveAdjacentNeighbor((HexUtils.HexDirection)i, regionArea.regionHexDirectionNeighbors))
			{
				hasLoneNeighbor = true;
				tempNeighborIndex.Add(in i);
				break;
			}
		}
		if (!hasLoneNeighbor)
		{
			return;
		}
		for (int j = 0; j < spawnPoints.Length; j++)
		{
			RegionSpawnPoint regionSpawnPoint = spawnPoints[j];
			if (regionSpawnPoint.area != areaIndex)
			{
				continue;
			}
			bool isCrowded = false;
			foreach (int item in tempNeighborIndex)
			{
				// The hex direction index is used directly as an index into the area's neighbors
				// list.
				RegionAreaNeighbor regionAreaNeighbor = regionArea.neighbors[item];
				float3 worldPosition = areas[regionAreaNeighbor.areaIndex].worldPosition;
				float distance = math.distance(regionSpawnPoint.worldPosition, worldPosition);
				if (regionSpawnPoint.regionLocation == RegionLocation.NearRoad)
				{
					// Road-side points use a wider band, 0.2 to 2 units, than others, 0.6 to 1.1.
					// A distance of 1.5, for example, flags a road-side point but not an open one.
					if (distance > 0.2f && distance < 2f)
					{
						isCrowded = true;
						break;
					}
				}
				else if (distance > 0.6f && distance < 1.1f)
				{
					isCrowded = true;
					break;
				}
			}
			if (isCrowded)
			{
				// The struct is rebuilt with isSoftBlocked set, so any RegionSpawnPoint field not
				// listed here would reset to its default.
				spawnPoints[j] = new RegionSpawnPoint
				{
					worldPosition = regionSpawnPoint.worldPosition,
					regionLocation = regionSpawnPoint.regionLocation,
					direction = regionSpawnPoint.direction,
					areaLocation = regionSpawnPoint.areaLocation,
					region = regionSpawnPoint.region,
					distanceFromRegionOrigin = regionSpawnPoint.distanceFromRegionOrigin,
					seed = regionSpawnPoint.seed,
					area = regionSpawnPoint.area,
					isSoftBlocked = true,
					difficultyModifier = regionSpawnPoint.difficultyModifier
				};
			}
		}
	}
}
