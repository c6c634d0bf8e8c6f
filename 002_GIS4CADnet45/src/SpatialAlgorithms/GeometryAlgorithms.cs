/*
 * Provides static 2D geometry helpers over NetTopologySuite coordinates: cross products and
 * orientation, segment and line intersection, distances, polar angles, rotation and projection,
 * point-in-polygon tests, ring containment and overlap, convex hull, area, perimeter and splitting
 * of self-intersecting rings. The methods share no state and work only on their arguments, though
 * several rewrite the caller's lists in place (sorting, rotation, reversal, the hull's input).
 * Higher-level tests are built from lower ones: ring relations call IsPointInRing and
 * SegmentsIntersect, rotation goes through AngleBetweenDegrees and ProjectByAngle, and the hull
 * relies on CrossOrientation. Some methods take angles in degrees and others in radians, and
 * several narrow their results to float before building a Coordinate.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Simplify;
using NetTopologySuite.Geometries;
using LineString = NetTopologySuite.Geometries.LineString;
using Geometry.Segments;
namespace SpatialAlgorithms
{
    /// <summary>
    /// Holds only static methods and no fields, so callers need no instance and no call order.
    /// </summary>
    static class GeometryAlgorithms
    {
    #region 几何相关 ☻
        /// <summary>
        /// 叉积 -- AP与AB
        /// </summary>
private static double CrossProduct(Coordinate a, Coordinate b, Coordinate p)
        {

            // Returns the negated 2D cross product of AB and AP, so its sign gives the side of P.
            // With A=(0,0), B=(1,0), P=(0,1) the result is −1: a point left of A→B (Y up) gives a
            // negative value, a point on the right a positive one, and zero means collinear.
            // CrossOrientation uses the opposite sign.
            return (p.X - a.X) * (b.Y - a.Y) - (b.X - a.X) * (p.Y - a.Y);
        }


        /// <summary>
        /// 检测点是否在线段的包围框内
        /// </summary>
private static bool IsWithinBounds(Coordinate a, Coordinate b, Coordinate p)
        {
            //得判断下点是否在线段上
            if (Math.Min(a.X, b.X) <= p.X && p.X <= Math.Max(a.X, b.X)
                && Math.Min(a.Y, b.Y) <= p.Y && p.Y <= Math.Max(a.Y, b.Y))
            {

                // The box test is inclusive. Paired with a zero cross product it means P lies on
                // the closed segment AB, because a collinear point inside the box must lie between
                // the ends.
                return true;
            }

            return false;
        }
/// <summary>
/// Reports whether the closed segments AB and CD share a point. d1 and d2 give the sides of A and B
/// relative to line CD, and d3 and d4 the sides of C and D relative to line AB. A proper crossing
/// needs both pairs to have strictly opposite signs. Example: A=(0,0), B=(2,2), C=(0,2), D=(2,0)
/// gives d1=4, d2=−4, d3=−4, d4=4, so the method returns true.
/// </summary>
public static bool SegmentsIntersect(Coordinate a, Coordinate b, Coordinate c, Coordinate d)
        {
            double d1 = CrossProduct(c, d, a);
            double d2 = CrossProduct(c, d, b);
            double d3 = CrossProduct(a, b, c);
            double d4 = CrossProduct(a, b, d);

            //现在可以判定了

            if ((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0))
            {
                if ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0))
                {
                    return true;
                }
            }
            /*
           1，如果D1或D2为0，则该点与CD共线；
           2，如果D3或D4为0，则该点与AB共线；
            */

            if (d1 == 0 && IsWithinBounds(c, d, a)) { return true; }

            // This handles touching and overlapping segments: an endpoint collinear with the other
            // segment counts when it falls inside that segment's box. The comparisons with zero
            // are exact, so only a cross product that evaluates to exactly 0 takes this path.
            if (d2 == 0 && IsWithinBounds(c, d, b)) { return true; }

            if (d3 == 0 && IsWithinBounds(a, b, c)) { return true; }

            if (d4 == 0 && IsWithinBounds(a, b, d)) { return true; }


            // Reached for disjoint segments, and also when one segment straddles the other's line
            // but the other falls short of it.
            return false;
        }

        //主要功能：判别两条线的首段与尾段是否相交

public static bool EndSegmentsIntersect(LineString line1, LineString line2)
        {

            // NTS Orientation.IsCCW is applied to each line's coordinates. When the two results
            // differ, line2 is reversed so both lines run the same way before first segments are
            // paired with first and last segments with last.
            if (Orientation.IsCCW(line1.Coordinates) != Orientation.IsCCW(line2.Coordinates))
            {
                line2 = line2.Reverse() as LineString;
            }
            // Segments comes from the NTS TaggedLineString built on each line. Index 0 is the
            // first segment and Length − 1 the last, so each line needs at least one segment.
            TaggedLineSegment[] als = new TaggedLineString(line1).Segments;
            TaggedLineSegment[] bls = new TaggedLineString(line2).Segments;
            var ls1 = new Segment(als[0].P0, als[0].P1);
            var ls2 = new Segment(als[als.Length - 1].P0, als[als.Length - 1].P1);
            var ls3 = new Segment(bls[0].P0, bls[0].P1);
            var ls4 = new Segment(bls[bls.Length - 1].P0, bls[bls.Length - 1].P1);
            // Both the start pair and the end pair must intersect. The test goes through
            // SegmentPairIntersects, which treats the segments as unbounded lines.
            bool startsCross = SegmentPairIntersects(ls1, ls3);
            bool endsCross = SegmentPairIntersects(ls2, ls4);
            return startsCross && endsCross;
        }
public static bool SegmentPairIntersects(Segment segment1, Segment segment2)
        {

            // Negates LinesDoNotIntersect, which calls ComputeLineIntersection with both extend
            // flags true. The result therefore depends only on the two infinite lines: true when
            // they are not parallel and meet within 10,000,000 units of segment1.Start, whatever
            // the segment lengths.
            return !LinesDoNotIntersect(
                segment1.Start,
                segment1.End,
                segment2.Start,
                segment2.End);
        }
public static bool LinesDoNotIntersect(Coordinate a, Coordinate b, Coordinate c, Coordinate d)
        {
            double resultX = 0;
            double resultY = 0;
            // The computed intersection point is discarded; only the boolean is used.
            return !ComputeLineIntersection(a, b, c, d, ref resultX, ref resultY, true, true);
        }

