// Points along a circular arc, for App.Geometry.GeometryConverter.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using NetTopologySuite.Geometries;

namespace GeometryMath
{
    internal class ArcApproximator
    {
        private readonly Point3d center;

        private readonly double radius;

        private readonly double startAngle;

        private readonly double endAngle;

        public ArcApproximator(Point3d center, double radius, double startAngle, double endAngle)
        {
            this.center = center;
            this.radius = radius;
            this.startAngle = startAngle;
            this.endAngle = endAngle;
        }

        /// <summary>
        /// segments + 1 points, counter-clockwise from the start angle to the end angle (radians from the X axis).
        /// </summary>
        public List<Coordinate> GetPoints(int segments)
        {
            // The sweep runs counter-clockwise. For example, start 3π/2 and end π/2 give −π, which
            // wraps to π, the half turn through 0.
            double sweep = this.endAngle - this.startAngle;
            // Equal angles give a sweep of zero rather than a full circle, so every point
            // coincides.
            if (sweep < 0.0)
            {
                sweep += 2.0 * Math.PI;
            }
            List<Coordinate> list = new List<Coordinate>();
            // Both ends are included, giving segments + 1 points. A segments value of zero gives
            // one point with NaN coordinates.
            for (int i = 0; i <= segments; i++)
            {
                double angle = this.startAngle + sweep * i / segments;
                // The centre's Z is dropped, so the points are 2D.
                list.Add(new Coordinate(this.center.X + this.radius * Math.Cos(angle), this.center.Y + this.radius * Math.Sin(angle)));
            }
            return list;
        }
    }
}
