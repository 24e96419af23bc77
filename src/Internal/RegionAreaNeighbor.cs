/*
 * Describes one link from an area to a neighboring area by index, with its location kind, optional
 * road, difficulty and guard tier. Equality and hashing use only areaIndex, so links to the same
 * area compare equal.
 */
using System;

namespace Fennelia.MapGenerator.Internal;

internal struct RegionAreaNeighbor : IEquatable<RegionAreaNeighbor>
{
	public ushort areaIndex;

	public RegionLocation connection;

	public RoadType? RoadType;

	public int connectionDifficulty;

	public GuardTier guardTier;

	public bool Equals(RegionAreaNeighbor other)
	{
		return areaIndex == other.areaIndex;
	}

	public override bool Equals(object obj)
	{
		if (obj is RegionAreaNeighbor other)
		{
			return Equals(other);
		}
		return false;
	}

	public override int GetHashCode()
	{
		return areaIndex.GetHashCode();
	}
}
