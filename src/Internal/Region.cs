/*
 * Holds one generated region's state: its origin area index and world position, member areas,
 * owning player, group, type and tuning values. Equality and hashing use only id, so two values
 * with the same id compare equal whatever their other fields hold.
 */
using System;
using Fennelia.Collections;
using Unity.Collections;
using Unity.Mathematics;

namespace Fennelia.MapGenerator.Internal;

internal struct Region : IEquatable<Region>
{
	public int id;

	public ushort origin;

	public float3 worldOrigin;

	public NativeCollection32<ushort> areas;

	public byte wantedAreaCount;

	public bool isStartingRegion;

	public byte player;

	public int group;

	public RegionType type;

	public bool largeCenterArea;

	public float clearRoadsDistance;

	public float difficultyModifier;

	public bool isChild;

	/// <summary>
	/// True only for a starting region with a nonzero player; player 0 means no owner.
	/// </summary>
	public bool belongsToPlayer
	{
		get
		{
			if (player > 0)
			{
				return isStartingRegion;
			}
			return false;
		}
	}

	public bool Equals(Region other)
	{
		return id == other.id;
	}

	public override bool Equals(object obj)
	{
		if (obj is Region other)
		{
			return Equals(other);
		}
		return false;
	}

	public override int GetHashCode()
	{
		return id.GetHashCode();
	}
}
