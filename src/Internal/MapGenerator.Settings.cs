/*
 * Serializable setting blocks for single generation steps, gathered as fields of
 * MapGeneratorSettings. Each holds only plain numbers or a flag, so Unity can store and edit them
 * and a default instance holds zeros and false.
 */
using System;

namespace Fennelia.MapGenerator.Internal;

[Serializable]
public struct CreateSpawnPointsSettings
{
    public float spawnPointPullBack;
}

[Serializable]
public struct CreateSpawnPointsOnRoadsSettings
{
    public float resolution;
}

[Serializable]
public struct CreateAreaRandomInnerConnectionsSettings
{
    public float minDistanceFromPlayerRegionOrigin;
}

[Serializable]
public struct GrowRegionsSettings
{
    public bool waitForPlayerRegionsToGrowFirst;
}

[Serializable]
public struct RemoveCrowdedSpawnPointsSettings
{
    public float minDistance;
    public float playerRegionCenterMinDistance;
    public float largeAreaRegionCenterMinDistance;
}

[Serializable]
public struct RemoveSpawnPointsToCloseToGuardsSettings
{
    public float minDistance;
}
