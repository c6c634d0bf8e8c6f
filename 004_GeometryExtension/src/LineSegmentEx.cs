/*
 * Turns line segments into two-point LineStrings and breaks geometries down into lists of
 * LineStrings or LineSegments. ConvertGeomToLineSegment splits each LineString into consecutive
 * coordinate pairs and recurses into collections and multi-geometries. For any other geometry it
 * first gets line strings from ConvertGeomToLineString, which outlines a polygon's shell and its
 * holes. Both converters append to the list the caller passes in.
 */
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.Algorithm;

namespace NetTopologySuite.GeometryExtension
{
    public static class LineSegmentEx
    {
        /// <summary>
        /// With no factory given, GeometryFactory.Default builds the line from the segment's two
        /// endpoints.
        /// </summary>
        public static LineString ToGeometry(this LineSegment seg, GeometryFactory geometryFactory = null)
        {
            if (geometryFactory == null)
                geometryFactory = NetTopologySuite.Geometries.GeometryFactory.Default;
            return geometryFactory.CreateLineString(new Coordinate[2] { seg.P0, seg.P1 });
        }

        /// <summary>
        /// Rounds X and Y of both endpoints, with halves going to even, and drops Z. The line is
        /// built with the LineString constructor, not through a factory.
        /// </summary>
        public static LineString ToGeometry(this LineSegment seg, int digit)
        {
            Coordinate coord0 = new Coordinate(Math.Round(seg.P0.X, digit), Math.Round(seg.P0.Y, digit));
            Coordinate coord1 = new Coordinate(Math.Round(seg.P1.X, digit), Math.Round(seg.P1.Y, digit));
            return new LineString(new Coordinate[2] { coord0, coord1 });
        }

        /// <summary>
        /// 将Geometry转为LineSegment类型的List，支持LineString,MultiLineString,GeometryCollection
        /// </summary>
        /// <param name="geom"></param>
        /// <param name="ls"></param>
        public static void ConvertGeomToLineSegment(Geometry geom, List<LineSegment> ls, GeometryFactory geometryFactory = null)
        {
            if (geometryFactory == null)
                geometryFactory = NetTopologySuite.Geometries.GeometryFactory.Default;
            if (ls == null)
                ls = new List<LineSegment>();
            if (geom is LineString)
            {
                // A line with n coordinates gives n − 1 segments, for example 4 coordinates give 3
                // segments. LinearRing derives from LineString, so rings also take this branch.
                for (int i = 0; i < geom.Coordinates.Length - 1; i++)
                {
                    ls.Add(new LineSegment(geom.Coordinates[i], geom.Coordinates[i + 1]));
                }
            }
            else if (geom.GeometryType == "GeometryCollection" || geom.GeometryType.StartsWith("Multi"))
            {
                for (int i = 0; i < geom.NumGeometries; i++)
                {
                    ConvertGeomToLineSegment(geom.GetGeometryN(i), ls);
                }
            }
            else
            {
                List<LineString> lss = new List<LineString>();
                ConvertGeomToLineString(geom, lss, geometryFactory);
                foreach (LineString l in lss)
                {
                    ConvertGeomToLineSegment(l, ls);
                }
            }
        }

        /// <summary>
        /// 将Geometry转为ILineString类型的List，支持LineString,MultiLineString,GeometryCollection
        /// </summary>
        /// <param name="geom"></param>
        /// <param name="ls"></param>
        public static void ConvertGeomToLineString(Geometry geom, List<LineString> ls, GeometryFactory geometryFactory = null)
        {
            if (geometryFactory == null)
                geometryFactory = NetTopologySuite.Geometries.GeometryFactory.Default;
            if (ls == null)
                ls = new List<LineString>();
            if ((object)geom is LineSegment)
            {
                ls.Add(((object)geom as LineSegment).ToGeometry(geometryFactory));
            }
            else if (geom is LinearRing)
            {
                // LinearRing must be tested before LineString because it derives from it. It is
                // copied into a plain LineString with the same coordinates.
                ls.Add(geometryFactory.CreateLineString((geom as LinearRing).Coordinates));
            }
            else if (geom is LineString)
            {
                ls.Add(geom as LineString);
            }
            else if (geom is Polygon)
            {
                // The shell is added first, then each hole in order. These recursive calls pass no
                // factory, so the rings are rebuilt with GeometryFactory.Default. Geometry types
                // not matched here add nothing.
                ConvertGeomToLineString((geom as Polygon).Shell, ls);
                foreach (LinearRing r in (geom as Polygon).Holes)
                    ConvertGeomToLineString(r, ls);
            }
        }

    }
}
