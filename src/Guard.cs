/*
 * Holds one guard's placement data; a default or zero-difficulty guard counts as not valid.
 */
using Unity.Mathematics;

namespace Fennelia.MapGenerator {
	public struct Guard {
		public int difficulty;
		public GuardTier guardTier;
		public int2 point;
		public int regionA;
		public int regionB;
		public ushort seed;

		public bool isValidGuard => difficulty > 0;
	}
}
