// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Geometry): 2d and 3d curve segments that compute for real.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>
    /// Derives straight from DisposableWrapper in this stub, while in AutoCAD, Curve2d derives from
    /// Entity2d, a level this hierarchy leaves out, so members inherited from Entity2d are not
    /// available here.
    /// </summary>
    public abstract class Curve2d : DisposableWrapper
    {
        internal abstract Point2d PointAt(double t);

        internal abstract Curve2d Transformed(Matrix3d m);

        internal static Point2d Transform(Point2d p, Matrix3d m)
        {
            Point3d q = new Point3d(p.X, p.Y, 0).TransformBy(m);
            return new Point2d(q.X, q.Y);
        }

        internal static Vector2d Transform(Vector2d v, Matrix3d m)
        {
            Vector3d w = new Vector3d(v.X, v.Y, 0).TransformBy(m).GetNormal();
            return new Vector2d(w.X, w.Y);
        }

        // evenly spaced points from the start to the end of the curve
        public Point2d[] GetSamplePoints(int numSample)
        {
            return Enumerable.Range(0, numSample).Select(i => PointAt(numSample == 1 ? 0 : (double)i / (numSample - 1))).ToArray();
        }
    }

    public class Curve2dCollection : Collection<Curve2d> { }

    public class LineSegment2d : Curve2d
    {
        public LineSegment2d(Point2d point1, Point2d point2) { StartPoint = point1; EndPoint = point2; }
        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }
        public bool HasStartPoint { get { return true; } }
        public bool HasEndPoint { get { return true; } }
        internal override Point2d PointAt(double t) { return StartPoint + StartPoint.GetVectorTo(EndPoint) * t; }
        internal override Curve2d Transformed(Matrix3d m) { return new LineSegment2d(Transform(StartPoint, m), Transform(EndPoint, m)); }
    }

    // an arc that runs from StartAngle to EndAngle, measured from ReferenceVector counterclockwise or, if IsClockWise, clockwise
    public class CircularArc2d : Curve2d
    {
        internal CircularArc2d(Point2d center, double radius, Vector2d reference, double endAngle, bool clockwise)
        {
            Center = center;
            Radius = radius;
            ReferenceVector = reference;
            EndAngle = endAngle;
            IsClockWise = clockwise;
        }

        public CircularArc2d(Point2d startPoint, Point2d point, Point2d endPoint)
        {
            double ax = startPoint.X - endPoint.X, ay = startPoint.Y - endPoint.Y, bx = point.X - endPoint.X, by = point.Y - endPoint.Y;
            double d = 2 * (ax * by - ay * bx), a2 = ax * ax + ay * ay, b2 = bx * bx + by * by;
            Center = new Point2d(endPoint.X + (by * a2 - ay * b2) / d, endPoint.Y + (ax * b2 - bx * a2) / d);
            Radius = Center.GetDistanceTo(startPoint);
            Vector2d v1 = Center.GetVectorTo(startPoint), v2 = Center.GetVectorTo(endPoint);
            ReferenceVector = v1 * (1 / Radius);
            IsClockWise = d < 0;
            double sweep = v2.Angle - v1.Angle;
            if (IsClockWise) sweep = -sweep;
            EndAngle = sweep < 0 ? sweep + 2 * Math.PI : sweep;
        }

        public Point2d Center { get; set; }
        public double Radius { get; set; }
        public Vector2d ReferenceVector { get; }
        public double StartAngle { get { return 0; } }
        public double EndAngle { get; }
        public bool IsClockWise { get; }

        internal override Point2d PointAt(double t)
        {
            double a = ReferenceVector.Angle + (IsClockWise ? -1 : 1) * EndAngle * t;
            return new Point2d(Center.X + Radius * Math.Cos(a), Center.Y + Radius * Math.Sin(a));
        }

        internal override Curve2d Transformed(Matrix3d m)
        {
            return new CircularArc2d(Transform(Center, m), Radius * m.Scale, Transform(ReferenceVector, m), EndAngle, IsClockWise != Segments.Mirrors(m));
        }
    }

    public class EllipticalArc2d : Curve2d
    {
        internal EllipticalArc2d(Point2d center, Vector2d majorAxis, double majorRadius, double minorRadius, double startAngle, double endAngle)
        {
            Center = center;
            MajorAxis = majorAxis;
            MajorRadius = majorRadius;
            MinorRadius = minorRadius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public Point2d Center { get; set; }
        public Vector2d MajorAxis { get; }
        public double MajorRadius { get; set; }
        public double MinorRadius { get; set; }
        public double StartAngle { get; }
        public double EndAngle { get; }

        internal override Point2d PointAt(double t)
        {
            double p = StartAngle + (EndAngle - StartAngle) * t, c = Math.Cos(p) * MajorRadius, s = Math.Sin(p) * MinorRadius;
            return new Point2d(Center.X + c * MajorAxis.X - s * MajorAxis.Y, Center.Y + c * MajorAxis.Y + s * MajorAxis.X);
        }

        internal override Curve2d Transformed(Matrix3d m)
        {
            bool mirror = Segments.Mirrors(m);
            return new EllipticalArc2d(Transform(Center, m), Transform(MajorAxis, m), MajorRadius * m.Scale, MinorRadius * m.Scale, mirror ? -EndAngle : StartAngle, mirror ? -StartAngle : EndAngle);
        }
    }

    public abstract class SplineEntity2d : Curve2d
    {
        protected readonly List<Point2d> ControlPoints = new List<Point2d>();
        public int NumControlPoints { get { return ControlPoints.Count; } }
        public Point2d GetControlPointAt(int index) { return ControlPoints[index]; }
        public void SetControlPointAt(int index, Point2d point) { ControlPoints[index] = point; }
    }

    public struct PointOnCurve3d
    {
        internal PointOnCurve3d(Point3d point) { Point = point; }
        public Point3d Point { get; }
    }

    /// <summary>
    /// Derives straight from DisposableWrapper in this stub, while in AutoCAD, Curve3d derives from
    /// Entity3d, a level this hierarchy leaves out, so members inherited from Entity3d are not
    /// available here.
    /// </summary>
    public abstract class Curve3d : DisposableWrapper
    {
        internal abstract Point3d PointAt(double t);

        public PointOnCurve3d[] GetSamplePoints(int numSample)
        {
            return Enumerable.Range(0, numSample).Select(i => new PointOnCurve3d(PointAt(numSample == 1 ? 0 : (double)i / (numSample - 1)))).ToArray();
        }
    }

    public class LineSegment3d : Curve3d
    {
        public LineSegment3d(Point3d point1, Point3d point2) { StartPoint = point1; EndPoint = point2; }
        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
        internal override Point3d PointAt(double t) { return StartPoint + StartPoint.GetVectorTo(EndPoint) * t; }
    }

    // an arc counterclockwise about Normal from StartAngle to EndAngle, both measured from ReferenceVector
    public class CircularArc3d : Curve3d
    {
        internal CircularArc3d(Point3d center, Vector3d normal, Vector3d reference, double radius, double endAngle)
        {
            Center = center;
            Normal = normal;
            ReferenceVector = reference;
            Radius = radius;
            EndAngle = endAngle;
        }

        public CircularArc3d(Point3d point1, Point3d point2, Point3d point3)
        {
            Vector3d a = point3.GetVectorTo(point1), b = point3.GetVectorTo(point2), axb = a.CrossProduct(b);
            Center = point3 + (b * a.DotProduct(a) - a * b.DotProduct(b)).CrossProduct(axb) / (2 * axb.DotProduct(axb));
            Normal = axb.GetNormal();
            Radius = Center.DistanceTo(point1);
            ReferenceVector = Center.GetVectorTo(point1).GetNormal();
            EndAngle = Center.GetVectorTo(point3).AngleOnPlane(new Plane(Center, Normal)) - ReferenceVector.AngleOnPlane(new Plane(Center, Normal));
            if (EndAngle < 0) EndAngle += 2 * Math.PI;
        }

        public Point3d Center { get; }
        public Vector3d Normal { get; }
        public Vector3d ReferenceVector { get; }
        public double Radius { get; }
        public double StartAngle { get { return 0; } }
        public double EndAngle { get; }

        internal override Point3d PointAt(double t)
        {
            double a = EndAngle * t;
            return Center + (ReferenceVector * Math.Cos(a) + Normal.CrossProduct(ReferenceVector) * Math.Sin(a)) * Radius;
        }
    }
}
