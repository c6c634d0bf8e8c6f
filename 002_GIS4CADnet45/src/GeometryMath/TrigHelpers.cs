// Angle helpers of CadGeometryConversion.CadGeometryConverter.
using System;
using Autodesk.AutoCAD.Geometry;
using NetTopologySuite.Geometries;

namespace GeometryMath
{
    internal static class TrigHelpers
    {
        /// <summary>
        /// Rotates a point about a centre by an angle in radians, clockwise for a positive angle.
        /// </summary>
        public static Coordinate RotatePoint(Point3d center, Coordinate point, double angle)
        {
            double dx = point.X - center.X;
            double dy = point.Y - center.Y;
            // With angle π/2, the point (1, 0) about the origin goes to (0, -1), a clockwise
            // quarter turn. Z is dropped from the result.
            return new Coordinate(center.X + dx * Math.Cos(angle) + dy * Math.Sin(angle), center.Y - dx * Math.Sin(angle) + dy * Math.Cos(angle));
        }

        /// <summary>
        /// Radians to degrees.
        /// </summary>
        public static double RadiansToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }
    }
}
