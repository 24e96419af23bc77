/*
 * Resets every entry of the area grid to an unassigned state: region 0, no edges, zero distance, a
 * fresh random seed and its world position at height 0. Each area then gets one neighbor link per
 * translator neighbor direction, each starting as OutInTheOpen with no road.
 */
using Fennelia.Collections;
using Fennelia.Grid;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal;

[BurstCompile]
internal struct SetupRegionAreasJob : IJob
{
	public NativeArray<RegionArea> areas;

	public Translator translator;

	public static string Schedule(RegionManager regionManager)
	{
		SetupRegionAreasJob job = new SetupRegionAreasJob
		{
			areas = regionManager.areas,
			translator = regionManager.translator
		};
		job.Schedule().Complete();
		return string.Empty;
	}

	public void Execute()
	{
		for (ushort index = 0; index < areas.Length; index++)
		{
			areas[index] = SetupArea(index, areas[index]);
		}
	}

	private RegionArea SetupArea(ushort index, RegionArea area)
	{
		int2 point = CoordinateUtils.IndexToPoint(index, translator.size.x).ToInt2();
		area.region = 0;
		area.neighbors.Clear();
		area.edgeCount = 0;
		area.distanceFromRegionOrigin = 0f;
		// NextInt's upper bound is exclusive, so seeds run from 0 to 65534.
		area.seed = (ushort)translator.random.NextInt(0, ushort.MaxValue);
		area.worldPosition = translator.PointToWorld((float2)point, 0);
		for (int i = 0; i < translator.neighborCount; i++)
		{
			int2 neighbor = translator.GetNeighbor(point, i);
			area.neighbors.AddLast(new RegionAreaNeighbor
			{
				areaIndex = CoordinateUtils.PointToIndex(neighbor.x, neighbor.y, translator.size.x),
				connection = RegionLocation.OutInTheOpen
			});
		}
		return area;
	}
}