public static bool ComputeLineIntersection(Coordinate a, Coordinate b, Coordinate c, Coordinate d, ref double resultX, ref double resultY, bool isExtendMyLine1, bool isExtendMyLine2)
        {

            // Solves A + r1·(B − A) = C + r2·(D − C). fm is the cross product of the two direction
            // vectors and is zero for parallel lines, with r1 = fz1/fm and r2 = fz2/fm. Example:
            // A=(0,0), B=(2,0), C=(1,−1), D=(1,1) gives fm=4, fz1=2 and fz2=2, so both rates are
            // 0.5 and the point is (1,0).
            double x1 = a.X;
            double x2 = b.X;
            double x3 = c.X;
            double x4 = d.X;
            double y1 = a.Y;
            double y2 = b.Y;
            double y3 = c.Y;
            double y4 = d.Y;
            //此公式的分母
            double fm = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);

            //分式中的分子
            double fz1 = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
            double fz2 = (x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3);

            //将比例相同的两个式子分别约到最简 求出最终的比例值 
            double point1rate1 = fz1 / fm;
            // A zero fm does not throw. Nonzero numerators give ±Infinity, which the range checks
            // below reject. Collinear input gives 0/0 = NaN, which passes those checks because
            // every comparison with NaN is false.
            double point1rate2 = fz2 / fm;

            // An unextended line must have its rate within [0,1], meaning the crossing lies
            // between its endpoints inclusive.
            if (!isExtendMyLine1)
            {
                /* 第一条边是两端都无限延伸的不许判断, 否则判断该比例值如果不在0-1之间, 则交点不在线段上面表示不相交*/
                if ((point1rate1 < 0 || point1rate1 > 1))
                {
                    return false;
                }

            }
            if (!isExtendMyLine2)
            {
                /* 第二条边是两端都无限延伸的不许判断, 否则判断该比例值如果不在0-1之间, 则交点不在线段上面表示不相交*/
                if ((point1rate2 < 0 || point1rate2 > 1))
                {
                    return false;
                }
            }
            /*
             计算交点的坐标
             */
            if (isExtendMyLine1 || isExtendMyLine2)
            {
                // When either line is extended, the point is taken from r1 on line AB. It is
                // written to the ref outputs even when the method then returns false.
                resultX = x1 + (point1rate1 * (x2 - x1));
                resultY = y1 + (point1rate1 * (y2 - y1));

                Coordinate resultPoint = new Coordinate(resultX, resultY);
                // Rejects parallel or collinear lines (fm zero, including the NaN case) and
                // crossings more than 10,000,000 units from A.
                if (fm == 0 || resultPoint.Distance(a) > 10000000)
                    return false;
                return true;
            }
            else
            {
                /* 判断该比例值是否都在0-1之间, 是则交点在两条线段上*/
                if (point1rate1 >= 0 && point1rate1 <= 1 && point1rate2 >= 0 && point1rate2 <= 1)
                {
                    // Both rates have passed the [0,1] checks above, so the point is stored and
                    // true returned.
                    resultX = x1 + point1rate1 * (x2 - x1);
                    resultY = y1 + point1rate1 * (y2 - y1);
                    return true;
                }
            }
            // With both flags false, this is reached only when the rates are NaN, which is
            // collinear input where fm and both numerators are zero.
            return false;
        }

        //使用向量叉乘方法
