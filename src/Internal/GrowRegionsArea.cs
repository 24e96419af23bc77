/*
 * Holds a free area scored as a growth candidate, plus a comparer that orders candidates by
 * descending score, so GrowRegionsJob's sort puts the best-scored areas first.
 */
using System.Collections.Generic;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal
{
    internal struct GrowRegionsArea
    {
        public ushort index;
        public float score;
        public int2 point;
    }

    internal struct LocationComparer : IComparer<GrowRegionsArea>
    {
        public int Compare(GrowRegionsArea a, GrowRegionsArea b)
        {
            if (a.score < b.score) {
                return 1;
            } else if (a.score > b.score) {
                return -1;
            } else {
                return 0;
            }
        }
    }
}
