/*
 * Serializable layout node: a box between minPoint and maxPoint, with child entries and spawn
 * settings. A nonzero player makes it a player node; otherwise largeCenterArea marks it as a
 * settlement.
 */
using System;
using Fennelia.Collections;
using Unity.Mathematics;

namespace Fennelia.MapGenerator {
	[Serializable]
	public struct MapGeneratorLayoutNode {
		public int id;
		public float2 minPoint;
		public float2 maxPoint;
		public float2 fill;
		public byte player;
		public int group;
		public float spawnChance;
		public NativeCollection8<MapGeneratorLayoutNodeChild> children;
		public bool largeCenterArea;
		public float clearRoads;
		public float difficultyModifier;
		public bool shouldSpawn;
		public NativeCollection8<int> gameMode;

		public bool IsPlayer => player > 0;

		public bool IsSettlements => !IsPlayer && largeCenterArea;
	}
}
