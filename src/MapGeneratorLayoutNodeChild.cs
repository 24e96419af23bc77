/*
 * Serializable child entry of a layout node, holding its fill, road, difficulty range, guard and
 * spawn settings.
 */
using System;
using Fennelia.Collections;
using Unity.Mathematics;

namespace Fennelia.MapGenerator {
	[Serializable]
	public struct MapGeneratorLayoutNodeChild : IEquatable<MapGeneratorLayoutNodeChild> {
		public int id;
		public float2 fill;
		public int group;
		public int road;
		public int2 difficulty;
		public float guardChance;
		public GuardTier guardTier;
		public float2 parentGrowthBeforeBirth;
		public float spawnChance;
		public float clearRoads;
		public bool largeCenterArea;
		public float difficultyModifier;
		public bool wide;
		public byte player;
		public NativeCollection8<int> gameMode;

		/// <summary>
		/// Equality and hash use only id, so two children with the same id count as equal in hashed
		/// sets or Contains checks even if every other field differs.
		/// </summary>
		public bool Equals(MapGeneratorLayoutNodeChild other) {
			return id.Equals(other.id);
		}

		public override bool Equals(object obj) {
			return obj is MapGeneratorLayoutNodeChild other && Equals(other);
		}

		public override int GetHashCode() {
			return id;
		}
	}
}
