/*
 * Describes one portal spawn location with its region, area, difficulty, guard tier and the target
 * list in to; sorting compares only id, so sorted lists follow ascending id.
 */
using System;
using Fennelia.Collections;
using Unity.Mathematics;

namespace Fennelia.MapGenerator {
	public struct PortalSpawnPoint : IComparable<PortalSpawnPoint> {
		public int id;
		public int2 point;
		public RegionLocation regionLocation;
		public Direction direction;
		public AreaLocation areaLocation;
		public int region;
		public ushort seed;
		public ushort area;
		public float difficultyModifier;
		public int group;
		public int difficulty;
		public GuardTier tier;
		public NativeCollection8<int> to;

		public int CompareTo(PortalSpawnPoint other) {
			return id.CompareTo(other.id);
		}
	}
}
