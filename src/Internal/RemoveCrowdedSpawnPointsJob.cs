/*
 * Thins out spawn points in three passes that share the job's lists. First, each area's points are
 * shuffled and kept greedily: the first remaining point survives, and every later one whose
 * squared distance to it is below minDistance is dropped; the survivors go into
 * selectedSpawnPoints. Second, the survivors are shuffled again, may have two entries swapped, and
 * a similar greedy pass writes them back to spawnPoints, this time dropping only points of the
 * same region. Last, points too near the origin of a player's starting region or a large-center
 * region are removed.
 */
using Fennelia.Collections;
using Fennelia.Grid;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal;

[BurstCompile]
internal struct RemoveCrowdedSpawnPointsJob : IJob
{
	private NativeList<Region> regions;

	private NativeList<RegionSpawnPoint> spawnPoints;

	private Translator translator;

	private NativeList<RegionSpawnPoint> tempAreaList;

	private NativeList<RegionSpawnPoint> selectedSpawnPoints;

	private int areaLength;

	private RemoveCrowdedSpawnPointsSettings settings;

	/// <summary>
	/// Allocates the two scratch lists, runs the job to completion, then frees them. The returned
	/// string labels the step.
	/// </summary>
	public static string Schedule(RegionManager regionManager, MapGeneratorSettings settings)
	{
		NativeList<RegionSpawnPoint> tempAreaList = new NativeList<RegionSpawnPoint>(Allocator.TempJob);
		NativeList<RegionSpawnPoint> selectedSpawnPoints = new NativeList<RegionSpawnPoint>(Allocator.TempJob);
		RemoveCrowdedSpawnPointsJob job = new RemoveCrowdedSpawnPointsJob
		{
			regions = regionManager.regions,
			spawnPoints = regionManager.spawnPoints,
			translator = regionManager.translator,
			tempAreaList = tempAreaList,
			areaLength = regionManager.areas.Length,
			selectedSpawnPoints = selectedSpawnPoints,
			settings = settings.removeCrowdedSpawnPoints
		};
		job.Schedule().Complete();
		tempAreaList.Dispose();
		selectedSpawnPoints.Dispose();
		return "Remove crowded spawn points";
	}

	public void Execute()
	{
		// Areas are handled one at a time through tempAreaList, which each call clears first.
		for (int i = 0; i < areaLength; i++)
		{
			CleanupAreaSpawns((ushort)i);
		}
		CleanupRegionSpawns();
		CleanupOriginSpawns();
	}

	private void CleanupAreaSpawns(ushort index)
	{
		tempAreaList.Clear();
		// Every area scans the whole spawn point list, so the cost grows with areas times points.
		for (int i = 0; i < spawnPoints.Length; i++)
		{
			RegionSpawnPoint regionSpawnPoint = spawnPoints[i];
			if (regionSpawnPoint.area == index)
			{
				tempAreaList.Add(in regionSpawnPoint);
			}
		}
		CreateAreaRandomInnerConnectionsJob.ShuffleArray(tempAreaList.AsArray(), translator.random);
		while (tempAreaList.Length > 0)
		{
			RegionSpawnPoint keptSpawnPoint = tempAreaList[0];
			selectedSpawnPoints.Add(in keptSpawnPoint);
			tempAreaList.RemoveAt(0);
			int candidate = 0;
			// Removing at candidate without advancing keeps the index on the next unchecked entry.
			while (candidate < tempAreaList.Length)
			{
				// The squared distance is compared with minDistance as given, so for example
				// minDistance 4 drops points within 2 world units.
				if (math.distancesq(tempAreaList[candidate].worldPosition, keptSpawnPoint.worldPosition) < settings.minDistance)
				{
					tempAreaList.RemoveAt(candidate);
				}
				else
				{
					candidate++;
				}
			}
		}
	}

