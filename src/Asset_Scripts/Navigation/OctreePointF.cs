/*
 * An empty value type with no fields, members or behavior.
 */
namespace SpatialPartitioning
{
    public struct OctreePointF
    {
    }
}
