// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Geometry): points, vectors and matrices that compute for real.
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public Vector2d GetVectorTo(Point2d p) { return new Vector2d(p.X - X, p.Y - Y); }
        public double GetDistanceTo(Point2d p) { return GetVectorTo(p).Length; }
        public static Vector2d operator -(Point2d a, Point2d b) { return b.GetVectorTo(a); }
        public static Point2d operator +(Point2d p, Vector2d v) { return new Point2d(p.X + v.X, p.Y + v.Y); }
        public static bool operator ==(Point2d a, Point2d b) { return a.GetDistanceTo(b) <= 1e-10; }
        public static bool operator !=(Point2d a, Point2d b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Point2d && this == (Point2d)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y); }
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz[2]) { }
        public static Point3d Origin { get { return new Point3d(0, 0, 0); } }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double this[int i] { get { return i == 0 ? X : i == 1 ? Y : Z; } }
        public Vector3d GetVectorTo(Point3d p) { return new Vector3d(p.X - X, p.Y - Y, p.Z - Z); }
        public double DistanceTo(Point3d p) { return GetVectorTo(p).Length; }
        public Point3d Add(Vector3d v) { return new Point3d(X + v.X, Y + v.Y, Z + v.Z); }
        public Point3d Subtract(Vector3d v) { return new Point3d(X - v.X, Y - v.Y, Z - v.Z); }
        public Vector3d GetAsVector() { return new Vector3d(X, Y, Z); }
        public Point3d TransformBy(Matrix3d m) { return m.Apply(X, Y, Z, 1).ToPoint(); }
        public Point2d Convert2d(Plane plane)
        {
            Vector3d v = plane.PointOnPlane.GetVectorTo(this);
            return new Point2d(v.DotProduct(plane.XAxis), v.DotProduct(plane.YAxis));
        }
        public static Vector3d operator -(Point3d a, Point3d b) { return b.GetVectorTo(a); }
        public static Point3d operator +(Point3d p, Vector3d v) { return p.Add(v); }
        /// <summary>
        /// This stub compares points against a fixed distance of 1e-10. AutoCAD compares them using
        /// the global tolerance, so changing that tolerance has no effect here.
        /// </summary>
        public static bool operator ==(Point3d a, Point3d b) { return a.DistanceTo(b) <= 1e-10; }
        public static bool operator !=(Point3d a, Point3d b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Point3d && this == (Point3d)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode(); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z); }
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public double Length { get { return Math.Sqrt(X * X + Y * Y); } }
        public double Angle { get { double a = Math.Atan2(Y, X); return a < 0 ? a + 2 * Math.PI : a; } }
        public double GetAngleTo(Vector2d v) { return Math.Abs(Math.Atan2(X * v.Y - Y * v.X, X * v.X + Y * v.Y)); }
        public static Vector2d operator *(Vector2d v, double s) { return new Vector2d(v.X * s, v.Y * s); }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Vector3d XAxis { get { return new Vector3d(1, 0, 0); } }
        public static Vector3d YAxis { get { return new Vector3d(0, 1, 0); } }
        public static Vector3d ZAxis { get { return new Vector3d(0, 0, 1); } }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double Length { get { return Math.Sqrt(DotProduct(this)); } }
        public Vector3d GetNormal() { double l = Length; return l == 0 ? this : this / l; }
        public double DotProduct(Vector3d v) { return X * v.X + Y * v.Y + Z * v.Z; }
        public Vector3d CrossProduct(Vector3d v) { return new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X); }
        public Vector3d Add(Vector3d v) { return this + v; }
        public Vector3d Subtract(Vector3d v) { return this - v; }
        public Vector3d TransformBy(Matrix3d m) { return m.Apply(X, Y, Z, 0); }
        public double GetAngleTo(Vector3d v) { return Math.Atan2(CrossProduct(v).Length, DotProduct(v)); }
        public double AngleOnPlane(Plane plane)
        {
            double a = Math.Atan2(DotProduct(plane.YAxis), DotProduct(plane.XAxis));
            return a < 0 ? a + 2 * Math.PI : a;
        }
        internal Point3d ToPoint() { return new Point3d(X, Y, Z); }
        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3d operator -(Vector3d a) { return new Vector3d(-a.X, -a.Y, -a.Z); }
        public static Vector3d operator *(Vector3d a, double s) { return new Vector3d(a.X * s, a.Y * s, a.Z * s); }
        public static Vector3d operator *(double s, Vector3d a) { return a * s; }
        public static Vector3d operator /(Vector3d a, double s) { return new Vector3d(a.X / s, a.Y / s, a.Z / s); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z); }
    }

    public struct Scale3d
    {
        public Scale3d(double s) : this(s, s, s) { }
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Scale3d operator *(Scale3d s, double f) { return new Scale3d(s.X * f, s.Y * f, s.Z * f); }
    }

    public struct Matrix3d
    {
        private double[] m;

        private Matrix3d(double[] values) { m = values; }

        private double[] M { get { return m ?? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }; } }

        public static Matrix3d Identity { get { return new Matrix3d(null); } }

        public static Matrix3d Displacement(Vector3d v)
        {
            return new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });
        }

        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            var r = new Matrix3d(new double[] {
                t * u.X * u.X + c, t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y, 0,
                t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z - s * u.X, 0,
                t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c, 0,
                0, 0, 0, 1 });
            return Displacement(center.GetAsVector()) * r * Displacement(-center.GetAsVector());
        }

        // affine matrix whose columns are the images of the unit axes and the origin
        internal static Matrix3d FromAxes(Point3d origin, Vector3d x, Vector3d y, Vector3d z)
        {
            return new Matrix3d(new double[] { x.X, y.X, z.X, origin.X, x.Y, y.Y, z.Y, origin.Y, x.Z, y.Z, z.Z, origin.Z, 0, 0, 0, 1 });
        }

        public double this[int row, int column] { get { return M[row * 4 + column]; } }

        // uniform scale factor of the matrix (length of the image of a unit vector)
        internal double Scale { get { return new Vector3d(1, 0, 0).TransformBy(this).Length; } }

        internal Vector3d Apply(double x, double y, double z, double w)
        {
            double[] a = M;
            return new Vector3d(a[0] * x + a[1] * y + a[2] * z + a[3] * w, a[4] * x + a[5] * y + a[6] * z + a[7] * w, a[8] * x + a[9] * y + a[10] * z + a[11] * w);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] x = a.M, y = b.M, r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
            return new Matrix3d(r);
        }

        public Matrix3d Inverse()
        {
            double[] a = (double[])M.Clone(), inv = Identity.M;
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++)
                    if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c])) p = r;
                if (Math.Abs(a[p * 4 + c]) < 1e-300) throw new InvalidOperationException("Matrix is singular");
                for (int k = 0; k < 4; k++)
                {
                    double t = a[c * 4 + k]; a[c * 4 + k] = a[p * 4 + k]; a[p * 4 + k] = t;
                    t = inv[c * 4 + k]; inv[c * 4 + k] = inv[p * 4 + k]; inv[p * 4 + k] = t;
                }
                double d = a[c * 4 + c];
                for (int k = 0; k < 4; k++) { a[c * 4 + k] /= d; inv[c * 4 + k] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = a[r * 4 + c];
                    for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
                }
            }
            return new Matrix3d(inv);
        }
    }

    public class Plane
    {
        public Plane() : this(Point3d.Origin, Vector3d.ZAxis) { }

        public Plane(Point3d origin, Vector3d normal)
        {
            PointOnPlane = origin;
            Normal = normal.GetNormal();
            XAxis = ArbitraryXAxis(Normal);
            YAxis = Normal.CrossProduct(XAxis);
        }

        public Point3d PointOnPlane { get; }
        public Vector3d Normal { get; }
        internal Vector3d XAxis { get; }
        internal Vector3d YAxis { get; }

        // AutoCAD's arbitrary axis algorithm: the X axis of the object coordinate system of a normal
        internal static Vector3d ArbitraryXAxis(Vector3d n)
        {
            Vector3d x = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? Vector3d.YAxis.CrossProduct(n) : Vector3d.ZAxis.CrossProduct(n);
            return x.GetNormal();
        }
    }

    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis) { Origin = origin; Xaxis = xAxis; Yaxis = yAxis; }
        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
    }

    public class Point2dCollection : Collection<Point2d> { }

    public class Point3dCollection : Collection<Point3d> { }
}
