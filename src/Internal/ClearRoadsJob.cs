/*
 * Burst job that upgrades roads near each region's origin. For every area within its region's
 * clear-roads distance, each neighbor connection whose road type is ordered at or above Muddy
 * becomes Clear. Schedule runs it synchronously and returns the step label.
 */
using Fennelia.Collections;
using Fennelia.MapGenerator;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using static Unity.Mathematics.math;

namespace Fennelia.MapGenerator.Internal {
	[BurstCompile]
	internal struct ClearRoadsJob : IJob {
		private NativeArray<RegionArea> areas;
		private NativeList<Region> regions;

		public static string Schedule(RegionManager regionManager) {
			var job = new ClearRoadsJob {
				areas = regionManager.areas,
				regions = regionManager.regions
			};

			var jobHandle = job.Schedule();
			jobHandle.Complete();

			return "Clear roads";
		}

		public void Execute() {
			for(var i = 0; i < areas.Length; i++) {
				var item = areas[i];
				var clearRoadsDistance = GetRegionClearRoadsDistance(item.region);
				if(clearRoadsDistance <= 0) {
					continue;
				}

				// Areas farther out than the distance keep their roads; e.g. a distance of 3
				// clears an area at 2.5 but not one at 3.5.
				if(item.distanceFromRegionOrigin > clearRoadsDistance) {
					areas[i] = item;
					continue;
				}

				for(var j = 0; j < item.neighbors.count; j++) {
					var neighbor = item.neighbors[j];
					if(neighbor.RoadType == null || neighbor.RoadType.Value < RoadType.Muddy) {
						continue;
					}

					neighbor.RoadType = RoadType.Clear;
					item.neighbors[j] = neighbor;
				}

				// item is a copy, so the edited neighbors persist only once it is written back to
				// the array.
				areas[i] = item;
			}
		}

		/// <summary>
		/// Linear search by id; a region missing from the list yields 0, which makes Execute skip
		/// all its areas.
		/// </summary>
		private float GetRegionClearRoadsDistance(int regionId) {
			for(var i = 0; i < regions.Length; i++) {
				var item = regions[i];
				if(item.id != regionId) {
					continue;
				}

				return item.clearRoadsDistance;
			}

			return 0;
		}
	}
}
