// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices): polylines whose segments (lines and bulge arcs) compute for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum SegmentType { Line = 0, Arc = 1, Coincident = 2, Point = 3, Empty = 4 }

    public enum Poly2dType { SimplePoly = 0 }

    public enum Poly3dType { SimplePoly = 0 }

    // segment i of a polyline runs from vertex i to vertex i + 1 (to vertex 0 when closed); a bulge is tan(sweep / 4)
    internal static class Segments
    {
        internal static int Count(int vertices, bool closed) { return vertices < 2 ? 0 : closed ? vertices : vertices - 1; }

        internal static void Arc(Point3d p, Point3d q, double bulge, out Point3d center, out double radius, out double startAngle, out double sweep)
        {
            double dx = q.X - p.X, dy = q.Y - p.Y, chord = Math.Sqrt(dx * dx + dy * dy), s = chord / 2, h = bulge * s;
            double r = (s * s + h * h) / (2 * h), k = (r - h) / chord;
            center = new Point3d((p.X + q.X) / 2 - dy * k, (p.Y + q.Y) / 2 + dx * k, p.Z);
            radius = Math.Abs(r);
            startAngle = Math.Atan2(p.Y - center.Y, p.X - center.X);
            sweep = 4 * Math.Atan(bulge);
        }

        internal static Point3d PointAt(IList<Point3d> pts, IList<double> bulges, bool closed, double param)
        {
            int n = Count(pts.Count, closed);
            if (n == 0) return pts[0];
            int i = Math.Max(0, Math.Min(n - 1, (int)Math.Floor(param)));
            double t = param - i;
            Point3d p = pts[i], q = pts[(i + 1) % pts.Count];
            if (Math.Abs(bulges[i]) < 1e-12) return p + p.GetVectorTo(q) * t;
            Point3d c; double r, a0, sweep;
            Arc(p, q, bulges[i], out c, out r, out a0, out sweep);
            return Entity.ArcPoint(c, r, a0 + sweep * t);
        }

        internal static double Length(IList<Point3d> pts, IList<double> bulges, bool closed, double param)
        {
            double d = 0;
            for (int i = 0; i < Count(pts.Count, closed) && i < param; i++)
            {
                Point3d p = pts[i], q = pts[(i + 1) % pts.Count];
                double len = p.DistanceTo(q);
                if (Math.Abs(bulges[i]) >= 1e-12)
                {
                    Point3d c; double r, a0, sweep;
                    Arc(p, q, bulges[i], out c, out r, out a0, out sweep);
                    len = r * Math.Abs(sweep);
                }
                d += len * Math.Min(1, param - i);
            }
            return d;
        }

        internal static IEnumerable<Point3d> ExtentPoints(IList<Point3d> pts, IList<double> bulges, bool closed)
        {
            for (int i = 0; i < pts.Count; i++)
            {
                yield return pts[i];
                if (i >= Count(pts.Count, closed) || Math.Abs(bulges[i]) < 1e-12) continue;
                Point3d c; double r, a0, sweep;
                Arc(pts[i], pts[(i + 1) % pts.Count], bulges[i], out c, out r, out a0, out sweep);
                foreach (Point3d p in sweep > 0 ? Entity.ArcExtentPoints(c, r, a0, sweep) : Entity.ArcExtentPoints(c, r, a0 + sweep, -sweep)) yield return p;
            }
        }

        internal static bool Mirrors(Matrix3d m) { return m[0, 0] * m[1, 1] - m[0, 1] * m[1, 0] < 0; }

        internal static string Describe(IList<Point3d> pts, IList<double> bulges, bool closed)
        {
            return (closed ? "closed" : "open") + ", vertices" + string.Concat(pts.Select((p, i) => " " + Entity.F(p) + (bulges[i] != 0 ? " bulge " + Entity.F(bulges[i]) : "")));
        }
    }

    public class Polyline : Curve
    {
        private struct Vertex
        {
            public Point2d Point;
            public double Bulge, StartWidth, EndWidth;
        }

        private List<Vertex> vertices = new List<Vertex>();
        private bool closed;
        private double elevation, thickness;

        public Polyline() { }
        public Polyline(int vertices) { }

        internal override string DxfName { get { return "LWPOLYLINE"; } }
        public int NumberOfVertices { get { return vertices.Count; } }
        public new bool Closed { get { return closed; } set { AssertWriteEnabled(); closed = value; } }
        internal override bool IsClosed { get { return closed; } }
        public double Elevation { get { return elevation; } set { AssertWriteEnabled(); elevation = value; } }
        public double Thickness { get { return thickness; } set { AssertWriteEnabled(); thickness = value; } }
        public bool HasBulges { get { return vertices.Any(v => v.Bulge != 0); } }
        public bool IsOnlyLines { get { return !HasBulges; } }

        public double ConstantWidth
        {
            get
            {
                if (vertices.Any(v => v.StartWidth != vertices[0].StartWidth || v.EndWidth != vertices[0].StartWidth))
                    throw new AcException(Runtime.ErrorStatus.NotApplicable);
                return vertices.Count == 0 ? 0 : vertices[0].StartWidth;
            }
            set
            {
                AssertWriteEnabled();
                vertices = vertices.Select(v => new Vertex { Point = v.Point, Bulge = v.Bulge, StartWidth = value, EndWidth = value }).ToList();
            }
        }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            AssertWriteEnabled();
            vertices.Insert(index, new Vertex { Point = pt, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });
        }

        private Vertex At(int index)
        {
            if (index < 0 || index >= vertices.Count) throw new AcException(Runtime.ErrorStatus.InvalidIndex);
            return vertices[index];
        }

        private void Set(int index, Vertex v)
        {
            AssertWriteEnabled();
            At(index);
            vertices[index] = v;
        }

        public Point2d GetPoint2dAt(int index) { return At(index).Point; }
        internal double BulgeAt(int index) { return At(index).Bulge; }
        public Point3d GetPoint3dAt(int index) { return P3(At(index).Point, elevation); }
        public void SetPointAt(int index, Point2d pt) { Vertex v = At(index); v.Point = pt; Set(index, v); }
        public void SetStartWidthAt(int index, double width) { Vertex v = At(index); v.StartWidth = width; Set(index, v); }
        public void SetEndWidthAt(int index, double width) { Vertex v = At(index); v.EndWidth = width; Set(index, v); }

        private List<Point3d> Points { get { return vertices.Select(v => P3(v.Point, elevation)).ToList(); } }
        private List<double> Bulges { get { return vertices.Select(v => v.Bulge).ToList(); } }

        public SegmentType GetSegmentType(int index)
        {
            if (vertices.Count == 0) return SegmentType.Empty;
            if (index >= Segments.Count(vertices.Count, closed)) return SegmentType.Point;
            if (At(index).Point == vertices[(index + 1) % vertices.Count].Point) return SegmentType.Coincident;
            return At(index).Bulge == 0 ? SegmentType.Line : SegmentType.Arc;
        }

        private void CheckSegment(int index, SegmentType type)
        {
            if (GetSegmentType(index) != type) throw new AcException(Runtime.ErrorStatus.InvalidIndex);
        }

        public LineSegment2d GetLineSegment2dAt(int index)
        {
            CheckSegment(index, SegmentType.Line);
            return new LineSegment2d(vertices[index].Point, vertices[(index + 1) % vertices.Count].Point);
        }

        public LineSegment3d GetLineSegmentAt(int index)
        {
            CheckSegment(index, SegmentType.Line);
            return new LineSegment3d(GetPoint3dAt(index), GetPoint3dAt((index + 1) % vertices.Count));
        }

        public CircularArc2d GetArcSegment2dAt(int index)
        {
            CheckSegment(index, SegmentType.Arc);
            Point3d c; double r, a0, sweep;
            Segments.Arc(GetPoint3dAt(index), GetPoint3dAt((index + 1) % vertices.Count), vertices[index].Bulge, out c, out r, out a0, out sweep);
            return new CircularArc2d(P2(c), r, new Vector2d(Math.Cos(a0), Math.Sin(a0)), Math.Abs(sweep), sweep < 0);
        }

        public CircularArc3d GetArcSegmentAt(int index)
        {
            CheckSegment(index, SegmentType.Arc);
            Point3d c; double r, a0, sweep;
            Segments.Arc(GetPoint3dAt(index), GetPoint3dAt((index + 1) % vertices.Count), vertices[index].Bulge, out c, out r, out a0, out sweep);
            return new CircularArc3d(c, sweep < 0 ? -Vector3d.ZAxis : Vector3d.ZAxis, new Vector3d(Math.Cos(a0), Math.Sin(a0), 0), r, Math.Abs(sweep));
        }

        public override double EndParam { get { return Segments.Count(vertices.Count, closed); } }
        public override Point3d GetPointAtParameter(double param) { return Segments.PointAt(Points, Bulges, closed, param); }
        public override double GetDistanceAtParameter(double param) { return Segments.Length(Points, Bulges, closed, param); }
        internal override IEnumerable<Point3d> ExtentPoints() { return Segments.ExtentPoints(Points, Bulges, closed); }
        internal override string Describe() { return Segments.Describe(Points, Bulges, closed); }

        internal override void Transform(Matrix3d m)
        {
            bool mirror = Segments.Mirrors(m);
            vertices = vertices.Select(v => new Vertex { Point = P2(P3(v.Point, elevation).TransformBy(m)), Bulge = mirror ? -v.Bulge : v.Bulge, StartWidth = v.StartWidth, EndWidth = v.EndWidth }).ToList();
            elevation = new Point3d(0, 0, elevation).TransformBy(m).Z;
        }
    }

    public abstract class Vertex : Entity
    {
        private Point3d position;

        internal override string DxfName { get { return "VERTEX"; } }
        public Point3d Position { get { return position; } set { AssertWriteEnabled(); position = value; } }
        internal override IEnumerable<Point3d> ExtentPoints() { yield return position; }
        internal override void Transform(Matrix3d m) { position = position.TransformBy(m); }
        internal override string Describe() { return "at " + F(position); }
    }

    public class Vertex2d : Vertex
    {
        public Vertex2d() { }

        /// <summary>
        /// The tangent argument is dropped in this stub and there is no Tangent property, while
        /// AutoCAD's Vertex2d keeps the tangent passed here.
        /// </summary>
        public Vertex2d(Point3d point, double bulge, double startWidth, double endWidth, double tangent)
        {
            Position = point;
            Bulge = bulge;
            StartWidth = startWidth;
            EndWidth = endWidth;
        }

        /// <summary>
        /// These setters skip AssertWriteEnabled, unlike Position above, so they never throw on a
        /// vertex opened only for read, while AutoCAD requires the object to be open for write.
        /// </summary>
        public double Bulge { get; set; }
        public double StartWidth { get; set; }
        public double EndWidth { get; set; }
    }

    public class PolylineVertex3d : Vertex
    {
        public PolylineVertex3d(Point3d point) { Position = point; }
    }

    // the old-style polylines keep their vertices as objects of their own, enumerated by id
    public abstract class VertexPolyline<T> : Curve, IEnumerable where T : Vertex
    {
        protected List<T> Vertices = new List<T>();
        private bool closed;

        public new bool Closed { get { return closed; } set { AssertWriteEnabled(); closed = value; } }
        internal override bool IsClosed { get { return closed; } }

        public ObjectId AppendVertex(T vertex)
        {
            AssertWriteEnabled();
            Vertices.Add(vertex);
            return Database == null ? ObjectId.Null : Database.AddObject(vertex, ObjectId);
        }

        internal override IEnumerable<DBObject> Children() { return Vertices; }

        public IEnumerator GetEnumerator()
        {
            return Vertices.Select(v => v.Database == null ? (object)v : v.ObjectId).GetEnumerator();
        }

        private List<Point3d> Points { get { return Vertices.Select(v => v.Position).ToList(); } }
        protected virtual List<double> Bulges { get { return Vertices.Select(v => 0.0).ToList(); } }
        public override double EndParam { get { return Segments.Count(Vertices.Count, closed); } }
        public override Point3d GetPointAtParameter(double param) { return Segments.PointAt(Points, Bulges, closed, param); }
        public override double GetDistanceAtParameter(double param) { return Segments.Length(Points, Bulges, closed, param); }
        internal override IEnumerable<Point3d> ExtentPoints() { return Segments.ExtentPoints(Points, Bulges, closed); }
        internal override string Describe() { return Segments.Describe(Points, Bulges, closed); }

        internal override void Transform(Matrix3d m)
        {
            foreach (T v in Vertices) v.Transform(m);
        }
    }

    public class Polyline2d : VertexPolyline<Vertex2d>
    {
        internal override string DxfName { get { return "POLYLINE"; } }
        /// <summary>
        /// PolyType and ConstantWidth skip AssertWriteEnabled in this stub, while AutoCAD requires
        /// the polyline to be open for write before either is set.
        /// </summary>
        public Poly2dType PolyType { get; set; }
        public double ConstantWidth { get; set; }
        protected override List<double> Bulges { get { return Vertices.Select(v => v.Bulge).ToList(); } }

        internal override void Transform(Matrix3d m)
        {
            base.Transform(m);
            if (Segments.Mirrors(m)) foreach (Vertex2d v in Vertices) v.Bulge = -v.Bulge;
        }
    }

    public class Polyline3d : VertexPolyline<PolylineVertex3d>
    {
        public Polyline3d() { }

        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
        {
            PolyType = type;
            Closed = closed;
            foreach (Point3d p in vertices) AppendVertex(new PolylineVertex3d(p));
        }

        internal override string DxfName { get { return "POLYLINE"; } }
        /// <summary>
        /// The PolyType setter skips AssertWriteEnabled in this stub, while AutoCAD requires the
        /// polyline to be open for write before it is set.
        /// </summary>
        public Poly3dType PolyType { get; set; }
    }
}
