/*
 * Static 2D helpers over AutoCAD vectors and NetTopologySuite coordinates that ignore Z and build
 * polygon predicates in layers. The signed-area tests (Cross, Orientation3D) feed
 * SegmentsIntersect, which drives a ray-casting point-in-polygon test, and those two combine into
 * segment-inside, segment-touches, polygon-inside and overlap checks. Polygons are vertex lists,
 * and each predicate adds the edge from the last vertex back to the first, so lists need not
 * repeat the first vertex. Other members compute distances, projections, angles, a Graham-scan
 * convex hull, line intersections, and AutoCAD arcs and polyline bulges. No state is kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using NetTopologySuite.Geometries;

namespace Geometry.Polygons
{
	/// <summary>
	/// Holds only static members, so no instance is ever needed.
	/// </summary>
	internal class PolygonGeometry
	{
		/// <summary>
		/// 返回点相对于直线的叉积（三角形面积的两倍，带符号）
		/// </summary>
		/// <param name="lineStart"></param>
		/// <param name="lineEnd"></param>
		/// <param name="point"></param>
		/// <returns></returns>
		private static double Cross(Vector3d lineStart, Vector3d lineEnd, Vector3d point)
		{
			// Equals the negated Orientation3D value, so a positive result means the point is
			// right of lineStart→lineEnd; callers only compare its sign with zero or with the sign
			// of another call.
			return (point.X - lineStart.X) * (lineEnd.Y - lineStart.Y) - (lineEnd.X - lineStart.X) * (point.Y - lineStart.Y);
		}

		/// <summary>
		/// 判断点是否在线段两端点构成的矩形内
		/// </summary>
		/// <param name="lineStart"></param>
		/// <param name="lineEnd"></param>
		/// <param name="point"></param>
		/// <returns></returns>
		private static bool IsInBoundingBox(Vector3d lineStart, Vector3d lineEnd, Vector3d point)
		{
			// Inclusive on all four sides, so a point on the box edge matches, and a zero-width
			// box for a vertical or horizontal segment still matches points on it.
			return Math.Min(lineStart.X, lineEnd.X) <= point.X && point.X <= Math.Max(lineStart.X, lineEnd.X) && Math.Min(lineStart.Y, lineEnd.Y) <= point.Y && point.Y <= Math.Max(lineStart.Y, lineEnd.Y);
		}

		/// <summary>
		/// 返回两条线段是否相交
		/// </summary>
		/// <param name="p1">线段1的1个点</param>
		/// <param name="p2">线段1的1个点</param>
		/// <param name="q1">线段2的1个点</param>
		/// <param name="q2">线段2的1个点</param>
		/// <returns></returns>
		public static bool SegmentsIntersect(Vector3d p1, Vector3d p2, Vector3d q1, Vector3d q2)
		{
			// Each side value is the signed area of one segment's endpoint against the other
			// segment's line; opposite signs mean the endpoints straddle that line.
			double p1Side = PolygonGeometry.Cross(q1, q2, p1);
			double p2Side = PolygonGeometry.Cross(q1, q2, p2);
			double q1Side = PolygonGeometry.Cross(p1, p2, q1);
			double q2Side = PolygonGeometry.Cross(p1, p2, q2);
			// A proper crossing needs both segments to straddle each other strictly, e.g.
			// (0,0)-(2,2) against (0,2)-(2,0) gives p sides 4 and -4 and q sides -4 and 4, so it
			// returns true.
			if ((p1Side > 0.0 && p2Side < 0.0) || (p1Side < 0.0 && p2Side > 0.0))
			{
				if ((q1Side > 0.0 && q2Side < 0.0) || (q1Side < 0.0 && q2Side > 0.0))
				{
					return true;
				}
			}
			// Touching cases: an endpoint exactly collinear with the other segment (exact zero, no
			// tolerance) and inside its inclusive bounding box counts as an intersection, so
			// shared vertices and collinear overlaps return true.
			if (p1Side == 0.0 && PolygonGeometry.IsInBoundingBox(q1, q2, p1))
			{
				return true;
			}
			if (p2Side == 0.0 && PolygonGeometry.IsInBoundingBox(q1, q2, p2))
			{
				return true;
			}
			if (q1Side == 0.0 && PolygonGeometry.IsInBoundingBox(p1, p2, q1))
			{
				return true;
			}
			if (q2Side == 0.0 && PolygonGeometry.IsInBoundingBox(p1, p2, q2))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 返回三角形中点到第三边的距离
		/// </summary>
		/// <param name="point"></param>
		/// <param name="lineStart"></param>
		/// <param name="lineEnd"></param>
		/// <returns></returns>
		public static double TriangleHeight(Vector3d point, Vector3d lineStart, Vector3d lineEnd)
		{
			// Heron's formula gives the area from the three side lengths, then height =
			// 2·area/base. For point (0,4) and base (0,0)-(3,0): sides 4, 5, 3, half perimeter 6,
			// area √(6·2·1·3) = 6, height 12/3 = 4.
			double lengthToStart = PolygonGeometry.Distance2D(point, lineStart);
			double lengthToEnd = PolygonGeometry.Distance2D(point, lineEnd);
			double baseLength = PolygonGeometry.Distance2D(lineStart, lineEnd);
			double halfPerimeter = (lengthToStart + lengthToEnd + baseLength) / 2.0;
			// Math.Max clamps a product that rounding pushes slightly below zero for collinear
			// points; a zero-length base gives 0/0, i.e. NaN.
			return Math.Sqrt(Math.Max(0.0, halfPerimeter * (halfPerimeter - lengthToStart) * (halfPerimeter - lengthToEnd) * (halfPerimeter - baseLength))) * 2.0 / baseLength;
		}

		/// <summary>
		/// 判断点在直线上的垂足是否落在线段范围内
		/// </summary>
		/// <param name="point"></param>
		/// <param name="lineStart"></param>
		/// <param name="lineEnd"></param>
		/// <returns></returns>
		public static bool IsProjectionOnSegment(Vector3d point, Vector3d lineStart, Vector3d lineEnd)
		{
			// Tests the foot against the segment's inclusive bounding box; for a point on the line
			// through the segment this is the same as lying between the endpoints.
			Vector3d foot = PolygonGeometry.PerpendicularFoot(point, lineStart, lineEnd);
			return foot.X >= Math.Min(lineStart.X, lineEnd.X) && foot.X <= Math.Max(lineStart.X, lineEnd.X) && foot.Y >= Math.Min(lineStart.Y, lineEnd.Y) && foot.Y <= Math.Max(lineStart.Y, lineEnd.Y);
		}

		/// <summary>
		/// 返回点在直线上的投影点
		/// </summary>
		/// <param name="point"></param>
		/// <param name="lineStart"></param>
		/// <param name="lineEnd"></param>
		/// <returns></returns>
		public static Coordinate ProjectToLine(Coordinate point, Coordinate lineStart, Coordinate lineEnd)
		{
			double dx = lineStart.X - lineEnd.X;
			double dy = lineStart.Y - lineEnd.Y;
			// dx and dy point from lineEnd toward lineStart; a base shorter than 1e-8 on both axes
			// returns the lineStart instance itself.
			if (Math.Abs(dx) < 1E-08 && Math.Abs(dy) < 1E-08)
			{
				return lineStart;
			}
			// ratio is the projection parameter along (lineStart − lineEnd). For start (0,0), end
			// (2,0), point (1,5): ratio = −2/4 = −0.5, giving (0 + 1, 0) = (1,0). The result is a
			// new CoordinateZ with Z 0.
			double ratio = (point.X - lineStart.X) * (lineStart.X - lineEnd.X) + (point.Y - lineStart.Y) * (lineStart.Y - lineEnd.Y);
			ratio /= dx * dx + dy * dy;
			return new CoordinateZ(lineStart.X + ratio * dx, lineStart.Y + ratio * dy, 0.0);
		}

		/// <summary>
		/// 返回点到两点垂直连线的点
		/// </summary>
		/// <param name="point">点</param>
		/// <param name="lineStart">直线</param>
		/// <param name="lineEnd">直线</param>
		/// <returns></returns>
		public static Vector3d PerpendicularFoot(Vector3d point, Vector3d lineStart, Vector3d lineEnd)
		{
			// Writes the line through both endpoints as A·x + B·y + C = 0.
			double lineA = lineEnd.Y - lineStart.Y;
			double lineB = lineStart.X - lineEnd.X;
			double lineC = lineEnd.X * lineStart.Y - lineStart.X * lineEnd.Y;
			// A degenerate line returns the zero vector rather than either endpoint.
			if (lineA * lineA + lineB * lineB < 1E-13)
			{
				return new Vector3d(0.0, 0.0, 0.0);
			}
			// A point already on the line within 1e-13 is returned as is, with Z set to 0.
			if (Math.Abs(lineA * point.X + lineB * point.Y + lineC) < 1E-13)
			{
				return new Vector3d(point.X, point.Y, 0.0);
			}
			// For start (0,0), end (2,0), point (1,5): A = 0, B = −2, C = 0, so foot = (4·1/4,
			// 0/4) = (1,0).
			double footX = (lineB * lineB * point.X - lineA * lineB * point.Y - lineA * lineC) / (lineA * lineA + lineB * lineB);
			double footY = (-lineA * lineB * point.X + lineA * lineA * point.Y - lineB * lineC) / (lineA * lineA + lineB * lineB);
			return new Vector3d(footX, footY, 0.0);
		}

		/// <summary>
		/// 计算两个点的距离
		/// </summary>
		/// <param name="first"></param>
		/// <param name="second"></param>
		/// <returns></returns>
		public static double Distance2D(Vector3d first, Vector3d second)
		{
			// Ignores Z.
			return Math.Sqrt((first.X - second.X) * (first.X - second.X) + (first.Y - second.Y) * (first.Y - second.Y));
		}

		/// <summary>
		/// 计算两个二维向量的叉积
		/// </summary>
		/// <param name="first"></param>
		/// <param name="second"></param>
		/// <returns></returns>
		public static double CrossProduct2D(Vector2d first, Vector2d second)
		{
			// Z component of the 3D cross product; positive when second is counterclockwise from
			// first.
			return first.X * second.Y - second.X * first.Y;
		}

		/// <summary>
		/// 三角面积
		/// </summary>
		/// <param name="lineStart"></param>
		/// <param name="lineEnd"></param>
		/// <param name="point"></param>
		/// <returns>返回值大于0 表示落在左侧， 小于0表示落在右侧，等于0表示落在线上</returns>
		public static double Orientation3D(Vector3d lineStart, Vector3d lineEnd, Vector3d point)
		{
			// Twice the signed triangle area, Z ignored. Example: line (0,0)→(1,0) and point (0,1)
			// give 1·1 − 0·0 = 1, the left side.
			return (lineEnd.X - lineStart.X) * (point.Y - lineStart.Y) - (point.X - lineStart.X) * (lineEnd.Y - lineStart.Y);
		}

		/// <summary>
		/// 三角面积
		/// </summary>
		/// <param name="lineStart"></param>
		/// <param name="lineEnd"></param>
		/// <param name="point"></param>
		/// <returns>返回值大于0 表示落在左侧， 小于0表示落在右侧，等于0表示落在线上</returns>
		public static double Orientation2D(Vector2d lineStart, Vector2d lineEnd, Vector2d point)
		{
			return (lineEnd.X - lineStart.X) * (point.Y - lineStart.Y) - (point.X - lineStart.X) * (lineEnd.Y - lineStart.Y);
		}

		/// <summary>
		/// 对点集points以origin为中心按照逆时针顺序排序，同方向的按距离由近到远
		/// </summary>
		/// <param name="origin"></param>
		/// <param name="points"></param>
		public static void SortByAngle(Vector3d origin, ref List<Vector3d> points)
		{
			// Sorts in place: A comes before B when B lies left of origin→A, i.e. counterclockwise
			// from A. This order is consistent only when all points lie within a half-plane seen
			// from origin, as ConvexHull ensures by using the lowest point; points on the same ray
			// go nearer first.
			points.Sort((A, B) =>
			{
				double side = PolygonGeometry.Orientation3D(origin, A, B);
				if (side > 0.0)
				{
					return -1;
				}
				if (side < 0.0)
				{
					return 1;
				}
				double distanceA = PolygonGeometry.Distance2D(origin, A);
				double distanceB = PolygonGeometry.Distance2D(origin, B);
				return distanceA.CompareTo(distanceB);
			});
		}

		/// <summary>
		/// 计算点集的凸包,即：求一组点（散点）的最外侧的点，然后按照顺时针或者逆时针连接该点集，形成一个最小多变形面
		/// </summary>
		/// <param name="points">顺时针或逆时针的Vector3d点集</param>
		public static List<Vector3d> ConvexHull(List<Vector3d> points)
		{
			// Sorts the caller's list in place by Y then X and later removes its first element, so
			// the input list is changed; that first entry is the lowest, leftmost point and always
			// on the hull.
			points.Sort((A, B) =>
			{
				if (A.Y == B.Y)
				{
					return A.X.CompareTo(B.X);
				}
				return A.Y.CompareTo(B.Y);
			});
			List<Vector3d> res = new List<Vector3d>();
			if (points.Count > 0)
			{
				res.Add(points[0]);
				points.RemoveAt(0);
				PolygonGeometry.SortByAngle(res[0], ref points);
				// Seeds the stack with the first two points in angular order; with two or fewer
				// remaining the loop never runs and res holds every input point.
				res.AddRange(points.GetRange(0, Math.Min(2, points.Count)));
				int i = 2;
				while (i < points.Count)
				{
					// Pops while the last two hull points and the candidate do not turn strictly
					// left, which also drops collinear points. Trace for
					// (0,0),(2,0),(1,1),(2,2),(0,2): angular order (2,0),(1,1),(2,2),(0,2); adding
					// (2,2) gives orientation −2, so (1,1) is popped; (0,2) turns left; result
					// (0,0),(2,0),(2,2),(0,2).
					while (res.Count > 1 && PolygonGeometry.Orientation3D(res[res.Count - 2], res[res.Count - 1], points[i]) <= 0.0)
					{
						res.RemoveAt(res.Count - 1);
					}
					res.Add(points[i]);
					i++;
				}
			}
			return res;
		}

		/// <summary>
		/// 判断点是否在范围内
		/// </summary>
		/// <param name="point"></param>
		/// <param name="PolygonEdge">多边形点 逆时针</param>
		/// <returns></returns>
		public static bool IsPointInPolygon(Vector3d point, List<Vector3d> PolygonEdge)
		{
			// Fewer than three vertices is never inside.
			if (PolygonEdge.Count < 3)
			{
				return false;
			}
			// End of a horizontal ray from the point toward negative X; the point is inside when
			// this ray crosses an odd number of edges.
			Vector3d startVec = new Vector3d(double.MinValue, point.Y, 0.0);
			int crossings = 0;
			for (int i = 1; i < PolygonEdge.Count; i++)
			{
				// Edges whose first vertex lies exactly at the point's height are skipped, so a
				// vertex on the ray counts only through the edge that ends at it.
				if (point.Y != PolygonEdge[i - 1].Y && PolygonGeometry.SegmentsIntersect(PolygonEdge[i - 1], PolygonEdge[i], point, startVec))
				{
					crossings++;
				}
			}
			// The closing edge is treated as starting at the last vertex, matching the skip rule
			// above.
			if (point.Y != PolygonEdge[PolygonEdge.Count - 1].Y && PolygonGeometry.SegmentsIntersect(PolygonEdge[0], PolygonEdge[PolygonEdge.Count - 1], point, startVec))
			{
				crossings++;
			}
			// Example: square (0,0),(2,0),(2,2),(0,2) and point (1,1): only the closing edge at x
			// = 0 meets the ray, one crossing, so inside.
			return crossings % 2 == 1;
		}

		/// <summary>
		/// 判断点是否在直线上，这里允许误差
		/// </summary>
		/// <param name="point"></param>
		/// <param name="lineOnePoint"></param>
		/// <param name="lineTwoPoint"></param>
		/// <param name="maxOffset"></param>
		/// <returns></returns>
		public static bool IsPointOnSegment(Vector3d point, Vector3d lineOnePoint, Vector3d lineTwoPoint, float maxOffset)
		{
			bool result = false;
			// The tolerance applies to the perpendicular distance from TriangleHeight; the
			// bounding-box test is exact and inclusive. A zero-length segment makes the height
			// NaN, and NaN < maxOffset is false, so the result is false.
			if (PolygonGeometry.TriangleHeight(point, lineOnePoint, lineTwoPoint) < maxOffset && Math.Min(lineOnePoint.X, lineTwoPoint.X) <= point.X && point.X <= Math.Max(lineOnePoint.X, lineTwoPoint.X) && Math.Min(lineOnePoint.Y, lineTwoPoint.Y) <= point.Y && point.Y <= Math.Max(lineOnePoint.Y, lineTwoPoint.Y))
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// 判断线是否两点都在范围内
		/// </summary>
		/// <param name="vectorOne"></param>
		/// <param name="vectorTwo"></param>
		/// <param name="PolygonEdge"></param>
		/// <returns></returns>
		public static bool IsSegmentInside(Vector3d vectorOne, Vector3d vectorTwo, List<Vector3d> PolygonEdge)
		{
			// Both endpoints must be inside and the segment must meet no edge; since
			// SegmentsIntersect counts touching, a segment touching the boundary is not inside.
			if (PolygonGeometry.IsPointInPolygon(vectorOne, PolygonEdge) && PolygonGeometry.IsPointInPolygon(vectorTwo, PolygonEdge))
			{
				bool flag = true;
				for (int i = 1; i < PolygonEdge.Count; i++)
				{
					if (PolygonGeometry.SegmentsIntersect(vectorOne, vectorTwo, PolygonEdge[i - 1], PolygonEdge[i]))
					{
						flag = false;
						break;
					}
				}
				if (PolygonGeometry.SegmentsIntersect(vectorOne, vectorTwo, PolygonEdge[PolygonEdge.Count - 1], PolygonEdge[0]))
				{
					flag = false;
				}
				return flag;
			}
			return false;
		}

		/// <summary>
		/// 判断线是否相交
		/// </summary>
		/// <param name="vectorOne"></param>
		/// <param name="vectorTwo"></param>
		/// <param name="PolygonEdge"></param>
		/// <returns></returns>
		public static bool SegmentTouchesPolygon(Vector3d vectorOne, Vector3d vectorTwo, List<Vector3d> PolygonEdge)
		{
			// Either endpoint inside is enough; otherwise any edge contact, touching included,
			// returns true.
			if (PolygonGeometry.IsPointInPolygon(vectorOne, PolygonEdge) || PolygonGeometry.IsPointInPolygon(vectorTwo, PolygonEdge))
			{
				return true;
			}
			bool result = false;
			// Guards the closing-edge indexing below against an empty or too-short list.
			if (PolygonEdge.Count < 3)
			{
				return false;
			}
			for (int i = 1; i < PolygonEdge.Count; i++)
			{
				if (PolygonGeometry.SegmentsIntersect(vectorOne, vectorTwo, PolygonEdge[i - 1], PolygonEdge[i]))
				{
					result = true;
					break;
				}
			}
			if (PolygonGeometry.SegmentsIntersect(vectorOne, vectorTwo, PolygonEdge[PolygonEdge.Count - 1], PolygonEdge[0]))
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// 判断面是否在面内
		/// </summary>
		/// <param name="PolygonEdge1">内部面</param>
		/// <param name="PolygonEdge2">外部面</param>
		/// <returns></returns>
		public static bool IsPolygonInside(List<Vector3d> PolygonEdge1, List<Vector3d> PolygonEdge2)
		{
			// Every edge of the first polygon, closing edge included, must pass IsSegmentInside
			// against the second; the first failure breaks out with false.
			if (PolygonEdge1.Count < 3)
			{
				return false;
			}
			bool result = false;
			for (int i = 1; i < PolygonEdge1.Count; i++)
			{
				if (PolygonGeometry.IsSegmentInside(PolygonEdge1[i - 1], PolygonEdge1[i], PolygonEdge2))
				{
					result = true;
					continue;
				}
				result = false;
				break;
			}
			if (!PolygonGeometry.IsSegmentInside(PolygonEdge1[PolygonEdge1.Count - 1], PolygonEdge1[0], PolygonEdge2))
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// 判断面是否相交
		/// </summary>
		/// <param name="PolygonEdge1">面</param>
		/// <param name="PolygonEdge2"></param>
		/// <returns></returns>
		public static bool PolygonsOverlap(List<Vector3d> PolygonEdge1, List<Vector3d> PolygonEdge2)
		{
			if (PolygonEdge1.Count < 3)
			{
				return false;
			}
			// Catches the second polygon lying wholly inside the first, where no edge of the first
			// touches it.
			bool result = PolygonEdge2.Count > 0 && PolygonGeometry.IsPointInPolygon(PolygonEdge2[0], PolygonEdge1);
			for (int i = 1; i < PolygonEdge1.Count; i++)
			{
				// Any edge of the first with an endpoint inside the second, or touching one of its
				// edges, means overlap; this covers the first polygon inside the second and
				// crossing boundaries.
				if (PolygonGeometry.SegmentTouchesPolygon(PolygonEdge1[i - 1], PolygonEdge1[i], PolygonEdge2))
				{
					result = true;
					break;
				}
			}
			if (PolygonGeometry.SegmentTouchesPolygon(PolygonEdge1[PolygonEdge1.Count - 1], PolygonEdge1[0], PolygonEdge2))
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// 求出点cenPoint 沿着点newPoint方向旋转offset角度、按distance倍距离的坐标
		/// </summary>
		/// <param name="cenPoint"></param>
		/// <param name="newPoint"></param>
		/// <param name="offset"></param>
		/// <param name="distance"></param>
		/// <returns></returns>
		public static Vector3d RotatePoint(Vector3d cenPoint, Vector3d newPoint, double offset, double distance)
		{
			// Rotates the vector cenPoint→newPoint clockwise by offset radians, scales it by
			// distance and adds it back to cenPoint. Example: cen (0,0), new (1,0), offset π/2,
			// distance 2 gives (0,−2).
			double offsetX = distance * (newPoint.X - cenPoint.X) * Math.Cos(offset) + distance * (newPoint.Y - cenPoint.Y) * Math.Sin(offset);
			double offsetY = -(distance * (newPoint.X - cenPoint.X)) * Math.Sin(offset) + distance * (newPoint.Y - cenPoint.Y) * Math.Cos(offset);
			return new Vector3d(cenPoint.X + offsetX, cenPoint.Y + offsetY, 0.0);
		}

		/// <summary>
		/// 求出两点间的绝对距离
		/// </summary>
		/// <param name="cenPoint"></param>
		/// <param name="newPoint"></param>
		/// <returns></returns>
		public static double AbsoluteDistance(Vector3d cenPoint, Vector3d newPoint)
		{
			// Differences are made absolute, so this is the plain Euclidean distance in XY.
			return PolygonGeometry.Distance(cenPoint, newPoint, true);
		}

		/// <summary>
		/// 求出两点间的距离
		/// </summary>
		/// <param name="cenPoint"></param>
		/// <param name="newPoint"></param>
		/// <param name="isAbsolute">是否取坐标差的绝对值</param>
		/// <returns></returns>
		public static double Distance(Vector3d cenPoint, Vector3d newPoint, bool isAbsolute)
		{
			double dx = cenPoint.X - newPoint.X;
			double dy = cenPoint.Y - newPoint.Y;
			if (isAbsolute)
			{
				dx = Math.Abs(dx);
				dy = Math.Abs(dy);
			}
			// When one difference is zero the other is returned directly, skipping the square
			// root; with isAbsolute false that value keeps its sign.
			if (dx == 0.0)
			{
				return dy;
			}
			if (dy == 0.0)
			{
				return dx;
			}
			return Math.Sqrt(Math.Pow(dx, 2.0) + Math.Pow(dy, 2.0));
		}

		/// <summary>
		/// 求出a点到b点的角度
		/// </summary>
		/// <param name="cenPoint"></param>
		/// <param name="newPoint"></param>
		/// <returns></returns>
		public static double AngleBetween(Vector3d cenPoint, Vector3d newPoint)
		{
			// Returns the direction from cenPoint to newPoint in radians within (−π, π];
			// coincident points fall into the dy = 0 branch and give π.
			double dy = newPoint.Y - cenPoint.Y;
			double dx = newPoint.X - cenPoint.X;
			if (dy == 0.0)
			{
				if (dx > 0.0)
				{
					return 0.0;
				}
				return Math.PI;
			}
			else
			{
				double angle;
				if (dx > 0.0)
				{
					angle = Math.Atan(dy / dx);
				}
				else
				{
					if (dx == 0.0)
					{
						if (dy > 0.0)
						{
							return Math.PI / 2.0;
						}
						return -1.5707963267948966;
					}
					else
					{
						// For dx < 0 the arctangent is shifted by π into the left half-plane and
						// the next line wraps it back. Example dx = dy = −1: π/4 + π = 5π/4, then
						// (5π/4 + π) mod 2π − π = −3π/4.
						angle = Math.Atan(dy / dx) + Math.PI;
					}
				}
				angle = (angle + Math.PI) % 6.2831853071795862 - Math.PI;
				return angle;
			}
		}

		/// <summary>
		/// 求出从点cenPoint 沿指向点newPoint的方向、两点距离乘以scale后的坐标
		/// </summary>
		/// <param name="cenPoint"></param>
		/// <param name="newPoint"></param>
		/// <param name="scale"></param>
		/// <returns></returns>
		public static Vector3d PointAtAngle(Vector3d cenPoint, Vector3d newPoint, double scale)
		{
			// Scale 1 lands on newPoint up to rounding, 0.5 on the midpoint, negative values on
			// the far side of cenPoint.
			double angle = PolygonGeometry.AngleBetween(cenPoint, newPoint);
			double distance = PolygonGeometry.AbsoluteDistance(cenPoint, newPoint);
			return new Vector3d(cenPoint.X + scale * distance * Math.Cos(angle), cenPoint.Y + scale * distance * Math.Sin(angle), 0.0);
		}

		/// <summary>
		/// 求两线段是否相交-解析几何方法求解
		/// </summary>
		/// <param name="vectorOne"></param>
		/// <param name="vectorTwo"></param>
		/// <param name="vectorThree"></param>
		/// <param name="vectorFour"></param>
		/// <param name="cenX">交点X</param>
		/// <param name="cenY">交点Y</param>
		/// <param name="IsCheckExtOne">是否判断第一条线段延伸</param>
		/// <param name="IsCheckExtTwo">是否判断第二条线段延伸</param>
		/// <returns></returns>
		public static bool TryIntersectLines(Vector3d vectorOne, Vector3d vectorTwo, Vector3d vectorThree, Vector3d vectorFour, ref double cenX, ref double cenY, bool IsCheckExtOne, bool IsCheckExtTwo)
		{
			double x1 = vectorOne.X;
			double x2 = vectorTwo.X;
			double x3 = vectorThree.X;
			double x4 = vectorFour.X;
			double y1 = vectorOne.Y;
			double y2 = vectorTwo.Y;
			double y3 = vectorThree.Y;
			double y4 = vectorFour.Y;
			double denominator = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);
			// Zero means parallel or collinear lines, and no point is reported even for
			// overlapping collinear segments; cenX and cenY are left unchanged whenever false is
			// returned.
			if (denominator == 0.0)
			{
				return false;
			}
			double numeratorOne = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
			double numeratorTwo = (x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3);
			// ratioOne and ratioTwo are the parameters of the meeting point along the first and
			// second segment, with 0 and 1 at their endpoints.
			double ratioOne = numeratorOne / denominator;
			double ratioTwo = numeratorTwo / denominator;
			// A set flag lifts the [0,1] limit for that segment, so the point may lie on its
			// extension; the point is always built from ratioOne. Example: (0,0)-(2,0) and
			// (1,−1)-(1,1): denominator 4, both ratios 0.5, point (1,0).
			if (!IsCheckExtOne && (ratioOne < 0.0 || ratioOne > 1.0))
			{
				return false;
			}
			if (!IsCheckExtTwo && (ratioTwo < 0.0 || ratioTwo > 1.0))
			{
				return false;
			}
			if (IsCheckExtOne || IsCheckExtTwo)
			{
				cenX = x1 + ratioOne * (x2 - x1);
				cenY = y1 + ratioOne * (y2 - y1);
				return true;
			}
			if (ratioOne >= 0.0 && ratioOne <= 1.0 && ratioTwo >= 0.0 && ratioTwo <= 1.0)
			{
				cenX = x1 + ratioOne * (x2 - x1);
				cenY = y1 + ratioOne * (y2 - y1);
				return true;
			}
			return false;
		}

		/// <summary>
		/// 线段 与 面边界的交点，取所有交点的中心点
		/// </summary>
		/// <param name="startPoint"></param>
		/// <param name="directionPoint">指向点</param>
		/// <param name="hullVectors"></param>
		/// <param name="cenVector">交点的中心点</param>
		/// <returns></returns>
		public static bool TryComputeCentroid(Vector3d startPoint, Vector3d directionPoint, List<Vector3d> hullVectors, ref Vector3d cenVector)
		{
			// Collects the segment's intersection with every hull edge, including the edge from
			// the last vertex to the first; extensions are not allowed.
			List<Vector3d> list = new List<Vector3d>();
			for (int i = 0; i < hullVectors.Count; i++)
			{
				Vector3d vector3d = hullVectors[i];
				Vector3d vector3d2;
				if (i == hullVectors.Count - 1)
				{
					vector3d2 = hullVectors[0];
				}
				else
				{
					vector3d2 = hullVectors[i + 1];
				}
				double cenX = 0.0;
				double cenY = 0.0;
				if (PolygonGeometry.TryIntersectLines(startPoint, directionPoint, vector3d, vector3d2, ref cenX, ref cenY, false, false))
				{
					Vector3d item = new Vector3d(cenX, cenY, 0.0);
					list.Add(item);
				}
			}
			// Returns the mean of the hits; a crossing exactly at a hull vertex is found on both
			// adjacent edges and so counted twice. cenVector is left unchanged when nothing is
			// hit.
			if (list.Count > 0)
			{
				double sumX = 0.0;
				double sumY = 0.0;
				foreach (Vector3d item2 in list)
				{
					sumX += item2.X;
					sumY += item2.Y;
				}
				Vector3d vector3d3 = new Vector3d(sumX, sumY, 0.0);
				cenVector = new Vector3d(vector3d3.X / list.Count, vector3d3.Y / list.Count, 0.0);
				return true;
			}
			return false;
		}

		/// <summary>
		/// 给定三个点来创建圆弧
		/// </summary>
		/// <param name="startPoint">起始点</param>
		/// <param name="midPoint">中间点</param>
		/// <param name="endPoint">终结点</param>
		/// <returns></returns>
		public static Arc CreateArcFromPoints(Point3d startPoint, Point3d midPoint, Point3d endPoint)
		{
			// The circle through the three points; its start and end angles are measured from its
			// own ReferenceVector.
			CircularArc3d circularArc3d = new CircularArc3d(startPoint, midPoint, endPoint);
			Point3d center = circularArc3d.Center;
			Vector3d normal = circularArc3d.Normal;
			Vector3d referenceVector = circularArc3d.ReferenceVector;
			Plane pPlane = new Plane(center, normal);
			// Angle of that reference vector within the arc's plane, added to both angles so they
			// are measured from the plane's X axis as Arc expects.
			double rotateAngle = referenceVector.AngleOnPlane(pPlane);
			Arc arc = new Arc(center, normal, circularArc3d.Radius, circularArc3d.StartAngle + rotateAngle, circularArc3d.EndAngle + rotateAngle);
			// Applies the current database's default properties; the new Arc is not added to any
			// database and belongs to the caller.
			arc.SetDatabaseDefaults();
			// The temporary curve is disposed once its values are copied into the Arc.
			circularArc3d.Dispose();
			return arc;
		}

		/// <summary>
		/// 计算圆弧曲线折中值 用于cad 中生成plineArc曲线
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public static double ComputeBulge(Arc item)
		{
			double sweep = item.EndAngle - item.StartAngle;
			// Wraps the sweep into [0, 2π) when the end angle is below the start.
			if (sweep < 0.0)
			{
				sweep += Math.PI * 2.0;
			}
			if (item.Normal.Z > 0.0)
			{
				// Bulge is tan(sweep/4), so a semicircle (sweep π) gives 1; the sign follows the
				// normal's Z and is negative for a normal pointing down.
				return Math.Tan(sweep * 0.25);
			}
			return -Math.Tan(sweep * 0.25);
		}

		/// <summary>
		/// 计算两个向量的夹角（0-180）
		/// </summary>
		/// <param name="starPoint"></param>
		/// <param name="endPoint1"></param>
		/// <param name="endPoint2"></param>
		/// <returns></returns>
		public static double AngleAtVertex(Coordinate starPoint, Coordinate endPoint1, Coordinate endPoint2)
		{
			// Angle at starPoint between the rays to the two end points, in degrees; a zero-length
			// ray gives NaN. Example: (0,0), (1,0), (0,1) gives 90.
			double dx1 = endPoint1.X - starPoint.X;
			double dy1 = endPoint1.Y - starPoint.Y;
			double dx2 = endPoint2.X - starPoint.X;
			double dy2 = endPoint2.Y - starPoint.Y;
			double dot = dx1 * dx2 + dy1 * dy2;
			double length1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1);
			double length2 = Math.Sqrt(dx2 * dx2 + dy2 * dy2);
			if (length1 * length2 != 0.0)
			{
				return Math.Acos(dot / (length1 * length2)) * 180.0 / 3.1415926535897;
			}
			return double.NaN;
		}
	}
}
