/*
 * Grows every region outward one free area at a time until it reaches its wanted size or runs out
 * of room. It also creates child regions from the layout once their parents reach set shares of
 * that size. Schedule rolls each child's random values before the job starts, runs the job
 * synchronously, then frees every scratch list. Execute runs rounds; in each round every region,
 * including children added mid-round, may claim one area picked at random from its better-scored
 * free neighbours. Room is tracked per group, and non-player regions can be made to wait while
 * player regions are still growing.
 */
using Fennelia.Collections;
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal {
[BurstCompile]
internal struct GrowRegionsJob : IJob {
    [ReadOnly] private NativeArray<MapGeneratorLayoutNode> layoutNodes;
    private NativeList<Region> regions;
    private NativeArray<RegionArea> areas;
    private Grid.Translator translator;
    /// <summary>
    /// Scratch list of free neighbouring areas for the region being handled; each
    /// CalculateGrowAreas call rebuilds it.
    /// </summary>
    private NativeList<GrowRegionsArea> growAreas;
    private LocationComparer comparer;
    /// <summary>
    /// Pre-rolled values for child nodes, looked up by id through TryGetChildNodeInfo.
    /// </summary>
    private NativeList<ChildNodeInfo> childNodeInfo;
    /// <summary>
    /// Candidate origins for the next child region; cleared at the start of every CreateChildRegion
    /// call.
    /// </summary>
    private NativeList<ushort> eligiblePoints;
    /// <summary>
    /// Fixed 128-slot buffer that translator.PointsInLine fills with a grid line.
    /// </summary>
    private NativeArray<int2> pointsInLine;
    /// <summary>
    /// Per-group canGrowMore flags; a group with no entry counts as able to grow.
    /// </summary>
    private NativeList<GroupGrowthInfo> growthInfo;
    private GrowRegionsSettings settings;
    private NativeCollection8<int> gameMode;
    private NativeList<ushort> prospectLargePoints;
    /// <summary>
    /// Ids already counted as finished, so numPlayerRegionsNotDoneGrowing drops only once per
    /// player region. Execute also adds every region that has no room at the start.
    /// </summary>
    private NativeList<int> playerRegionsDoneGrowing;

    /// <summary>
    /// Number of player regions still growing; while it is above zero, non-player regions wait if
    /// waitForPlayerRegionsToGrowFirst is set.
    /// </summary>
    private int numPlayerRegionsNotDoneGrowing;
    /// <summary>
    /// Number of growth rounds; the round loop rereads it, so raising it mid-run adds rounds.
    /// </summary>
    private int _maxGrowth;

    /// <summary>
    /// Every scratch collection is created here and disposed after the job completes, which happens
    /// before the method returns.
    /// </summary>
    public static string Schedule(RegionManager regionManager, MapGeneratorSettings settings) {
        NativeList<GrowRegionsArea> growAreas = new(Allocator.Persistent);
        NativeList<ushort> eligiblePoints = new(Allocator.Persistent);
        NativeArray<int2> pointsInLine = new(128, Allocator.Persistent);
        NativeList<GroupGrowthInfo> growthInfo = new(Allocator.Persistent);
        NativeList<ushort> prospectLargePoints = new(Allocator.Persistent);
        NativeList<int> playerRegionsDoneGrowing = new(Allocator.Persistent);

        // Child values are rolled here, outside the job, from the translator's random state.
        var childNodeInfo = CreateChildInfo(regionManager);

        GrowRegionsJob job = new() {
            layoutNodes = regionManager.layoutNodes,
            regions = regionManager.regions,
            areas = regionManager.areas,
            translator = regionManager.translator,
            growAreas = growAreas,
            comparer = new(),
            childNodeInfo = childNodeInfo,
            eligiblePoints = eligiblePoints,
            pointsInLine = pointsInLine,
            growthInfo = growthInfo,
            prospectLargePoints = prospectLargePoints,
            playerRegionsDoneGrowing = playerRegionsDoneGrowing,
            settings = settings.growRegions,
            gameMode = regionManager.gameMode,
        };
        job.Schedule().Complete();
        growAreas.Dispose();
        eligiblePoints.Dispose();
        pointsInLine.Dispose();
        childNodeInfo.Dispose();
        growthInfo.Dispose();
        prospectLargePoints.Dispose();
        playerRegionsDoneGrowing.Dispose();

        return "Grow regions";
    }

    /// <summary>
    /// Does a linear search by group and returns true when the group has no entry.
    /// </summary>
    private bool GetCanGrowMore(int group) {
        for(int i = 0; i < growthInfo.Length; i++) {
            GroupGrowthInfo info = growthInfo[i];
            if(info.group == group) {
                return info.canGrowMore;
            }
        }

        // Assume it can grow more
        return true;
    }

    /// <summary>
    /// Updates the group's flag in place, or appends a new entry when the group has none.
    /// </summary>
    private void SetCanGrowMore(int group, bool value) {
        for(int i = 0; i < growthInfo.Length; i++) {
            GroupGrowthInfo info = growthInfo[i];
            if(info.group == group) {
                info.canGrowMore = value;
                growthInfo[i] = info;
                return;
            }
        }

        growthInfo.Add(new GroupGrowthInfo {
            group = group,
            canGrowMore = value
        });
    }

    /// <summary>
    /// For every existing region that has a layout node, each of its children gets its own draws:
    /// birth share, difficulty and fill from their ranges, and guard and spawn rolls against
    /// chances over [0, 0.999). Then the first child met in each nonzero group passes its drawn
    /// values and gameMode to every other child of that group, so grouped children are born,
    /// guarded and sized alike. Children in group 0 keep their own draws.
    /// </summary>
    private static NativeList<ChildNodeInfo> CreateChildInfo(RegionManager regionManager) {
        NativeList<ChildNodeInfo> result = new(Allocator.Persistent);

        foreach(Region region in regionManager.regions) {
            if(TryGetNode(regionManager.layoutNodes, region.id, out var node)) {
                for(int i = 0; i < node.children.count; i++) {
                    var child = node.children[i];

                    result.Add(new ChildNodeInfo {
                        id = child.id,
                        group = child.group,

                        parentGrowthBeforeBirth = regionManager.translator.random.NextFloat(
                            child.parentGrowthBeforeBirth.x, child.parentGrowthBeforeBirth.y),
                        difficulty = regionManager.translator.random.NextInt(
                            child.difficulty.x, child.difficulty.y),
                        shouldSpawnGuard = regionManager.translator.random.NextFloat(0, 0.999f) <=
                            child.guardChance,
                        shouldSpawn = regionManager.translator.random.NextFloat(0, 0.999f) <=
                            child.spawnChance,
                        fill = regionManager.translator.random.NextFloat(
                            child.fill.x, child.fill.y),
                        guardTier = child.guardTier,
                        gameMode = child.gameMode
                    });
                }
            }
        }

        // Group distributed values
        List<int> distributedGroups = new();
        for(int i = 0; i < result.Length; i++) {
            var child = result[i];

            if(distributedGroups.Contains(child.group)) continue;
            if(child.group == 0) continue;

            for(int j = 0; j < result.Length; j++) {
                var childToAssign = result[j];

                // The id test skips the source child itself.
                if(childToAssign.id == child.id) continue;
                if(childToAssign.group != child.group) continue;

                childToAssign.parentGrowthBeforeBirth = child.parentGrowthBeforeBirth;
                childToAssign.difficulty = child.difficulty;
                childToAssign.shouldSpawnGuard = child.shouldSpawnGuard;
                childToAssign.shouldSpawn = child.shouldSpawn;
                childToAssign.fill = child.fill;
                childToAssign.gameMode = child.gameMode;
                result[j] = childToAssign;
            }

            distributedGroups.Add(child.group);
        }

        return result;
    }

    /// <summary>
    /// The first pass records the largest wantedAreaCount. Any region with no free neighbour at the
    /// start has its group marked done. Growth then runs that many rounds plus eight, and each
    /// round makes one GrowRegion call per region.
    /// </summary>
    public void Execute() {
        numPlayerRegionsNotDoneGrowing = 0;
        _maxGrowth = 0;
        for(int i = 0; i < regions.Length; i++) {
            Region region = regions[i];

            if(region.wantedAreaCount > _maxGrowth) {
                _maxGrowth = region.wantedAreaCount;
            }

            CalculateGrowAreas(region);
            if(growAreas.Length == 0) {
                SetCanGrowMore(region.group, false);
                // A player region not counted here is never counted off either.
                playerRegionsDoneGrowing.Add(region.id);
            }
            else {
                if(region.belongsToPlayer) {
                    numPlayerRegionsNotDoneGrowing++;
                }
            }
        }

        // For example, wanted sizes of 20 and 35 give 43 rounds before waits or children add more.
        _maxGrowth += 8;

        for(int i = 0; i < _maxGrowth; i++) {
            // regions.Length is reread each time, so children appended during this round are grown
            // in it too.
            for(int j = 0; j < regions.Length; j++) {
                GrowRegion(j);
            }
        }
    }

    /// <summary>
    /// Collects every unowned neighbour inside the play area of each area the region holds. Each is
    /// scored 255 minus three times its distance from the region origin minus its distance from the
    /// map centre, so areas near the origin, and to a lesser degree near the centre, rank higher.
    /// An origin distance of 2 and a centre distance of 10 give 255 - 6 - 10 = 239. A neighbour
    /// shared by two of the region's areas is added twice.
    /// </summary>
    private void CalculateGrowAreas(Region region) {
        var originPoint = CoordinateUtils.IndexToPoint(region.origin, translator.size.x).ToInt2();
        var mapCenter = new int2(translator.size.x / 2, translator.size.x / 2);

        growAreas.Clear();

        for(int i = 0; i < region.areas.count; i++) {
            var areaPoint = CoordinateUtils.IndexToPoint(region.areas[i], translator.size.x)
                .ToInt2();

            for(int n = 0; n < translator.neighborCount; n++) {
                var neighborPoint = translator.GetNeighbor(areaPoint, n);

                if(!translator.IsWithinMap(neighborPoint)) continue;
                if(!IsAreaIndexWithinPlayArea(neighborPoint)) continue;

                var neighborIndex = CoordinateUtils.PointToIndex(neighborPoint.x,
                    neighborPoint.y, translator.size.x);

                // A region value above zero means the area is already owned.
                if(areas[neighborIndex].region > 0) continue;

                float originDistance = translator.Distance(neighborPoint, originPoint) * 3;
                float centerDistance = translator.Distance(neighborPoint, mapCenter);

                growAreas.Add(new GrowRegionsArea {
                    index = neighborIndex,
                    score = (byte)(255 - (originDistance + centerDistance))
                });
            }
        }
    }

    /// <summary>
    /// A region stops once its group is marked done or it holds wantedAreaCount areas, and a player
    /// region is counted off the first time that is seen. Otherwise the region claims one free
    /// neighbour. Child births are checked both before and after the claim, so a child can appear
    /// as soon as the share is reached.
    /// </summary>
    private void GrowRegion(int regionIndexToGrow) {
        Region region = regions[regionIndexToGrow];

        bool canGrowMore = GetCanGrowMore(region.group);

        // When the group is marked done, progress counts as 1, so every remaining child can still
        // be born. Five of 20 wanted areas gives 0.25.
        float growthProgress =
            !canGrowMore ? 1 : math.clamp(region.areas.count / (float)region.wantedAreaCount, 0,
                1);

        // Region births occur *before* the region has grown to the given progress
        CheckIfRegionHasChildrenToBirth(region, growthProgress);

        // A player region is counted off once, the first time it is seen finished.
        if(!canGrowMore || region.areas.count >= region.wantedAreaCount) {
            // Finished growing
            if(region.belongsToPlayer && !playerRegionsDoneGrowing.Contains(region.id)) {
                playerRegionsDoneGrowing.Add(region.id);
                numPlayerRegionsNotDoneGrowing--;
            }

            return;
        }

        if(settings.waitForPlayerRegionsToGrowFirst && !region.belongsToPlayer &&
            numPlayerRegionsNotDoneGrowing > 0) {
            // We have to wait for the player regions to finish growing
            // in order for player regions to not be far away from each other
            UnityEngine.Debug.Log(string.Format(
                "wait for player regions to finish. {0} left.",
                numPlayerRegionsNotDoneGrowing));

            // Adding a round keeps the skipped turn from shortening the total.
            _maxGrowth++;
            return;
        }

        CalculateGrowAreas(region);
        if(growAreas.Length == 0) {
            // Having no free neighbour marks the whole group done, not just this region.
            SetCanGrowMore(region.group, false);
            return;
        }

        // LocationComparer puts the highest score first.
        growAreas.Sort(comparer);

        const float HIGH_PRIORITY_CHANCE = 0.5f;

        // Half the time the pick comes from every candidate; otherwise it comes only from the
        // best-scored few, at most the top eight and never the last one. With 20 candidates the
        // pick is from indices 0–19 or 0–7; with 5 candidates, from 0–4 or 0–3.
        int regionIndexMax =
            translator.random.NextFloat() < HIGH_PRIORITY_CHANCE ? growAreas.Length :
                math.min(8, growAreas.Length - 1);

        int index = translator.random.NextInt(0, regionIndexMax);
        GrowRegionsArea area = growAreas[index];
        RegionArea regionArea = areas[area.index];
        regionArea.region = region.id;
        regionArea.distanceFromRegionOrigin = RegionJobUtils.GetAreaDistanceFromRegion(regionArea, region);

        areas[area.index] = regionArea;

        region.areas.AddLast(area.index);
        // The updated region is written back so the new area is kept in the list.
        regions[regionIndexToGrow] = region;

        growthProgress =
            math.clamp(region.areas.count / (float)region.wantedAreaCount, 0, 1);

        // Region births occur *after* the region has grown to the given progress
        CheckIfRegionHasChildrenToBirth(region, growthProgress);

        if(!GetCanGrowMore(region.group)) {
            // Done growing
            if(region.belongsToPlayer && !playerRegionsDoneGrowing.Contains(region.id)) {
                playerRegionsDoneGrowing.Add(region.id);
                numPlayerRegionsNotDoneGrowing--;
            }
        }
    }

    /// <summary>
    /// Each layout child of the region is born at most once. A child is skipped if a region with
    /// its id already exists, if it has no pre-rolled info, if the parent's progress is below its
    /// birth share, or if its game mode does not match the active one. A child with a share of 0.3
    /// is born on the first call where progress reaches 0.3. A child whose spawn roll failed or
    /// that found no spot is tried again on later calls.
    /// </summary>
    private void CheckIfRegionHasChildrenToBirth(Region region, float growthProgress) {
        if(!TryGetNode(layoutNodes, region.id, out var layoutNode)) return;

        for(int i = 0; i < layoutNode.children.count; i++) {
            var child = layoutNode.children[i];

            if(DoesRegionExist(child.id)) continue;

            if(!TryGetChildNodeInfo(child.id, out var childNodeInfo)) continue;

            if(childNodeInfo.parentGrowthBeforeBirth > growthProgress) continue;

            if(!CreateRegionCentersJob.IsIncludedInCollection(childNodeInfo.gameMode,
                gameMode)) continue;

            CreateChildRegion(region, child, childNodeInfo);
        }
    }

    /// <summary>
    /// Points with both coordinates between 2 and size.x - 3 pass at once; with size.x 20 that
    /// range is 2 to 17. A point nearer the border passes only if every one of its neighbours is on
    /// the map.
    /// </summary>
    private bool IsAreaIndexWithinPlayArea(int2 point) {
        if(!translator.IsWithinMap(point)) {
            return false;
        }

        if(point.x > 1 && point.x < translator.size.x - 2 && point.y > 1 &&
            point.y < translator.size.x - 2) {

            return true;
        }

        for(int n = 0; n < translator.neighborCount; n++) {
            int2 neighborPoint = translator.GetNeighbor(point, n);
            if(!translator.IsWithinMap(neighborPoint)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Does a linear search by id; node is left at its default when nothing matches.
    /// </summary>
    private static bool TryGetNode(NativeArray<MapGeneratorLayoutNode> layoutNodes,
        int regionId, out MapGeneratorLayoutNode node) {

        for(int i = 0; i < layoutNodes.Length; i++) {
            node = layoutNodes[i];
            if(node.id == regionId) {
                return true;
            }
        }

        node = default;
        return false;
    }

    /// <summary>
    /// Does a linear search over every region, including children added earlier in this run.
    /// </summary>
    private bool DoesRegionExist(int id) {
        for(int j = 0; j < regions.Length; j++) {
            if(regions[j].id == id) {
                return true;
            }
        }

        return false;
    }

    private bool TryGetChildNodeInfo(int id, out ChildNodeInfo info) {
        for(int i = 0; i < childNodeInfo.Length; i++) {
            info = childNodeInfo[i];

            if(info.id == id) {
                return true;
            }
        }

        info = default;
        return false;
    }

    /// <summary>
    /// Works in two passes. First, every unowned area with a neighbour in the parent region
    /// contributes that neighbour's unowned, on-map neighbours, so the list holds free areas
    /// touching the parent, possibly more than once. Then each of those adds every neighbour that
    /// HasRoomForLargeCenterArea accepts. Repeated entries make an area more likely to be picked at
    /// random.
    /// </summary>
    private void FindEligiblePointsForLargeChildArea(Region region) {
        prospectLargePoints.Clear();

        // Find base areas
        for(ushort i = 0; i < areas.Length; i++) {
            RegionArea area = areas[i];

            if(area.region != 0) continue;

            var areaPoint = CoordinateUtils.IndexToPoint(i, translator.size.x)
                .ToInt2();

            for(int j = 0; j < area.neighbors.count; j++) {
                var neighbor = area.neighbors[j];

                var neighborArea = areas[neighbor.areaIndex];

                int2 neighborAreaPoint = translator.GetNeighbor(areaPoint, j);

                if(!translator.IsWithinMap(neighborAreaPoint)) continue;

                if(neighborArea.region != region.id) continue;

                for(int k = 0; k < neighborArea.neighbors.count; k++) {
                    ushort sectionIndex = neighborArea.neighbors[k].areaIndex;
                    var section = areas[sectionIndex];

                    int2 sectionPoint = CoordinateUtils
                        .IndexToPoint(sectionIndex, translator.size.x).ToInt2();

                    if(!translator.IsWithinMap(sectionPoint)) continue;
                    if(section.region != 0) continue;

                    prospectLargePoints.Add(sectionIndex);
                }
            }
        }

        // Now find in more detail
        for(int i = 0; i < prospectLargePoints.Length; i++) {
            ushort sectionIndex = prospectLargePoints[i];
            RegionArea section = areas[sectionIndex];

            for(int j = 0; j < section.neighbors.count; j++) {
                RegionAreaNeighbor sectionNeighbor = section.neighbors[j];

                if(!HasRoomForLargeCenterArea(sectionNeighbor.areaIndex)) {
                    continue;
                }

                eligiblePoints.Add(sectionNeighbor.areaIndex);
            }
        }
    }

    /// <summary>
    /// Accepts an unowned, on-map area only if none of its neighbours is owned and, for each
    /// direction, the points one and two steps out that way are on the map. This gives
    /// CreateChildRegion room to claim the centre together with all its neighbours.
    /// </summary>
    private bool HasRoomForLargeCenterArea(ushort areaIndex) {
        // Require the area index to have enough neighbors
        var area = areas[areaIndex];

        if(area.region > 0) return false;

        var areaPoint =
            CoordinateUtils.IndexToPoint(areaIndex, translator.size.x).ToInt2();

        if(!translator.IsWithinMap(areaPoint)) return false;

        for(int i = 0; i < area.neighbors.count; i++) {
            var neighbor = area.neighbors[i];
            var neighborArea = areas[neighbor.areaIndex];

            if(neighborArea.region > 0) {
                return false;
            }

            int2 neighborAreaPoint = translator.GetNeighbor(areaPoint, i);
            if(!translator.IsWithinMap(neighborAreaPoint)) {
                return false;
            }

            for(int j = 0; j < neighborArea.neighbors.count; j++) {
                var neighborOfNeighbor = area.neighbors[j];
                var neighborOfNeighborArea = areas[neighborOfNeighbor.areaIndex];

                if(neighborOfNeighborArea.region > 0) {
                    return false;
                }

                int2 neighborAreaOfNeighborAreaPoint =
                    translator.GetNeighbor(neighborAreaPoint, i);

                if(!translator.IsWithinMap(neighborAreaOfNeighborAreaPoint)) {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// A child whose spawn roll failed is not created. A normal child starts on a random unowned
    /// area that touches the parent and whose neighbour points are all on the map. A large child
    /// uses the large-area search and also claims every neighbour of its centre. The child's wanted
    /// size is added to the round count, and a player child joins the count of player regions still
    /// growing.
    /// </summary>
    private void CreateChildRegion(Region region,
        MapGeneratorLayoutNodeChild childNode,
        ChildNodeInfo childInfo) {

        if(!childInfo.shouldSpawn) return;

        eligiblePoints.Clear();

        if(childNode.largeCenterArea) {
            FindEligiblePointsForLargeChildArea(region);
        }
        else {
            // Find eligible indices
            for(ushort i = 0; i < areas.Length; i++) {
                RegionArea area = areas[i];

                if(area.region != 0) continue;

                var areaPoint = CoordinateUtils.IndexToPoint(i, translator.size.x)
                    .ToInt2();

                bool isEligible = true;
                bool hasNeighboringRegion = false;

                for(int j = 0; j < area.neighbors.count; j++) {
                    RegionAreaNeighbor neighbor = area.neighbors[j];
                    var neighborArea = areas[neighbor.areaIndex];

                    int2 neighborAreaPoint = translator.GetNeighbor(areaPoint, j);

                    if(!translator.IsWithinMap(neighborAreaPoint)) {
                        isEligible = false;
                        break;
                    }

                    if(neighborArea.region != region.id) continue;

                    hasNeighboringRegion = true;
                }

                if(!isEligible) continue;
                if(!hasNeighboringRegion) continue;

                eligiblePoints.Add(i);
            }
        }

        if(eligiblePoints.Length == 0) {
            return;
        }

        int indexOfIndexToSpawnNextTo =
            translator.random.NextInt(0, eligiblePoints.Length);

        ushort indexToSpawnAt = eligiblePoints[indexOfIndexToSpawnNextTo];
        eligiblePoints.RemoveAt(indexOfIndexToSpawnNextTo);

        var areasForRegion = new NativeCollection32<ushort>();
        areasForRegion.AddLast(indexToSpawnAt);

        var point = CoordinateUtils.IndexToPoint(indexToSpawnAt, translator.size.x).ToInt2();
        var worldPosition = translator.PointToWorld(point);

        bool hasPlayer = childNode.player != 0;

        // wantedAreaCount is the fill share of the whole map, so 0.05 of 400 areas is 20. A child
        // without its own player takes the parent's player, but isStartingRegion stays false.
        Region childRegion = new() {
            id = childNode.id,
            origin = indexToSpawnAt,
            worldOrigin = worldPosition,
            areas = areasForRegion,
            wantedAreaCount = (byte)(childInfo.fill * areas.Length),
            player = hasPlayer ? childNode.player : region.player,
            isStartingRegion = hasPlayer,
            group = childNode.group,
            type = RegionManager.GetRegionType(childNode),
            largeCenterArea = childNode.largeCenterArea,
            clearRoadsDistance = childNode.clearRoads,
            difficultyModifier = childNode.difficultyModifier,
            isChild = true,
        };

        var childCenterArea = areas[indexToSpawnAt];
        childCenterArea.region = childRegion.id;
        childCenterArea.distanceFromRegionOrigin = 0f;
        areas[indexToSpawnAt] = childCenterArea;

        if(childNode.largeCenterArea) {
            var indexArea = areas[indexToSpawnAt];

            // The neighbours are claimed without an ownership check because the large-area search
            // already required them to be free.
            for(int i = 0; i < indexArea.neighbors.count; i++) {
                var neighbor = indexArea.neighbors[i];

                areasForRegion.AddLast(neighbor.areaIndex);
                var neighborArea = areas[neighbor.areaIndex];
                neighborArea.region = childRegion.id;
                neighborArea.distanceFromRegionOrigin = RegionJobUtils.GetAreaDistanceFromRegion(neighborArea, childRegion);
                areas[neighbor.areaIndex] = neighborArea;
                childRegion.areas.AddLast(neighbor.areaIndex);
            }
        }

        regions.Add(childRegion);

        // The guard difficulty is passed only when the guard roll succeeded; otherwise it is 0.
        TryConnectChildWithParent(childRegion, region,
            childInfo.shouldSpawnGuard ? childInfo.difficulty : 0,
            childNode.road,
            childInfo.guardTier);

        // The child's wanted size is added to the round count so it has enough rounds to reach
        // that size.
        _maxGrowth += childRegion.wantedAreaCount;

        if(childRegion.belongsToPlayer) {
            numPlayerRegionsNotDoneGrowing++;
        }
    }

    /// <summary>
    /// Uses the first child area found next to a parent area. One road, carrying the guard
    /// difficulty, joins those two areas, and a second road joins that child area to the child's
    /// origin. If every point on the line from the parent-side area to the parent's origin belongs
    /// to the parent, roads are chained along the line and on to the origin; otherwise the line
    /// gets no roads. Returns false only when no child area borders the parent.
    /// </summary>
    private bool TryConnectChildWithParent(Region child,
        Region parent, int difficulty, int road, GuardTier tier) {

        for(int i = 0; i < child.areas.count; i++) {
            var childAreaIndex = child.areas[i];
            var childPoint = CoordinateUtils.IndexToPoint(childAreaIndex, translator.size.x)
                .ToInt2();

            for(int j = 0; j < translator.neighborCount; j++) {
                var neighborPoint = translator.GetNeighbor(childPoint, j);


                if(!translator.IsWithinMap(neighborPoint)) continue;

                var neighborIndex = CoordinateUtils.PointToIndex(neighborPoint.x,
                    neighborPoint.y, translator.size.x);

                if(!parent.areas.Contains(neighborIndex)) continue;

                var roadEnum = (RoadType)road;

                ConnectRegionsJob.TryConnectWithRoads(translator,
                    areas, childAreaIndex, neighborIndex, roadEnum,
                    difficulty, tier);

                ConnectRegionsJob.TryConnectWithRoads(translator, areas,
                    child.origin, childAreaIndex, roadEnum, tier: tier);

                // Find points between each region and try to create roads there as well
                var parentPoint = CoordinateUtils
                    .IndexToPoint(parent.origin, translator.size.x)
                    .ToInt2();

                translator.PointsInLine(neighborPoint, parentPoint,
                    pointsInLine, out var pointCountInLine);

                for(int k = 0; k < pointCountInLine; k++) {
                    var point = pointsInLine[k];
                    ushort index = CoordinateUtils.PointToIndex(point.x, point.y,
                        translator.size.x);

                    // Any point on the line that lies outside the parent ends the method before
                    // any line roads are built.
                    if(areas[index].region != parent.id) {
                        return true;
                    }
                }

                var prevPoint = neighborIndex;
                for(int n = 0; n < pointCountInLine; n++) {
                    var point = pointsInLine[n];
                    ushort index = CoordinateUtils.PointToIndex(point.x, point.y,
                        translator.size.x);

                    ConnectRegionsJob.TryConnectWithRoads(translator, areas, prevPoint,
                        index, roadEnum, tier: tier);

                    prevPoint = index;
                }

                ConnectRegionsJob.TryConnectWithRoads(translator,
                    areas, prevPoint, parent.origin, roadEnum, tier: tier);

                return true;
            }
        }

        return false;
    }
}
}
