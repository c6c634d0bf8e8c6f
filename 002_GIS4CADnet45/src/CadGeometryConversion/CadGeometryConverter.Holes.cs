// The other half of CadGeometryConverter: a hatch's outer loop with its inner loops as holes.
using System.Collections.Generic;
using NetTopologySuite.Geometries;

namespace CadGeometryConversion
{
  internal static partial class CadGeometryConverter
  {
    /// <summary>
    /// The shell with, as holes, the candidates it contains that lie in no other such candidate.
    /// </summary>
    public static Polygon BuildPolygonWithHoles(Polygon shell, List<Polygon> candidates)
    {
      List<LinearRing> holes = new List<LinearRing>();
      foreach (Polygon candidate in candidates)
      {
        if (candidate == shell || !shell.Contains(candidate))
          continue;
        if (!candidates.Exists(other => other != shell && other != candidate && other.Contains(candidate)))
          holes.Add(candidate.Shell);
      }
      return CadGeometryConverter.GeometryFactory.CreatePolygon(shell.Shell, holes.ToArray());
    }
  }
}
