/*
 * Sorts RegionLocation values into closed ones (near an area, map or region edge) and open ones
 * (in the open or near a road). Any other value counts as open, because IsOpen is the negation of
 * IsClosed.
 */
namespace Fennelia.MapGenerator.Internal;

internal static class RegionAreaConnectionExtensions
{
	public static bool IsClosed(this RegionLocation connection)
	{
		return connection switch
		{
			RegionLocation.NearAreaEdge => true, 
			RegionLocation.NearMapEdge => true, 
			RegionLocation.NearRegionEdge => true, 
			RegionLocation.OutInTheOpen => false, 
			RegionLocation.NearRoad => false, 
			_ => false, 
		};
	}

	public static bool IsOpen(this RegionLocation connection)
	{
		return !connection.IsClosed();
	}
}
