/*
 * An enum with two values; Default is zero, so a field that is never set reads as Default.
 */
namespace Fennelia.MapGenerator.Internal;

enum RegionType
{
    Default,
    Single
}
