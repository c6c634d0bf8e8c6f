// Points along an ellipse, for App.Geometry.GeometryConverter.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using NetTopologySuite.Geometries;

namespace xjMicKSNXUSocyrKlqq
{
    internal class EllipseApproximator
    {
        private readonly Point3d center;

        private readonly Vector3d majorAxis;

        private readonly Vector3d minorAxis;

        public EllipseApproximator(Point3d center, Vector3d majorAxis, Vector3d minorAxis)
        {
            this.center = center;
            this.majorAxis = majorAxis;
            this.minorAxis = minorAxis;
        }

        /// <summary>
        /// segments points of the whole ellipse from the end of its major axis towards its minor axis, without the closing point.
        /// </summary>
        public List<Coordinate> vHgXxKjlhY(int segments)
        {
            List<Coordinate> list = new List<Coordinate>();
            for (int i = 0; i < segments; i++)
            {
                double cos = Math.Cos(2.0 * Math.PI * i / segments);
                double sin = Math.Sin(2.0 * Math.PI * i / segments);
                list.Add(new Coordinate(this.center.X + this.majorAxis.X * cos + this.minorAxis.X * sin, this.center.Y + this.majorAxis.Y * cos + this.minorAxis.Y * sin));
            }
            return list;
        }
    }
}
