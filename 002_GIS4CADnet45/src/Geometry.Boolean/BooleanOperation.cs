// The overlay operations of PolygonOverlay.RingOverlay (missing in the first commit).
namespace Geometry.Boolean
{
    internal enum BooleanOperation
    {
        Union,
        Intersection,
        Difference
    }
}
