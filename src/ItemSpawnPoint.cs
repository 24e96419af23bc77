/*
 * Describes one candidate item spawn location with its region, placement and seed; sorting
 * compares only distanceFromRegionOrigin, so sorted lists run from the origin outward.
 */
using System;
using Unity.Mathematics;

namespace Fennelia.MapGenerator {
	public struct ItemSpawnPoint : IComparable<ItemSpawnPoint> {
		public RegionLocation regionLocation;
		public Direction direction;
		public AreaLocation areaLocation;
		public int2 point;
		public int region;
		public float distanceFromRegionOrigin;
		public int group;
		public byte player;
		public ushort seed;
		public bool isCrowded;
		public float difficultyModifier;

		public int CompareTo(ItemSpawnPoint other) {
			return distanceFromRegionOrigin.CompareTo(other.distanceFromRegionOrigin);
		}
	}
}
