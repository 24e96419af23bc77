/*
 * A serializable settings block for the edge-copy step, holding a single padding distance near the
 * map edge.
 */
using System;

namespace Fennelia.MapGenerator.Internal.Jobs;

[Serializable]
public struct CopyEdgesSettings
{
    public float nearMapEdgePadding;
}