public static bool HasLineIntersection(Coordinate a, Coordinate b, Coordinate c, Coordinate d, bool extendLine1, bool extendLine2)
        {


            // Uses the same parametric rates as ComputeLineIntersection, but produces no point,
            // applies no distance cap, and rejects parallel lines before dividing.
            double x1 = a.X;
            double x2 = b.X;
            double x3 = c.X; //端点3
            double x4 = d.X; //端点4
            double y1 = a.Y;
            double y2 = b.Y;
            double y3 = c.Y;
            double y4 = d.Y;

            //判断方向
            double denominator = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);
            // The zero test is exact, so nearly parallel lines still pass and give very large
            // rates.
            if (denominator == 0) return false;
            //判断点在线段上的方向
            double numerator1 = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
            double numerator2 = (x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3);
            double rate1 = numerator1 / denominator;
            //点1 ===========0
            double rate2 = numerator2 / denominator;
            if (!extendLine1)
            {
                if (rate1 < 0 || rate1 > 1) return false;
            }
            //点2 ---------0
            if (!extendLine2)
            {
                if (rate2 < 0 || rate2 > 1) return false;
            }
            // If either line is extended, passing the range check of the unextended one is enough.
            if (extendLine1 || extendLine2)
                return true;
            //线段上
            if (rate1 >= 0 && rate1 <= 1 && rate2 >= 0 && rate2 <= 1)
            {
                // Both flags are false and both rates lie inside [0,1], so the segments meet.
                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// 通过三个点确定一个圆心,这个圆心到三点的距离相等
        /// </summary>
public static Coordinate CircumCenter(Coordinate a, Coordinate b, Coordinate c)
        {

            //先计算两个斜率，cd、dc 斜率
            double cd = (b.Y - a.Y) / (b.X - a.X);
            // cd is the slope of AB and dc the slope of BC. A vertical pair divides a nonzero
            // number by zero, which gives infinity rather than an exception.
            double dc = (c.Y - b.Y) / (c.X - b.X);


            //判断cd直线是 水平，垂直四个方向和 倾斜的情况
            if (double.IsInfinity(cd))
            {
                // Infinite slopes become 1e12 and zero slopes 1e-12, because the formulas below
                // divide by cd and by (dc − cd). For exactly vertical or horizontal chords the
                // centre is therefore approximate.
                cd = 1 * Math.Pow(10, 12);
            }
            if (double.IsInfinity(dc))
            {
                dc = 1 * Math.Pow(10, 12);
            }
            if (cd == 0)
            {
                cd = 1 * Math.Pow(10, -12);
            }
            if (dc == 0)
            {
                dc = 1 * Math.Pow(10, -12);
            }
            //计算圆心坐标①
            double x = (cd * dc * (a.Y - c.Y) + dc * (a.X + b.X) - cd * (b.X + c.X)) / (2 * (dc - cd));
            //计算圆心坐标②
            double y = (-1 * (x - (a.X + b.X) / 2) / cd) + ((a.Y + b.Y) / 2);
            // x is where the perpendicular bisectors of AB and BC meet, and y follows from AB's
            // bisector (slope −1/cd through AB's midpoint). Example: A=(0,0), B=(1,1), C=(2,0)
            // gives cd=1, dc=−1, x=(0−1−3)/(−4)=1 and y=−0.5+0.5=0, so the centre is (1,0), one
            // unit from each point. Collinear points make dc − cd zero and the result infinite or
            // NaN. The float cast keeps about seven significant digits.
            return new Coordinate((float)x, (float)y);
        }
        /// <summary>
        /// 将点绕圆心旋转指定角度（度）
        /// </summary>
public static Coordinate RotatePointDegrees(Coordinate center, Coordinate point, double deltaAngle)
        {
            // A point equal to the centre under == returns the centre without any angle
            // computation.
            if (center == point) return center;
            // The new polar angle in degrees is the current angle around the centre plus
            // deltaAngle, and the radius is kept, so positive angles turn counterclockwise with Y
            // up. Example: centre (0,0), point (1,0), delta 90 gives angle 90 and length 1, which
            // ProjectByAngle turns into about (0,1).
            double hudu = AngleBetweenDegrees(center, point) + deltaAngle;
            double len = EuclideanDistance(center, point);
            return ProjectByAngle(center, len, hudu);
        }


        /// <summary>
        /// 求两点之间距离（X与Y轴距离取绝对值）
        /// </summary>
public static double EuclideanDistance(Coordinate a, Coordinate b)
        {
            // isAbs true makes the single-axis shortcuts in ComputeDistanceCore return
            // non-negative values.
            return ComputeDistanceCore(a, b, true);
        }
        /// <summary>
        /// 获取两个坐标点之间的距离
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="isAbs">X、Y轴是否取绝对值，true取绝对值</param>
        /// <returns></returns>
public static double ComputeDistanceCore(Coordinate a, Coordinate b, bool isAbs)
        {
            // Differences are taken as a − b. When one axis difference is zero, the other is
            // returned directly without a square root. With isAbs false that value keeps its sign,
            // so a=(0,5), b=(0,8) returns −3. When both differences are nonzero, the square root
            // makes their signs irrelevant.
            double x = a.X - b.X;
            double y = a.Y - b.Y;
            if (isAbs)
            {
                x = Math.Abs(x);
                y = Math.Abs(y);
            }
            if (x == 0)
            {
                return y;
            }
            if (y == 0)
            {
                return x;
            }


            return Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
        }

        //弧度转角度
public static double RadiansToDegrees(double radians)
        {
            // Multiplies by 180/π.
            return radians * 57.29577951308232;
        }

        //角度转弧度
public static double DegreesToRadians(double degrees)
        {
            // Multiplies by π/180.
            return degrees * 0.017453292519943295;
        }

        /// <summary>
        /// 从起点按角度（度）和距离求坐标
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="length"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
public static Coordinate ProjectByAngle(Coordinate origin, double length, double angle)
        {
            // angle is in degrees, counterclockwise from +X with Y up. The offset (cos·length,
            // sin·length) is added to origin and narrowed to float. Example: origin (1,1), length
            // 2, angle 0 gives (3,1). A negative length points the opposite way.
            double d2 = DegreesToRadians(angle);
            double x = Math.Cos(d2) * length;
            double y = Math.Sin(d2) * length;
            return new Coordinate((float)(origin.X + x)
            , (float)(origin.Y + y));
        }

public static Coordinate RotatePoint(Coordinate center, Coordinate point, double radians)
        {

            // Rotates by radians about center using the matrix [cos sin; −sin cos], which turns
            // clockwise with Y up: (1,0) rotated by π/2 about the origin becomes (0,−1).
            // RotatePointDegrees turns the other way for positive angles. The results are narrowed
            // to float.
            double x = (point.X - center.X) * Math.Cos(radians) + (point.Y - center.Y) * Math.Sin(radians);
            double y = -(point.X - center.X) * Math.Sin(radians) + (point.Y - center.Y) * Math.Cos(radians);
            return new Coordinate((float)(center.X + x)
                            , (float)(center.Y + y));
        }

        /// <summary>
        /// 通过两个点，返回这条直线与X轴的夹角（0~360）
        /// </summary>
public static double AngleBetweenDegrees(Coordinate center, Coordinate point)
        {
            // Returns the polar angle of point as seen from center, in degrees within [0,360).
            // Coincident points give 0.
            double zj = EuclideanDistance(center, point);
            if (zj == 0)
            {
                return 0;
            }
            // dy holds the X difference and yl the Y difference.
            double dy = point.X - center.X;
            double yl = point.Y - center.Y;

            float sk2 = (float)yl;
            //角度 得先计算出弧度
            double hudu = RadiansToDegrees(Math.Acos(dy / zj));
            // Acos yields 0 to 180, and a negative Y difference mirrors the result into the lower
            // half. Example: center (0,0), point (0,−1) gives Acos(0)=90, then 360 − 90 = 270.
            if (sk2 < 0)
            {
                hudu = 360 - hudu;
            }
            return hudu;
        }
        /// <summary>
        /// 求X方向或Y方向的某个横坐标或纵坐标
        /// 保证点x、y至少有一个轴重合
        /// </summary>
        /// <param name="curPos2D">不重合点</param>
        /// <param name="prevPos2D">重合点</param>
        /// <param name="orthoPos2D">垂足</param>
        /// <returns></returns>
public static Coordinate GetAnchorPoint(Coordinate curPos2D, Coordinate prevPos2D, Coordinate orthoPos2D)
        {
            // Passes isVertical false, so the result is clamped to the nearer of the two given
            // points.
            return GetAnchorPointEx(curPos2D, prevPos2D, orthoPos2D, false);
        }

        /// <summary>
        /// 求X方向或Y方向的某个横坐标或纵坐标
        /// 保证点x、y至少有一个轴重合
        /// </summary>
        /// <param name="curPos2D">不重合点</param>
        /// <param name="prevPos2D">重合点</param>
        /// <param name="orthoPos2D">垂足</param>
        /// <param name="isVertical"></param>
        /// <returns></returns>
public static Coordinate GetAnchorPointEx(Coordinate curPos2D, Coordinate prevPos2D, Coordinate orthoPos2D, bool isVertical)
        {

            // When cur and prev share X, the result stays on that vertical line. With isVertical
            // false and both Y values on the same side of orthoPos2D.Y, the Y of whichever is
            // nearer orthoPos2D is used; otherwise orthoPos2D.Y is used. Example: cur (5,1), prev
            // (5,3), ortho (0,10) gives (5,3).
            if (curPos2D.X == prevPos2D.X)
            {
                if (!isVertical)
                {
                    if (curPos2D.Y < orthoPos2D.Y && prevPos2D.Y < orthoPos2D.Y)
                    {
                        return new Coordinate(curPos2D.X, Math.Max(curPos2D.Y, prevPos2D.Y));
                    }
                    if (curPos2D.Y > orthoPos2D.Y && prevPos2D.Y > orthoPos2D.Y)
                    {
                        return new Coordinate(curPos2D.X, Math.Min(curPos2D.Y, prevPos2D.Y));
                    }
                }
                return new Coordinate(curPos2D.X, orthoPos2D.Y);
            }
            // Applies the same rule mirrored for a shared Y, clamping X or taking it from
            // orthoPos2D.
            if (curPos2D.Y == prevPos2D.Y)
            {
                if (!isVertical)
                {
                    if (curPos2D.X < orthoPos2D.X && prevPos2D.X < orthoPos2D.X)
                    {
                        return new Coordinate(Math.Max(curPos2D.X, prevPos2D.X), curPos2D.Y);
                    }
                    if (curPos2D.X > orthoPos2D.X && prevPos2D.X > orthoPos2D.X)
                    {
                        return new Coordinate(Math.Min(curPos2D.X, prevPos2D.X), curPos2D.Y);
                    }
                }
                return new Coordinate(orthoPos2D.X, curPos2D.Y);
            }
            // When neither axis is shared, orthoPos2D is projected onto the line from cur toward
            // prev, with no angle snapping.
            return ComputeProjectedPoint(curPos2D, prevPos2D, orthoPos2D, 0);
        }
        /// <summary>
        /// Projects m onto the ray from a at the angle of a→b, rounded to a multiple of delta when
        /// delta is nonzero. distance = (a.X − m.X)/cos(p1) equals minus the length of a→m. x
        /// scales that by the cosine between the two directions, and stepping x back from a along
        /// p2 gives the foot. Example: a=(0,0), b=(2,2), m=(2,0), delta 0 gives p1=0, p2=π/4,
        /// distance=−2, x≈−1.414 and result (1,1).
        /// </summary>
        private static Coordinate ComputeProjectedPoint(Coordinate a, Coordinate b, Coordinate m, double delta)
        {
            // If a shares X with m, a and b swap so that a.X − m.X is not zero in the division
            // below. When m equals the new a, as in OffsetPointRadians with a vertical start–end
            // pair, p1 is 0, distance is 0, and that point is returned.
            if (a.X == m.X)
            {
                Coordinate tmp = a;
                a = b;
                b = tmp;
            }

            double p1 = ComputeSegmentAngle(a, m, 0);
            double p2 = ComputeSegmentAngle(a, b, delta);
            double deltaAngle = p1 - p2;

            double distance = ((a.X - m.X) / Math.Cos(p1));
            double x = Math.Cos(deltaAngle) * distance;
            double new_x = Math.Cos(p2) * x;
            double new_y = Math.Sin(p2) * x;

            new_x = a.X - new_x;
            new_y = a.Y - new_y;
            return new Coordinate((float)new_x
              , (float)new_y);

        }

        /// <summary>
        /// 求中点
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
public static Coordinate Midpoint(Coordinate a, Coordinate b)
        {
            // Unlike most constructors here, the result keeps full double precision.
            return new Coordinate()
            {
                X = (a.X + b.X) / 2d,
                Y = (a.Y + b.Y) / 2d
            };
        }


        /// <summary>
        /// 通过两个坐标获取直线的方向角（弧度，0~2π），step不为0时按step取整
        /// </summary>
public static double ComputeSegmentAngle(Coordinate a, Coordinate b, double step)
        {
            // Vertical pairs are handled before the division: downward gives 3π/2, upward π/2, and
            // identical points 0.
            if (a.X == b.X)
            {
                if (a.Y > b.Y)
                {
                    return 4.71238898038469;
                }
                if (a.Y < b.Y)
                {
                    return 1.5707963267948966;
                }
                return 0;
            }

            double dX = b.X - a.X;
            double dY = b.Y - a.Y;

            // Atan covers (−π/2, π/2). Adding π when dX < 0 and 2π in the fourth quadrant maps the
            // angle into [0, 2π). Example: dX=−1, dY=−1 gives π/4 + π = 5π/4.
            double red = Math.Atan(dY / dX);

            if (dX < 0)
            {
                red += Math.PI;
            }

            if (dX > 0 && dY < 0)
            {
                red += Math.PI * 2;
            }


            // A nonzero step snaps the angle to the nearest multiple of step using Math.Round,
            // which rounds halves to even. Snapping can give exactly 2π: red 6.0 with step π/2
            // gives Round(3.82)=4, which is 2π.
            if (step != 0)
            {
                double count = Math.Round(red / step);
                red = fw_Round(step, count);
            }
            return red;
        }

        private static double fw_Round(double step, double count)
        {
            return step * count;
        }

        /// <summary>
        /// 按角度（度）求投影点
        /// </summary>
        /// <param name="startPos2D"></param>
        /// <param name="endPos2D"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
public static Coordinate OffsetPointDegrees(Coordinate startPos2D, Coordinate endPos2D, double angle)
        {
            // The converted angle serves as a snapping step, not as a fixed direction.
            return OffsetPointRadians(startPos2D, endPos2D, DegreesToRadians(angle));
        }


        #region 几何


        /// <summary>
        /// 按角度（弧度）求投影点
        /// </summary>
        /// <param name="startPos2D"></param>
        /// <param name="endPos2D"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
public static Coordinate OffsetPointRadians(Coordinate startPos2D, Coordinate endPos2D, double angle)
        {
            // endPos2D is both the direction point and the point projected, and angle is the
            // snapping step. The direction start→end is rounded to a multiple of angle, and end is
            // dropped perpendicularly onto that ray. Example: start (0,0), end (2,1), step π/4:
            // atan(0.5)≈0.464 rounds to π/4, giving (1.5,1.5).
            return ComputeProjectedPoint(startPos2D, endPos2D, endPos2D, angle);
        }


        /// <summary>
        /// 计算四边形的四个点
        /// </summary>
public static CoordinateList ToCoordinateRing(RectangleF rectf)
        {

            // Builds a closed ring of five coordinates, the last repeating the first: (Left,Top),
            // (Left,Top+Height), (Right,Top+Height), (Right,Top). For a unit square at the origin
            // the shoelace sum is −2, so IsClockwise reports true.
            CoordinateList mPoint = new CoordinateList();
            Coordinate[] pts = new Coordinate[]
            {

            new Coordinate(rectf.Left , rectf.Top),  //left - top
            new Coordinate(rectf.Left ,rectf.Top+rectf.Height), //left - bottom
            new Coordinate(rectf.Left+rectf.Width ,  rectf.Top+rectf.Height),//right - bottom
            new Coordinate(rectf.Left+rectf.Width ,rectf.Top), //right - top
            
            new Coordinate(rectf.Left , rectf.Top)  //left - top
            
            };
            for (int i = 0; i < pts.Length; i++)
                mPoint.Add(pts[i]);
            return mPoint;


        }


        /// <summary>
        /// 将图形旋转
        /// </summary>
        /// <param name="points"></param>
        /// <param name="angle"></param>
        /// <param name="center"></param>
public static void RotateCoordinatesDegrees(ref CoordinateList points, double angle, Coordinate center)
        {
            // Each element is copied, rotated and replaced by a new Coordinate. The old objects
            // are not modified, so other references to them keep the unrotated values.
            for (int i = 0; i < points.Count; i++)
            {
                Coordinate p = new Coordinate();
                p.X = points[i].X;
                p.Y = points[i].Y;

                points[i] = RotatePointDegrees(center, p, angle);
            }
        }


        /// <summary>
        /// 将图形旋转
        /// </summary>
        /// <param name="shapes"></param>
        /// <param name="angle"></param>
        /// <param name="center"></param>
public static void RotateShapesRadians(ref Dictionary<int, CoordinateList> shapes, double angle, Coordinate center)
        {
            // Converts to degrees and delegates, so the rotation sense is that of
            // RotatePointDegrees (counterclockwise with Y up), not RotatePoint.
            double sAng = RadiansToDegrees(angle);

            RotateShapesDegrees(ref shapes, sAng, center);
        }
public static void RotateShapesDegrees(ref Dictionary<int, CoordinateList> shapes, double angle, Coordinate center)
        {
            // Only list elements are reassigned during enumeration and the dictionary itself is
            // unchanged, so the foreach stays valid. The old Coordinate objects are replaced, not
            // modified.
            foreach (KeyValuePair<int, CoordinateList> pair in shapes)
            {
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    Coordinate p = new Coordinate();
                    p.X = pair.Value[i].X;
                    p.Y = pair.Value[i].Y;
                    p = RotatePointDegrees(center, p, angle);
                    pair.Value[i] = p;
                }
            }
        }

        /// <summary>
        /// 判断多边形包含点
        /// </summary>
