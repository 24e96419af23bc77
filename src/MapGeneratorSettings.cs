/*
 * Gathers one settings struct per generation step into a single serializable value. Every member
 * is a struct of plain numbers or flags, so a default instance leaves every distance and
 * resolution at zero and the growth flag false.
 */
using Fennelia.MapGenerator.Internal;
using Fennelia.MapGenerator.Internal.Jobs;
using System;

namespace Fennelia.MapGenerator;

[Serializable]
public struct MapGeneratorSettings
{
    public CreateAreaRandomInnerConnectionsSettings createAreaRandomInnerConnections;
    public CreateSpawnPointsSettings createSpawnPoints;
    public CreateSpawnPointsOnRoadsSettings createSpawnPointsOnRoads;
    public GrowRegionsSettings growRegions;
    public RemoveCrowdedSpawnPointsSettings removeCrowdedSpawnPoints;
    public RemoveSpawnPointsToCloseToGuardsSettings removeSpawnPointsToCloseToGuards;
    public CopyEdgesSettings copyEdges;
}
