// Points along an ellipse, for App.Geometry.GeometryConverter.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using NetTopologySuite.Geometries;

namespace GeometryMath
{
    internal class EllipseApproximator
    {
        private readonly Point3d center;

        private readonly Vector3d majorAxis;

        private readonly Vector3d minorAxis;

        private readonly double startParam;

        private readonly double endParam;

        public EllipseApproximator(Point3d center, Vector3d majorAxis, Vector3d minorAxis, double startParam = 0.0, double endParam = 2.0 * Math.PI)
        {
            this.center = center;
            this.majorAxis = majorAxis;
            this.minorAxis = minorAxis;
            this.startParam = startParam;
            this.endParam = endParam;
        }

        /// <summary>
        /// segments points from the start parameter towards the minor axis: of a whole ellipse without the closing point,
        /// of an elliptical arc with the point at its end parameter as well.
        /// </summary>
        public List<Coordinate> GetPoints(int segments)
        {
            double sweep = this.endParam - this.startParam;
            // The 1e-9 slack treats a sweep within rounding of 2π as a whole ellipse and leaves
            // out its closing point, which would repeat the first. With segments 4, a half ellipse
            // gives 5 points and a whole one gives 4.
            int count = sweep < 2.0 * Math.PI - 1e-9 ? segments + 1 : segments;
            List<Coordinate> list = new List<Coordinate>();
            for (int i = 0; i < count; i++)
            {
                double cos = Math.Cos(this.startParam + sweep * i / segments);
                double sin = Math.Sin(this.startParam + sweep * i / segments);
                // The point is centre + major·cos t + minor·sin t in XY. The Z parts of the axes
                // are ignored.
                list.Add(new Coordinate(this.center.X + this.majorAxis.X * cos + this.minorAxis.X * sin, this.center.Y + this.majorAxis.Y * cos + this.minorAxis.Y * sin));
            }
            return list;
        }
    }
}
