/*
 * Drives map generation as a fixed sequence of 30 numbered steps. Each step schedules one job
 * against a shared RegionManager or copies its data into the MapGeneratorResult. GenerateStep
 * advances one step and reports a progress fraction through OnProgress. Generate repeats it once
 * per coroutine frame until step 29 marks completion. A further call runs step 30, which resets
 * both objects with a seed taken from the region manager's random state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fennelia.Collections;
using Fennelia.Grid;
using Fennelia.MapGenerator.Internal;
using Unity.Mathematics;
using static Unity.Mathematics.math;
using Object = System.Object;

namespace Fennelia.MapGenerator {
	public class RandomMapGenerator : System.IDisposable {
		private readonly MapGeneratorSettings _settings;
		public Action<MapGeneratorProgress> OnProgress;
		private readonly RegionManager _regionManager;
		public readonly MapGeneratorResult Result;
		public Translator translator => _regionManager.translator;
		/// <summary>
		/// Tile width of one area; the constructor overwrites the default of 7.
		/// </summary>
		private float AreaSizeInTiles { get; } = 7;
		private const int _totalSteps = 30;
		private int _currentStep;
		private bool _isComplete;

		public RandomMapGenerator(uint seed, byte size, int areaSizeInTiles, MapGeneratorLayout layout, RegionRendererColors colors, MapGeneratorSettings settings, int[] gameMode) {
			_settings = settings;
			AreaSizeInTiles = areaSizeInTiles;
			// The region grid size is the map size in areas; e.g. size 140 with areas of 7 tiles
			// gives 20.
			_regionManager = new RegionManager((byte)round(size / AreaSizeInTiles), seed, areaSizeInTiles, layout, colors, new NativeCollection8<int>(gameMode));
			// Needs _regionManager already built, since GetActualMapSize reads its translator.
			Result = new MapGeneratorResult(GetActualMapSize(), new int2(size, size), seed, colors);

			// Reset also schedules SetupRegionAreasJob, so this runs before step 1.
			Reset(seed);
		}

		public IEnumerator Generate() {
			while(!_isComplete) {
				GenerateStep();
				yield return null;
			}
		}

		public void GenerateStep() {
			_currentStep++;
			var message = PerformStep(_currentStep);
			// Progress is the step over 30; e.g. step 15 reports 0.5.
			OnProgress?.Invoke(new MapGeneratorProgress {
				message = message,
				progress = _currentStep / (float)_totalSteps
			});
		}

		/// <summary>
		/// Each index maps to exactly one step. ConnectRegionsJob runs twice, before and after
		/// GrowRegionsJob, with its flag true and then false. Indices outside 1 to 30 do no work
		/// and return an empty message.
		/// </summary>
		private string PerformStep(int index) {
			switch(index) {
			case 1:
				return CreateRegionCentersJob.Schedule(_regionManager);
			case 2:
				return RandomizePlayerPositions.Schedule(_regionManager);
			case 3:
				return ConnectRegionsJob.Schedule(_regionManager, true);
			case 4:
				return GrowRegionsJob.Schedule(_regionManager, _settings);
			case 5:
				return ConnectRegionsJob.Schedule(_regionManager, false);
			case 6:
				return NormalizeAreaDistanceFromOrigin.Schedule(_regionManager);
			case 7:
				return CreateDefaultAreaConnectionsJob.Schedule(_regionManager);
			case 8:
				return CreateAreaRandomInnerConnectionsJob.Schedule(_regionManager, _settings);
			case 9:
				return ClearRoadsJob.Schedule(_regionManager);
			case 10:
				return CreateGuardsJob.Schedule(_regionManager);
			case 11:
				return FindRegionNeighborDirectionsJob.Schedule(_regionManager);
			case 12:
				return CreateSpawnPointsAtEdgesJob.Schedule(_regionManager, _settings);
			case 13:
				return CreateSpawnPointsAtCornersJob.Schedule(_regionManager, _settings);
			case 14:
				return CreateSpawnPointsAtCenterJob.Schedule(_regionManager);
			case 15:
				return CreateSpawnPointsOnRoadsJob.Schedule(_regionManager, _settings);
			case 16:
				return RemoveSpawnPointsToCloseToGuardsJob.Schedule(_regionManager, _settings);
			case 17:
				return RemoveCrowdedSpawnPointsJob.Schedule(_regionManager, _settings);
			case 18:
				return SetSoftBlockedSpawnPointsJob.Schedule(_regionManager);
			case 19:
				return CreatePortalSpawnPointsJob.Schedule(_regionManager);
			case 20:
                return CreateRegionEdges.Schedule(_regionManager);
            case 21:
                return Internal.Jobs.CreateTilesFromRegionsAreasJob.Schedule(_regionManager, Result);
			case 22:
				return Internal.Jobs.CopyOriginsJob.Schedule(_regionManager, Result);
			case 23:
				return Internal.Jobs.CopyGuardsJob.Schedule(_regionManager, Result);
			case 24:
				return Internal.Jobs.CopyEdgesJob.Schedule(_regionManager, Result, _settings);
			case 25:
				return Internal.Jobs.CreateRoadsJob.Schedule(_regionManager, Result);
			case 26:
				return Internal.Jobs.CleanupRoadsJob.Schedule(Result);
			case 27:
				return Internal.Jobs.CopyItemSpawnPointsJob.Schedule(_regionManager, Result);
			case 28:
				return Internal.Jobs.CopyPortalSpawnPointsJob.Schedule(_regionManager, Result);
			case 29:
				return Complete();
			case 30:
				// Uses the region manager's current random state as the new seed, so the next
				// run's seed derives from this run rather than from the constructor seed.
				return Reset(_regionManager.translator.random.state);
			default:
				return string.Empty;
			}
		}

		private string Complete() {
			_isComplete = true;
			return "Complete";
		}

		/// <summary>
		/// Returns _currentStep to 0 and clears completion, so the next GenerateStep performs step
		/// 1 again.
		/// </summary>
		private string Reset(uint seed) {
			_regionManager.Reset(seed);
			Result.Reset(seed);
			_currentStep = 0;
			_isComplete = false;

			SetupRegionAreasJob.Schedule(_regionManager);

			return $"Seed: {seed}";
		}

		public void Dispose() {
			_regionManager.Dispose();
			Result.Dispose();
		}

		public IEnumerable<UnityEngine.Mesh> GetCurrentMeshes() {
			if(_regionManager == null) {
				return null;
			}

			// From step 21 on, once the copy steps fill it, the tile result is rendered; before that
			// the region manager draws its own mesh.
			if(_currentStep >= 21) {
				return Result.Render();
			}

			var mesh = new UnityEngine.Mesh();
			_regionManager.Render(mesh);
			mesh.RecalculateBounds();
			return new[] { mesh };
		}

		/// <summary>
		/// Converts the far corner cell of the region grid to world space, scales it by the area
		/// size in tiles, and floors x and z into an int2.
		/// </summary>
		public int2 GetActualMapSize() {
			var point = _regionManager.translator.PointToWorld(new float2(_regionManager.translator.size.x - 1, _regionManager.translator.size.y - 1));
			
			point *= AreaSizeInTiles;
            return new int2((int)floor(point.x), (int)floor(point.z));
        }
	}
}