	private void CleanupRegionSpawns()
	{
		CreateAreaRandomInnerConnectionsJob.ShuffleArray(selectedSpawnPoints.AsArray(), translator.random);
		spawnPoints.Clear();
		// Skips open and road-side points and those facing Up or Right. For the first point that
		// remains, it finds any other such point and swaps the two. The break after a swap means
		// at most one swap happens per run.
		for (int i = 0; i < selectedSpawnPoints.Length; i++)
		{
			RegionSpawnPoint regionSpawnPoint = selectedSpawnPoints[i];
			if (regionSpawnPoint.regionLocation == RegionLocation.OutInTheOpen || regionSpawnPoint.regionLocation == RegionLocation.NearRoad)
			{
				continue;
			}
			if (regionSpawnPoint.direction == Direction.Up || regionSpawnPoint.direction == Direction.Right)
			{
				continue;
			}
			int swapIndex = -1;
			for (int j = 0; j < selectedSpawnPoints.Length; j++)
			{
				if (j == i)
				{
					continue;
				}
				RegionSpawnPoint other = selectedSpawnPoints[j];
				if (other.regionLocation == RegionLocation.OutInTheOpen || other.regionLocation == RegionLocation.NearRoad)
				{
					continue;
				}
				if (other.direction == Direction.Up || other.direction == Direction.Right)
				{
					continue;
				}
				swapIndex = j;
				break;
			}
			if (swapIndex != -1)
			{
				RegionSpawnPoint swapped = selectedSpawnPoints[swapIndex];
				RegionSpawnPoint current = selectedSpawnPoints[i];
				selectedSpawnPoints[i] = swapped;
				selectedSpawnPoints[swapIndex] = current;
				break;
			}
		}
		while (selectedSpawnPoints.Length > 0)
		{
			RegionSpawnPoint keptSpawnPoint = selectedSpawnPoints[0];
			spawnPoints.Add(in keptSpawnPoint);
			selectedSpawnPoints.RemoveAt(0);
			int k = 0;
			while (k < selectedSpawnPoints.Length)
			{
				RegionSpawnPoint otherSpawnPoint = selectedSpawnPoints[k];
				float distance = math.distancesq(otherSpawnPoint.worldPosition, keptSpawnPoint.worldPosition);
				// Only points of the same region block each other here, so points from different
				// regions may end up closer than minDistance.
				if (otherSpawnPoint.region == keptSpawnPoint.region && distance < settings.minDistance)
				{
					selectedSpawnPoints.RemoveAt(k);
				}
				else
				{
					k++;
				}
			}
		}
	}

	private void CleanupOriginSpawns()
	{
		int i = 0;
		while (i < spawnPoints.Length)
		{
			RegionSpawnPoint spawnPoint = spawnPoints[i];
			// If a spawn point's region id is not found, the loop stops and the later points are
			// kept without checks.
			if (!ConnectRegionsJob.TryGetRegion(regions, spawnPoint.region, out Region region, out int _))
			{
				break;
			}
			// A point is dropped if either center rule applies. Removing leaves i in place so the
			// shifted-in entry is checked next.
			if (IsToCloseToPlayerRegionCenters(region, spawnPoint) || IsToCloseToLargeRegionCenters(region, spawnPoint))
			{
				spawnPoints.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
	}

	private bool IsToCloseToPlayerRegionCenters(Region region, RegionSpawnPoint spawnPoint)
	{
		if (!region.belongsToPlayer)
		{
			return false;
		}
		return spawnPoint.distanceFromRegionOrigin < settings.playerRegionCenterMinDistance;
	}

	private bool IsToCloseToLargeRegionCenters(Region region, RegionSpawnPoint spawnPoint)
	{
		// Only regions flagged with a large center area use the largeAreaRegionCenterMinDistance
		// threshold.
		if (!region.largeCenterArea)
		{
			return false;
		}
		return spawnPoint.distanceFromRegionOrigin < settings.largeAreaRegionCenterMinDistance;
	}
}
