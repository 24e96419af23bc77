/*
 * Gives the player-owned regions a random reordering of their player ids. Schedule returns early
 * when randomization is off. Otherwise it runs the job to completion with a temporary id list and
 * then frees the list. Execute collects the distinct ids from player regions, shuffles them and
 * hands them back out in region order.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal {
[BurstCompile]
internal struct RandomizePlayerPositions : IJob {
    public NativeList<byte> playerIds;
    public NativeList<Region> regions;
    public Grid.Translator translator;

    public static string Schedule(RegionManager regionManager) {
        if(!regionManager.randomizePlayerPositions) {
            return "Keep player positions";
        }

        NativeList<byte> playerIds = new(Allocator.Persistent);

        RandomizePlayerPositions job = new() {
            playerIds = playerIds,
            regions = regionManager.regions,
            translator = regionManager.translator
        };

        job.Schedule().Complete();
        playerIds.Dispose();

        return "Randomize player areas";
    }

    public void Execute() {
        GetAllPlayerIds();

        for(int i = 0; i < regions.Length; i++) {
            Region region = regions[i];

            if(region.belongsToPlayer) {
                // Taking from the front and removing means each shuffled id is used once.
                byte playerId = playerIds[0];
                playerIds.RemoveAt(0);

                region.player = playerId;
                regions[i] = region;
            }
        }
    }

    private void GetAllPlayerIds() {
        for(int i = 0; i < regions.Length; i++) {
            Region region = regions[i];
            if(!region.belongsToPlayer) continue;
            // Skipping ids already present keeps the list distinct.
            if(playerIds.Contains(region.player)) continue;

            playerIds.Add(region.player);
        }

        // Unity.Mathematics.Random is a struct, so the shuffle works on a copy and does not
        // advance translator.random.
        ShuffleList(playerIds, translator.random);
    }

    private static void ShuffleList<T>(NativeList<T> list,
        Unity.Mathematics.Random random)
        where T : unmanaged {

        for(int i = 0; i < list.Length; i++) {
            T swap = list[i];
            // NextInt excludes its upper bound, so index runs from i to the last element. For
            // example, with length 3 and i=1, it picks 1 or 2.
            int index = random.NextInt(i, list.Length);
            list[i] = list[index];
            list[index] = swap;
        }
    }
}
}
