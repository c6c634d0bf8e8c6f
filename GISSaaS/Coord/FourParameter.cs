// GISSaaS.Coord, the vendor's coordinate library: plane four-parameter transformation (shift, rotation, scale)
using System;
using System.Collections.Generic;

namespace GISSaaS.Coord
{
    /// <summary>
    /// Plane similarity transform: x2 = DX + k(cos r·x1 − sin r·y1) and y2 = DY + k(sin r·x1 + cos
    /// r·y1), with k = 1 + Scale·10⁻⁶ and r the rotation in radians.
    /// </summary>
    public class FourParameter : CoordTransParamBase
    {
        private double dx, dy, rotation, scale;

        /// <summary>
        /// X平移(米)
        /// </summary>
        public double DX { get { return dx; } set { SetValue(ref dx, value, "DX"); } }

        /// <summary>
        /// Y平移(米)
        /// </summary>
        public double DY { get { return dy; } set { SetValue(ref dy, value, "DY"); } }

        /// <summary>
        /// 旋转角(秒)
        /// </summary>
        public double Rotation { get { return rotation; } set { SetValue(ref rotation, value, "Rotation"); } }

        /// <summary>
        /// 尺度(ppm)
        /// </summary>
        public double Scale { get { return scale; } set { SetValue(ref scale, value, "Scale"); } }

        /// <summary>
        /// A new FourParameter is all zero, so CoordTrans fits it from same points. A fit that
        /// yields the identity with zero shift would also count as null.
        /// </summary>
        public override bool IsNull()
        {
            return DX == 0 && DY == 0 && Rotation == 0 && Scale == 0;
        }

        public override void CalculateTransParam(Dictionary<Point, Point> samePoints)
        {
            CheckSamePoints(samePoints, 2, "四参数");
            // Centroids of the source and target points. Reducing to them separates the shift from
            // rotation and scale.
            double mx1 = 0, my1 = 0, mx2 = 0, my2 = 0;
            foreach (var pair in samePoints)
            {
                mx1 += pair.Key.X; my1 += pair.Key.Y;
                mx2 += pair.Value.X; my2 += pair.Value.Y;
            }
            int n = samePoints.Count;
            mx1 /= n; my1 /= n; mx2 /= n; my2 /= n;

            // x2 = dx + a*x1 - b*y1, y2 = dy + b*x1 + a*y1 (a = k*cos, b = k*sin)，对重心化坐标求a、b
            double sum = 0, sa = 0, sb = 0;
            foreach (var pair in samePoints)
            {
                double u = pair.Key.X - mx1, v = pair.Key.Y - my1;
                double p = pair.Value.X - mx2, q = pair.Value.Y - my2;
                // Least-squares normal equations for a = k·cos r and b = k·sin r over the
                // centroid-reduced pairs.
                sum += u * u + v * v;
                sa += u * p + v * q;
                sb += u * q - v * p;
            }
            // sum is zero only when every source point equals the source centroid.
            if (sum == 0)
                throw new ArgumentException("同名点的源坐标全部相同，无法计算四参数。");
            double a = sa / sum, b = sb / sum;
            // The shift is whatever maps the source centroid onto the target centroid after
            // rotation and scaling.
            DX = mx2 - a * mx1 + b * my1;
            DY = my2 - b * mx1 - a * my1;
            // Example: a = 1 and b = 0.0001 give a rotation of 0.0001 × 206264.8 ≈ 20.6
            // arc-seconds, and (√(1 + 10⁻⁸) − 1) × 10⁶ ≈ 0.005 ppm scale.
            Rotation = Math.Atan2(b, a) * SecondsPerRadian;
            Scale = (Math.Sqrt(a * a + b * b) - 1) * 1e6;
        }

        internal override void Transform(ref double x, ref double y, ref double z)
        {
            // Converts ppm and arc-seconds back; for example, 10 ppm gives k = 1.00001.
            double k = 1 + Scale * 1e-6, r = Rotation / SecondsPerRadian;
            // The new x is held apart because the y line still needs the old x.
            double nx = DX + k * (Math.Cos(r) * x - Math.Sin(r) * y);
            y = DY + k * (Math.Sin(r) * x + Math.Cos(r) * y);
            x = nx;
        }
    }
}