public static bool IsPointInRing(Coordinate point, CoordinateList ring)
        {

            // Fewer than three vertices cannot enclose the point.
            if (ring.Count < 3)
            {
                return false;
            }

            // Crossing-number test: a horizontal ray runs left from the point to X =
            // float.MinValue, and every ring edge it meets under SegmentsIntersect is counted. An
            // odd count means inside.
            Coordinate endPoint = new Coordinate(float.MinValue, point.Y);
            int count = 0;
            for (int i = 1; i < ring.Count; i++)
            {
                // Edges whose starting vertex has exactly the point's Y are skipped, so a vertex
                // on the ray is counted only through the edge that ends at it.
                if (point.Y == ring[i - 1].Y)
                {
                    continue;
                }
                bool bl2 = SegmentsIntersect(ring[i - 1], ring[i], point, endPoint);
                if (bl2)
                {
                    count++;
                }
            }
            // The closing edge from the last vertex back to the first follows the same rule, keyed
            // to the last vertex. Example: square (0,0),(4,0),(4,4),(0,4) and point (2,2): only
            // the closing edge at X=0 meets the ray, the count is 1, and the point is inside. When
            // the ring repeats its first vertex, this edge has zero length.
            if (point.Y != ring[ring.Count - 1].Y)
            {

                bool bl = SegmentsIntersect(ring[0], ring[ring.Count - 1], point, endPoint);
                if (bl)
                {
                    count++;
                }
            }
            return (count % 2 == 1);
        }

        //点到线段的距离
        public static double ComputeTriangleHeight(Coordinate p, Coordinate p1, Coordinate p2)
        {

            // Computes the height of triangle (p, p1, p2) over base p1p2 with Heron's formula.
            // This is the distance from p to the infinite line through p1 and p2, not clamped to
            // the segment. Example: p=(0,3), p1=(−4,0), p2=(4,0) gives a=8, b=c=5, s=9, product
            // 144, area 12 and height 3.
            double a = FloatDistance(p1, p2);
            double b = FloatDistance(p, p2);
            double c = FloatDistance(p, p1);
            double s = (a + b + c) / 2.0;
            // The absolute 1e-6 cutoff returns 0 for collinear and very small triangles. It also
            // covers p1 equal to p2, where a is zero and would otherwise be the divisor.
            if (s * (s - a) * (s - b) * (s - c) <= 1e-6) return 0;
            //海伦公式求面积，以a为底
            return (float)Math.Sqrt(s * (s - a) * (s - b) * (s - c)) * 2.0 / a;

        }


        /// <summary>
        /// 判断一个点的垂足是否在线段包围框里
        /// </summary>
        /// <param name="p">坐标点</param>
        /// <param name="p1">直线上一点</param>
        /// <param name="p2">直线上一点</param>
        /// <returns></returns>
        public static bool IsFootOnSegment(Coordinate p, Coordinate p1, Coordinate p2)
        {

            // The foot lies on the infinite line, so only the box test below decides whether it is
            // within the segment.
            Coordinate footPoint = ComputePerpendicularFoot(p, p1, p2);//求垂足坐标

            if (footPoint == null)
                return false;
            // The box test is inclusive, and a foot on the line inside the box lies on the closed
            // segment.
            if (footPoint.X >= Math.Min(p1.X, p2.X) && footPoint.X <= Math.Max(p1.X, p2.X) &&
                footPoint.Y >= Math.Min(p1.Y, p2.Y) && footPoint.Y <= Math.Max(p1.Y, p2.Y))
                return true;
            else
                return false;
        }

        //点到直线上的垂足
        public static Coordinate ComputePerpendicularFoot(Coordinate p, Coordinate p1, Coordinate p2)
        {
            // Writes the line through p1 and p2 as A·x + B·y + C = 0, with A = y2 − y1, B = x1 −
            // x2 and C = x2·y1 − x1·y2; the expression is zero at both points.
            double lineA = p2.Y - p1.Y;
            double lineB = p1.X - p2.X;
            double lineC = p2.X * p1.Y - p1.X * p2.Y;
            double d2 = lineA * lineA + lineB * lineB;
            // Coincident endpoints define no line, so a default Coordinate is returned instead of
            // a foot.
            if (d2 < 1e-13)
            {
                //线段两端点相同
                return new Coordinate();
            }
            //点在直线上
            if (Math.Abs(lineA * p.X + lineB * p.Y + lineC) < 1e-13)
            {
                // A point within 1e-13 of satisfying the line equation is its own foot, returned
                // as a new Coordinate rather than the caller's object.
                return new Coordinate(p.X, p.Y);
            }

            // Applies the standard foot formula. Example: p1=(0,0), p2=(2,0), p=(1,3) gives A=0,
            // B=−2, C=0, d2=4 and foot (1,0).
            double px = (lineB * lineB * p.X - lineA * lineB * p.Y - lineA * lineC) / d2;
            double py = (-lineA * lineB * p.X + lineA * lineA * p.Y - lineB * lineC) / d2;
            return new Coordinate(px, py);
        }


        //两点间距
        public static double FloatDistance(Coordinate p1, Coordinate p2)
        {
            // The distance is narrowed to float before being returned as double.
            return (float)Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) +
                (p1.Y - p2.Y) * (p1.Y - p2.Y));
        }





        //点叉乘
        public static double Determinant2D(Coordinate p1, Coordinate p2)
        {
            // Cross product of the two points taken as vectors from the origin.
            return p1.X * p2.Y - p2.X * p1.Y;
        }

        /// <summary>
        /// 最小包围矩形前判断顺时针方向
        /// </summary>
        public static double CrossOrientation(Coordinate a, Coordinate b, Coordinate c)
        {
            // Returns (b − a) × (c − a). It is positive when a, b, c turn counterclockwise with Y
            // up (for example (0,0), (1,0), (0,1) gives 1), negative when they turn clockwise, and
            // zero when collinear.
            return (b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y);
        }


        //判断点是否在线段上
        public static bool IsPointNearSegment(Coordinate fxp, Coordinate st, Coordinate ed, double distmin)
        {
            bool result = false;
            // A point counts as near when its distance to the infinite line is strictly below
            // distmin and it lies inside the segment's bounding box. Unlike in
            // IsPointWithinTolerance, this box is not widened by the tolerance.
            if (ComputeTriangleHeight(fxp, st, ed) < distmin
                && Math.Min(st.X, ed.X) <= fxp.X && fxp.X <= Math.Max(st.X, ed.X)
                && Math.Min(st.Y, ed.Y) <= fxp.Y && fxp.Y <= Math.Max(st.Y, ed.Y))
            {
                result = true;
            }

            return result;
        }


        public static bool IsSegmentInsideRing(Coordinate start, Coordinate end, CoordinateList ring)
        {
            // Both endpoints must be inside by the crossing-number test, and the segment may not
            // meet any edge. SegmentsIntersect counts touching, so a segment touching the boundary
            // is rejected. Rings with fewer than three points fail the first test, so the indexing
            // below never sees them.
            if (IsPointInRing(start, ring) && IsPointInRing(end, ring))
            {
                bool bl = true;
                for (int i = 1; i < ring.Count; i++)
                {

                    bool bl2 = SegmentsIntersect(start, end, ring[i - 1], ring[i]);
                    if (bl2)
                    {
                        bl = false;
                        break;
                    }
                }

                // The closing edge, from the last vertex to the first, is tested separately.
                bool bl3 = SegmentsIntersect(start, end, ring[ring.Count - 1], ring[0]);
                if (bl3)
                {
                    bl = false;
                }
                return bl;
            }
            return false;
        }


        /// <summary>
        /// 判断线段和单一曲线是否相交
        /// </summary>
        public static bool SegmentIntersectsRing(Coordinate start, Coordinate end, CoordinateList ring)
        {
            // Returns true when either endpoint is inside the ring, or else when the segment meets
            // any edge, the closing edge included.
            if (IsPointInRing(start, ring) || IsPointInRing(end, ring))
            {
                return true;
            }
            bool bl = false;
            // The point tests above already return false for such rings; this check also guards
            // the ring[ring.Count − 1] access below.
            if (ring.Count < 3)
            {
                return false;
            }
            for (int i = 1; i < ring.Count; i++)
            {
                bool bl2 = SegmentsIntersect(start, end, ring[i - 1], ring[i]);
                if (bl2)
                {
                    bl = true;
                    break;
                }
            }

            bool bl3 = SegmentsIntersect(start, end, ring[ring.Count - 1], ring[0]);
            if (bl3)
            {
                bl = true;
            }
            return bl;
        }



        /// <summary>
        /// Every edge of inner, the closing edge included, must lie inside outer under
        /// IsSegmentInsideRing, and one failure makes the result false.
        /// </summary>
        public static bool IsRingInsideRing(CoordinateList inner, CoordinateList outer)
        {

            if (inner.Count < 3)
            {
                return false;
            }
            bool bl = false;
            for (int i = 1; i < inner.Count; i++)
            {
                bool bl2 = IsSegmentInsideRing(inner[i - 1], inner[i], outer);
                if (!bl2)
                {
                    bl = false;
                    break;
                }
                bl = true;
            }
            // bl is true here only if every loop edge passed, and the closing edge can still make
            // it false.
            bool bl3 = IsSegmentInsideRing(inner[inner.Count - 1], inner[0], outer);
            if (!bl3)
            {
                bl = false;
            }
            return bl;
        }


        /// <summary>
        /// 判断两曲线是否相交
        /// </summary>
        public static bool RingsIntersect(CoordinateList ring1, CoordinateList ring2)
        {
            // Returns true when any edge of ring1, the closing edge included, has an endpoint
            // inside ring2 or meets one of its edges. Only ring1's edges are tested against ring2,
            // not the reverse.
            if (ring1.Count < 3)
            {
                return false;
            }
            bool bl = false;
            for (int i = 1; i < ring1.Count; i++)
            {
                bool bl2 = SegmentIntersectsRing(ring1[i - 1], ring1[i], ring2);
                if (bl2)
                {
                    bl = true;
                    break;
                }
            }
            bool bl3 = SegmentIntersectsRing(ring1[ring1.Count - 1], ring1[0], ring2);
            if (bl3)
            {
                bl = true;
            }
            return bl;
        }

        //两点相加
        public static Coordinate AddCoordinates(Coordinate p1, Coordinate p2)
        {
            return new Coordinate(p1.X + p2.X, p1.Y + p2.Y);
        }
        //两点相减
        public static Coordinate SubtractCoordinates(Coordinate p1, Coordinate p2)
        {
            return new Coordinate(p1.X - p2.X, p1.Y - p2.Y);
        }

        //获取端点
        public static Coordinate InterpolateCoordinate(Coordinate endpt1, Coordinate endpt2, float num)
        {
            // Linear interpolation endpt1 + num·(endpt2 − endpt1). num 0 gives endpt1, 1 gives
            // endpt2 and 0.5 the midpoint, while values outside [0,1] extrapolate. Example: (0,0),
            // (10,4) with 0.25 gives (2.5,1).
            return new Coordinate(endpt1.X + SubtractCoordinates(endpt2, endpt1).X * num, endpt1.Y + SubtractCoordinates(endpt2, endpt1).Y * num);
        }

        /// <summary>
        /// 判断一个点撞线
        /// </summary>
        public static bool IsPointWithinTolerance(Coordinate start, Coordinate end, Coordinate point, float tolerance)
        {
            // Fast rejection: the point must lie inside the segment's bounding box widened by
            // tolerance on every side.
            if (point.X < Math.Min(start.X, end.X) - tolerance || point.X > Math.Max(start.X, end.X) + tolerance)
            {
                return false;
            }
            if (point.Y < Math.Min(start.Y, end.Y) - tolerance || point.Y > Math.Max(start.Y, end.Y) + tolerance)
            {
                return false;
            }
            // A point within the tolerance square around either endpoint is a hit. This also
            // returns before the division by f below when the point sits on start.
            if (IsPointInBox(start, tolerance, point))
            {
                return true;
            }
            if (IsPointInBox(end, tolerance, point))
            {
                return true;
            }
            // For an axis-aligned segment the widened box check above has already passed, so these
            // branches return true.
            if (start.Y == end.Y)
            {
                if (point.X >= Math.Min(start.X, end.X) - tolerance && point.X <= Math.Max(start.X, end.X) + tolerance)
                {
                    return true;
                }
                return false;
            }
            else if (start.X == end.X)
            {
                if (point.Y >= Math.Min(start.Y, end.Y) - tolerance && point.Y <= Math.Max(start.Y, end.Y) + tolerance)
                {
                    return true;
                }
                return false;
            }

            // Applies the law of cosines to triangle start, end, point. a2 is the squared side
            // opposite start, q is |start→end|² and r is |start→point|², so cos is the cosine of
            // the angle at start.
            double a2 = Math.Pow(end.X - point.X, 2d) + Math.Pow(end.Y - point.Y, 2d);

            double q = Math.Pow(start.X - end.X, 2d) + Math.Pow(start.Y - end.Y, 2d);

            double e = Math.Sqrt(q);

            double r = Math.Pow(start.X - point.X, 2d) + Math.Pow(start.Y - point.Y, 2d);

            double f = Math.Sqrt(r);

            double cos = (a2 - q - r) / (-2 * e * f);

            // Clamped because rounding can push the ratio slightly outside [−1,1], where Acos
            // returns NaN.
            if (cos > 1)
            {
                cos = 1;
            }
            else if (cos < -1)
            {
                cos = -1;
            }

            // The sine of the angle at start times |start→point| is the perpendicular distance to
            // the line. Example: start (0,0), end (4,4), point (2,3) gives a2=5, q=32, r=13,
            // cos≈0.981 and distance≈0.707, so a tolerance of 1 returns true.
            double ct = Math.Sin(Math.Acos(cos));

            if (ct * f > tolerance)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 判断一个点撞框
        /// </summary>
        public static bool IsPointInBox(Coordinate center, float halfSize, Coordinate point)
        {
            // Inclusive test against the square of half-side halfSize centred on center.
            double minX = center.X - halfSize;
            double maxX = center.X + halfSize;
            if (point.X < minX || point.X > maxX)
            {
                return false;
            }
            double minY = center.Y - halfSize;
            double maxY = center.Y + halfSize;
            if (point.Y < minY || point.Y > maxY)
            {
                return false;
            }
            return true;
        }



        public static float RadiansToDegreesSingle(float radians)
        {
            // Float variant of RadiansToDegrees, using the same factor.
            float d = (float)(radians * 57.29577951308232);
            return d;
        }


        public static float DegreesToRadiansSingle(float degrees)
        {
            float ret = (float)(degrees * 0.017453292519943295);
            return ret;
        }

        public static CoordinateList ComputeParallelOffsetRing(Coordinate start, Coordinate end, double distance)
        {
            // Builds a rectangle around the segment by offsetting each end by distance along the
            // perpendicular at angle + 90, and by −distance the other way. The order p1, p2, p4,
            // p3 walks one long side and back along the other, and the ring is not closed.
            // Example: (0,0)–(10,0) with distance 2 gives (0,2), (10,2), (10,−2), (0,−2).
            double hudu = AngleBetweenDegrees(start, end);
            Coordinate p1 = ProjectByAngle(start, distance, hudu + 90);
            Coordinate p2 = ProjectByAngle(end, distance, hudu + 90);
            Coordinate p3 = ProjectByAngle(start, -distance, hudu + 90);
            Coordinate p4 = ProjectByAngle(end, -distance, hudu + 90);
            return new CoordinateList
            {
                p1, p2,  p4,p3, 
            };
        }

        public static Segment RotateSegment(Segment linePts, double r, int offsetSides)
        {
            //线段角度
            double hudu = AngleBetweenDegrees(linePts.Start, linePts.End);
            // Both endpoints move by r in direction angle + offsetSides·90 degrees, so the
            // segment's direction is unchanged. With Y up, 1 shifts left, −1 shifts right and 0
            // moves along the segment. Example: (0,0)–(10,0) with r 3 and offsetSides 1 gives
            // (0,3)–(10,3).
            Coordinate coordinate = ProjectByAngle(linePts.Start, r, hudu + offsetSides * 90);
            Coordinate pp2 = ProjectByAngle(linePts.End, r, hudu + offsetSides * 90);

            //开始点

            return new Segment(coordinate, pp2);
        }


        public static void SortByPolarAngle(Coordinate origin, ref List<Coordinate> list)
        {
            // Sorts the caller's list in place by angle around origin. A precedes B when B lies
            // counterclockwise of A, and collinear pairs put the nearer point first. The ordering
            // relies on all points lying in a half-plane about origin, as in ComputeConvexHull
            // where origin is the lowest point.
            list.Sort((A, B) =>
            {
                double dXyAXpt = CrossOrientation(origin, A, B); //与第一点A点组成的向量与与B1的向量求叉乘
                if (dXyAXpt > 0)
                {
                    return -1;
                }
                if (dXyAXpt < 0)
                {
                    return 1;
                }
                else
                {
                    double disA = FloatDistance(origin, A);   //第一点与A点的距离
                    double disB = FloatDistance(origin, B);  //第一点与B的距离
                    return disA.CompareTo(disB);
                }
            }
            );

        }
        /// <summary>
        ///  用 Graham 扫描法，求凸包（OpenCV的api叫convexHull）
        /// </summary>
        public static CoordinateList ComputeConvexHull(List<Coordinate> points)
        {
            //先按Y大小排序
            points.Sort((a, b) =>
            {
                // Sorts by lowest Y first, then lower X, so points[0] becomes the pivot of the
                // scan.
                if (a.Y != b.Y)
                {
                    return a.Y.CompareTo(b.Y);
                }
                else
                {
                    return a.X.CompareTo(b.X);
                }
            });


            CoordinateList result = new CoordinateList();

            // An empty list gives an empty result. At least three input points are needed, because
            // after the pivot is removed points[1] must exist or the List indexer throws.
            if (points.Count > 0)
            {
                result.Add(points[0]);
                // The caller's list is sorted, loses its first element, and is left in polar
                // order.
                points.RemoveAt(0);

                SortByPolarAngle(result[0], ref points);
                result.Add(points[0]);
                result.Add(points[1]);

                int index = 2;
                while (index < points.Count)
                {
                    // Graham scan: pops the top while the last two hull points and the candidate
                    // do not turn strictly counterclockwise, which also drops collinear points.
                    // Example: with (0,0), (2,0), (1,1), (2,2), (0,2), (1,1) is popped when (2,2)
                    // arrives. The hull (0,0), (2,0), (2,2), (0,2) runs counterclockwise with Y up
                    // and is not closed.
                    while (result.Count > 1 &&
                        CrossOrientation(result[result.Count - 2], result[result.Count - 1], points[index])
                        <= 0)
                    {
                        result.RemoveAt(result.Count - 1);
                    }
                    result.Add(points[index]);
                    index++;
                }
            }

            return result;
        }

        /// <summary>
        /// 求多边形面积
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static double ComputeRingArea(CoordinateList points)
        {
            int i, j;
            double p;
            double S = 0;
            double value = 0;
            int count = points.Count;
            // Fewer than three points give 0.
            if (count < 3)
            {
                return value;
            }

            // Shoelace formula with j trailing i, starting at the last vertex so the closing edge
            // is included; a repeated first vertex adds a zero term. The absolute value makes the
            // area independent of orientation. Example: (0,0), (4,0), (4,4), (0,4) gives S=32 and
            // area 16.
            j = count - 1;
            for (i = 0; i < count; i++)
            {
                p = points[j].X * points[i].Y - points[i].X * points[j].Y;
                S += p;
                j = i;
            }
            value = Math.Abs(S / 2);
            return value;
        }
        /// <summary>
        /// 判断多边形是否为顺时针方向
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static bool IsClockwise(CoordinateList points)
        {
            int i, j;
            double p;
            double S = 0;
            int count = points.Count;
            if (count < 3)
            {
                return false;
            }

            j = count - 1;
            for (i = 0; i < count; i++)
            {
                p = points[j].X * points[i].Y - points[i].X * points[j].Y;
                S += p;
                j = i;
            }
            // Uses the same shoelace sum: negative means clockwise with Y up, and with Y down on
            // screen the visual sense is reversed. Zero area and fewer than three points return
            // false.
            return (S / 2 < 0);
        }

        /// <summary>
        /// 求多边形的周长
        /// </summary>
        /// <returns></returns>
        public static double ComputePerimeter(CoordinateList points)
        {
            int i, j;
            double angle = 0;
            int count = points.Count;
            // j starts at the last vertex so the closing edge is summed. An empty list returns 0,
            // and a repeated first vertex adds a zero-length edge.
            j = count - 1;
            for (i = 0; i < count; i++)
            {
                angle += Math.Sqrt((points[i].X - points[j].X) * (points[i].X - points[j].X) + (points[i].Y - points[j].Y) * (points[i].Y - points[j].Y));
                j = i;
            }
            return angle;
        }


        /// <summary>
        /// 求一个曲线的长度
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static double ComputeLineLength(CoordinateList points)
        {
            double r = 0;
            int c = points.Count;
            // Sums an open polyline with no closing edge, so fewer than two points give 0.
            for (int i = 1; i < c; i++)
            {
                r += Math.Sqrt((points[i - 1].X - points[i].X) * (points[i - 1].X - points[i].X) + (points[i - 1].Y - points[i].Y) * (points[i - 1].Y - points[i].Y));
            }
            return r;
        }


        /// <summary>
        /// 判断点与多边形的位置关系（转角法）：0在外，1在内，2在顶点或多边形上，3在边上
        /// </summary>
        /// <param name="point"></param>
        /// <param name="ring"></param>
        /// <returns></returns>
        public static int ClassifyPointInRing(Coordinate point, CoordinateList ring)
        {
            // Winding-angle method: sums the signed angle each edge subtends at the point.
            // Example: square (0,0), (2,0), (2,2), (0,2) and point (1,1): each edge subtends +π/2,
            // the sum is 2π and the result is 1. An empty ring gives a sum of 0 and the result 0.
            int result = -1;
            Coordinate p1 = new Coordinate();
            Coordinate p2 = new Coordinate();
            double sum = 0, angle;
            for (int i = 0, j = ring.Count; i < j; i++)
            {
                // Edge i runs from ring[i] (p2) to ring[(i+1) % Count] (p1), and the modulo closes
                // the ring.
                p1.X = ring[((i + 1) % j)].X;
                p1.Y = ring[((i + 1) % j)].Y;
                p2.X = ring[i % j].X;
                p2.Y = ring[i % j].Y;


                // double.Epsilon is the smallest positive double, so this is in effect an exact
                // vertex match, and a hit returns 2.
                if ((Math.Abs(point.X - p1.X) < double.Epsilon && Math.Abs(point.Y - p1.Y) < double.Epsilon) ||
                    (Math.Abs(point.X - p2.X) < double.Epsilon && Math.Abs(point.Y - p2.Y) < double.Epsilon))
                {
                    result = 2;  //点在多边形上
                    break;
                }
                // The subtended angle is the difference of the polar angles from the point to the
                // two vertices, converted to radians. A value within 1e-5 of ±π means the point
                // lies between the vertices on that edge, returned as 3.
                angle = DegreesToRadians(AngleBetweenDegrees(point, p1) - AngleBetweenDegrees(point, p2));
                if (Math.Abs(Math.Abs(angle) - Math.PI) < 0.00001)
                {
                    result = 3;  //点在多边形一条边上
                    break;
                }
                // Brings the angle into [−π, π] so each edge contributes its smaller signed turn.
                if (angle > Math.PI)
                    angle -= Math.PI * 2;
                if (angle < -Math.PI)
                    angle = Math.PI * 2 + angle;
                sum += angle;
            }
            if (result != -1)
            {
                return result;
            }
            // A sum near 0 means outside and near ±2π means inside; anything else returns 2.
            if (Math.Abs(sum) < 0.00001)
                return 0;  //点在多边形外
            if (Math.Abs(Math.Abs(sum) - Math.PI * 2) < 0.00001)
                return 1;   //点在多边形内
            else
                return 2;  //点在多边形上
        }

      

       
     

        /// <summary>
        /// 翻转列表点集
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static void ReverseCoordinates(ref CoordinateList points)
        {
            int length = points.Count;
            // Swaps pairs from both ends toward the middle in place, and with an odd count the
            // middle element stays put.
            for (int i = 0; i < length / 2; i++)
            {
                Coordinate tpm = points[length - 1 - i];
                points[length - 1 - i] = points[i];
                points[i] = tpm;
            }
        }

        /// <summary>
        /// 多边形自交后得到的非自交图形
        /// </summary>
        public static bool SplitSelfIntersectingRing(CoordinateList ring, ref IList<CoordinateList> results)
        {
            bool flag = false;
            double in_x = 0, in_y = 0;

            // A ring of fewer than four points has no non-adjacent edge pair, so it is added
            // unchanged.
            if (ring.Count < 4)
            {
                results.Add(ring);
                return flag;
            }
            int pointNumber = ring.Count;
            CoordinateList newPointList = new CoordinateList(ring);
            // Edge i runs from vertex i−1 to vertex i % pointNumber, so i = pointNumber is the
            // closing edge. j starts at i + 2 to skip the neighbouring edge, and for i = 1 it
            // stops before the closing edge, which also touches vertex 0.
            for (int i = 1; i < pointNumber + 1; i++)
            {
                for (int j = i + 2; j < (i == 1 ? pointNumber : pointNumber + 1); j++)
                {

                    // Uses the strict segment test (both extend flags false), and the first
                    // crossing found splits the ring.
                    if (ComputeLineIntersection(ring[(i - 1) % pointNumber], ring[i % pointNumber],
                        ring[(j - 1) % pointNumber], ring[j % pointNumber],
                        ref in_x, ref in_y, false, false))
                    {
                        Coordinate intersection = new Coordinate(in_x, in_y);
                        // Inserting at j before i keeps index i valid. The list becomes vertices
                        // 0..i−1, X, vertices i..j−1, X, vertices j onward. Positions i..j hold
                        // one loop (X, then vertices i..j−1), and the rest, including the second
                        // X, form the other.
                        newPointList.Insert(j, intersection);
                        newPointList.Insert(i, intersection);
                        CoordinateList newPointList1 = new CoordinateList();
                        CoordinateList newPointList2 = new CoordinateList();
                        for (int m = 0; m < newPointList.Count; m++)
                        {
                            if (m < j + 1 && m >= i)
                            {
                                newPointList1.Add(newPointList[m]);
                            }
                            else
                            {
                                newPointList2.Add(newPointList[m]);
                            }
                        }
                        // Each half is split recursively until no crossing remains, and only
                        // crossing-free pieces reach results. Example: the bowtie (0,0), (2,2),
                        // (2,0), (0,2) crosses at (1,1) and yields (1,1), (2,2), (2,0) and (0,0),
                        // (1,1), (0,2).
                        SplitSelfIntersectingRing(newPointList1, ref results);
                        SplitSelfIntersectingRing(newPointList2, ref results);
                        flag = true;
                        break;
                    }

                }
                if (flag)
                {
                    break;
                }
            }

            if (!flag)
            {
                results.Add(ring);
            }
            // True when this call split the ring, false when the ring was added whole.
            return flag;
        }

        /// <summary>
        /// 两个pcList求交点
        /// </summary>
        public static bool FindEdgeIntersections(List<CoordinateList> pcList1, List<CoordinateList> pcList2, ref List<CoordinateList> besectPoint, ref List<CoordinateList> pcNew)
        {
            bool flag = false;

            List<CoordinateList> first = new List<CoordinateList>(pcList1);
            List<CoordinateList> second = new List<CoordinateList>(pcList2);

            for (int i = 0; i < first.Count; i++)
            {
                for (int j = 0; j < second.Count; j++)
                { }
            }

            return flag;
        }
        #endregion
    #endregion
    }
}
