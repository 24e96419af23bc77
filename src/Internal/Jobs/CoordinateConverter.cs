/*
 * Converts tile coordinates between two hex grids that cover the same world area at different
 * sizes. The constructor derives per-axis scale factors from the world position of each grid's
 * last cell. Convert(float3) scales a world position from the source grid's space and resolves it
 * on the target grid. Convert(int2) goes the other way, taking a target tile back to a clamped
 * source tile.
 */
using Unity.Mathematics;
using Fennelia.Grid;

namespace Fennelia.MapGenerator.Internal.Jobs {

    public struct CoordinateConverter {

        public Translator fromTranslator;
        public Translator toTranslator;

        private float3 _multiplier;
        private float3 _invertedMultiplier;

        public CoordinateConverter(Translator fromTranslator, Translator toTranslator) {
            this.fromTranslator = fromTranslator;
            this.toTranslator = toTranslator;
            int2 decrement = new int2(1, 1);

            // calculate a multiplier to use to convert from world space to new map size
            float3 toWorldSize = toTranslator.PointToWorld(toTranslator.size - decrement);
            float3 fromWorldSize = fromTranslator.PointToWorld(fromTranslator.size - decrement);
            // Ratio of the two grids' far-corner world positions, per axis; y is forced to 1 so
            // heights pass through unscaled. For example, far corners at x 20 and 10 give 2 here
            // and 0.5 for the inverse.
            _multiplier = toWorldSize / fromWorldSize;
            _multiplier.y = 1;

            // and also from the new size to world space
            _invertedMultiplier = fromWorldSize / toWorldSize;
            _invertedMultiplier.y = 1;
        }

        public int2 Convert(int2 point) {

            // convert the original map point into world space
            float3 world = toTranslator.PointToWorld(point);
            return HexagonWorldToPoint((world / _multiplier).xz, fromTranslator.size);
        }

        public int2 Convert(float3 world) {
            float3 view = world / _invertedMultiplier;
            // Dividing by the inverse ratio scales into target space, then half the inverse ratio
            // is taken off. With an inverse of 0.5, world x 10 becomes 20, then 19.75.
            view -= _invertedMultiplier / 2;
            view.y = 0f;
            return toTranslator.WorldToPoint(view);
        }

        private const float HEX_CONVERSION_MULTIPLIER = 0.9347887f;

        private static int2 HexagonWorldToPoint(float2 view, int2 clampSize) {
            float x = view.x * HEX_CONVERSION_MULTIPLIER;
            float y = view.y * HEX_CONVERSION_MULTIPLIER;
            float r = math.floor(x + math.sqrt(3f) * y + 1f);
            float q = math.floor((math.floor(2 * x + 1) + r) / 3f);
            float s = math.floor((r + math.floor(-x + math.sqrt(3f) * y + 1f)) / 3f);
            q -= math.floor(s / 2f);
            q -= s % 2f;
            // Odd rows allow one less column. q and s are then clamped into the grid, so points
            // outside the source map snap to its nearest edge tile.
            int maxX = s % 2f == 0f ? clampSize.x : clampSize.x - 1;
            if (q < 0) q = 0;
            if (q >= maxX) q = maxX - 1;
            if (s < 0) s = 0;
            if (s >= clampSize.y) s = clampSize.y - 1;
            return new int2((int)q, (int)s);
        }
    }
}
