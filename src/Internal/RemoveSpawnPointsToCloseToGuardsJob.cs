/*
 * Removes every spawn point within settings.minDistance, measured as plain Euclidean distance, of
 * any guard, checking each point against all guards. The index advances only when a point is kept,
 * because RemoveAt shifts later entries down.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal;

[BurstCompile]
internal struct RemoveSpawnPointsToCloseToGuardsJob : IJob
{
	private NativeList<RegionGuard> guards;

	private NativeList<RegionSpawnPoint> spawnPoints;

	private RemoveSpawnPointsToCloseToGuardsSettings settings;

	public static string Schedule(RegionManager regionManager, MapGeneratorSettings settings)
	{
		RemoveSpawnPointsToCloseToGuardsJob job = new RemoveSpawnPointsToCloseToGuardsJob
		{
			guards = regionManager.guards,
			spawnPoints = regionManager.spawnPoints,
			settings = settings.removeSpawnPointsToCloseToGuards
		};
		job.Schedule().Complete();
		return "Remove spawn points too close to guards";
	}

	public void Execute()
	{
		int i = 0;
		while (i < spawnPoints.Length)
		{
			if (IsToCloseToGuard(spawnPoints[i].worldPosition))
			{
				spawnPoints.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
	}

	private bool IsToCloseToGuard(float3 pos)
	{
		for (int i = 0; i < guards.Length; i++)
		{
			// Strict less-than: a point exactly at minDistance is kept.
			if (math.distance(pos, guards[i].worldPosition) < settings.minDistance)
			{
				return true;
			}
		}
		return false;
	}
}
