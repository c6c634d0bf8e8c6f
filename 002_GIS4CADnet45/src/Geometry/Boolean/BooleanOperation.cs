// The overlay operations of PolygonOverlay.RingOverlay.
namespace Geometry.Boolean
{
    /// <summary>
    /// Underlying values follow declaration order: Union 0, Intersection 1, Difference 2.
    /// </summary>
    internal enum BooleanOperation
    {
        Union,
        Intersection,
        Difference
    }
}
