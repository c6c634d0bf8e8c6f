/*
 * Returns a NetTopologySuite point, line string or polygon rebuilt with X and Y rounded to a given
 * number of decimal places, 7 by default. Any other geometry type, such as a multi-geometry or a
 * collection, is returned unchanged. New coordinates are built from X and Y only, so Z values are
 * not carried over.
 */
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;

namespace GeometryRounding
{
    internal static class GeometryExtensions
    {
        public static NetTopologySuite.Geometries.Geometry RoundCoordinates(this NetTopologySuite.Geometries.Geometry geometry, int digits = 7)
        {
            // Math.Round rounds halves to even; for example, with digits 2 an X of 1.23456 becomes
            // 1.23.
            if (geometry is Point)
            {
                Point point = geometry as Point;
                geometry = new Point(Math.Round(point.X, digits), Math.Round(point.Y, digits));
            }
            else if (geometry is LineString)
            {
                // A LinearRing also takes this branch because it derives from LineString, and it
                // comes back as a plain LineString.
                List<Coordinate> list = new List<Coordinate>();
                foreach (Coordinate coordinate in (geometry as LineString).Coordinates)
                {
                    list.Add(new Coordinate(Math.Round(coordinate.X, digits), Math.Round(coordinate.Y, digits)));
                }
                geometry = new LineString(list.ToArray());
            }
            else if (geometry is Polygon)
            {
                List<Coordinate> list2 = new List<Coordinate>();
                // The shell and each hole are rounded separately; a ring's first and last
                // coordinates are equal and are rounded alike, so each rebuilt LinearRing stays
                // closed.
                foreach (Coordinate coordinate2 in (geometry as Polygon).Shell.Coordinates)
                {
                    list2.Add(new Coordinate(Math.Round(coordinate2.X, digits), Math.Round(coordinate2.Y, digits)));
                }
                List<LinearRing> holes = new List<LinearRing>();
                foreach (LinearRing hole in (geometry as Polygon).Holes)
                {
                    List<Coordinate> list3 = new List<Coordinate>();
                    foreach (Coordinate coordinate3 in hole.Coordinates)
                    {
                        list3.Add(new Coordinate(Math.Round(coordinate3.X, digits), Math.Round(coordinate3.Y, digits)));
                    }
                    holes.Add(new LinearRing(list3.ToArray()));
                }
                geometry = new Polygon(new LinearRing(list2.ToArray()), holes.ToArray());
            }
            return geometry;
        }
    }
}
