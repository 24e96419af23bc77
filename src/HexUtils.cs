/*
 * Provides hex-grid direction helpers: six directions in order around a hex, and a check whether
 * either direction beside a given one is flagged, with E and SE wrapping round as neighbors.
 */
using Fennelia.Collections;  

namespace Fennelia.MapGenerator {
	public static class HexUtils {
		public enum HexDirection {
			E,
			NE,
			NW,
			W,
			SW,
			SE,
		}

		public static int HexDirectionLength => 6;

		public static bool DirectionHaveAdjacentNeighbor(HexDirection direction, NativeCollection8<bool> directions) {
			var previous = (int)direction - 1;
			var next = (int)direction + 1;
			if(previous < 0) {
				previous = HexDirectionLength - 1;
			}

			if(next >= HexDirectionLength) {
				next = 0;
			}

			return directions[previous] || directions[next];
		}
	}
}
