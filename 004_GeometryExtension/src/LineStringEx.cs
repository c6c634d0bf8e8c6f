/*
 * Splits, merges, densifies and extends NTS line strings, and breaks self-intersecting lines into
 * pieces that meet only at their crossings. Most splitting ends in the Split overload that takes
 * coordinates: it projects each cut point onto the line by length and extracts the pieces between
 * consecutive sorted positions. The point-list overloads, InsertPoint, the line-by-line Split,
 * LineSimplify and the per-segment cutting in SimplifySelfIntersectionLine all reach it.
 * Self-intersection handling first cuts each segment at its self-nodes, then repeatedly rejoins
 * neighbouring pieces through MergeSegment at vertices that are not crossings. The GetExtendPoint
 * overloads find where a line's end segments, prolonged outward, meet another line.
 */
namespace NetTopologySuite.GeometryExtension
{
    using NetTopologySuite.Geometries;
    using NetTopologySuite.Operation;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using NetTopologySuite;
    using NetTopologySuite.Geometries.Utilities;
    using NetTopologySuite.LinearReferencing;
    using NetTopologySuite.Operation.Linemerge;
    using NetTopologySuite.Algorithm;
    using NetTopologySuite.GeometriesGraph;
    using NetTopologySuite.Geometries.Implementation;
    using NetTopologySuite.Mathematics;
    using NetTopologySuite.Simplify;
    /// <summary>
    /// 线串线(线切割线)
    /// </summary>
    public static class LineStringEx
    {
        #region 线与线串(切割(部分重合或者相交),自相交面要素切割自身边界)
        /// 线与线串(切割(部分重合或者相交))
        public static Geometry Split(this LineString ls, LineString spliter)
        {
            // The intersection can mix points and linear overlaps, and both kinds supply cut
            // positions, so a shared stretch becomes a piece of its own.
            Geometry ig = ls.Intersection(spliter);
            if (!ig.IsEmpty)
            {
                ICollection<Geometry> pts1 = PointExtracter.GetPoints(ig);
                List<Point> pts = new List<Point>();
                foreach (Geometry item in pts1)
                {
                    pts.Add(item as Point);
                }
                // Linear parts are merged first so that a shared stretch made of several segments
                // contributes its two outer ends as cuts.
                LineMerger merger = new LineMerger();
                merger.Add(ig);
                foreach (LineString item in merger.GetMergedLineStrings())
                {
                    pts.Add(item.StartPoint);
                    pts.Add(item.EndPoint);
                }
                List<Geometry> geoms = new List<Geometry>();
                ls.Split(pts).ForEach(l => geoms.Add(l));
                // A fresh default factory assembles the pieces; BuildGeometry gives the single
                // LineString for one piece and a MultiLineString for several.
                return new GeometryFactory().BuildGeometry(geoms);
            }
            // No contact at all: the original line is returned as is, not wrapped in a collection.
            return ls;
        }

        /// 线与线串切割(相交或者被相交)
        public static List<LineString> Split(this LineString ls, List<Point> pts)
        {
            // Points are reduced to their coordinates and handed to the coordinate overload; the
            // IList overload below does the same.
            List<Coordinate> cs = new List<Coordinate>();
            foreach (Point item in pts)
            {
                cs.Add(item.Coordinate);
            }
            return ls.Split(cs);
        }

        /// 线与线串切割(相交或者被相交)
        public static List<LineString> Split(this LineString ls, IList<Point> pts)
        {
            List<Coordinate> cs = new List<Coordinate>();
            foreach (Point item in pts)
            {
                cs.Add(item.Coordinate);
            }
            return ls.Split(cs);
        }

        /// 线与线串切割(线与线相交)
        public static List<LineString> Split(this LineString ls, IList<Coordinate> pts)
        {
            // Each cut coordinate becomes a length along the line and then a LinearLocation.
            // Project takes the nearest point on the line, so points off the line still cut it.
            LengthLocationMap llmap = new LengthLocationMap(ls);
            LengthIndexedLine lil = new LengthIndexedLine(ls);
            ExtractLineByLocation straightTree = new ExtractLineByLocation(ls);

            List<LineString> results = new List<LineString>();
            LinearLocation start = null;
            LinearLocation end = null;
            // Keying by length keeps the locations sorted and collapses cut points that project to
            // the same length into one. Seeding 0 and the full length makes the first piece start
            // at the line's start and the last end at its end; a cut exactly at either end adds no
            // key and so no extra piece.
            SortedList<double, LinearLocation> sorts = new SortedList<double, LinearLocation>();
            sorts.Add(0, new LinearLocation(0, 0));

            foreach (Coordinate item in pts)
            {
                double p = lil.Project(item);
                if (!sorts.ContainsKey(p))
                {
                    sorts.Add(p, llmap.GetLocation(p));
                }
            }
            // The end location comes from SetToEnd and is used only if no cut point already
            // projected to the full length.
            end = new LinearLocation();
            end.SetToEnd(ls);
            if (!sorts.ContainsKey(ls.Length))
            {
                sorts.Add(ls.Length, end);
            }
            start = null;
            // Example: a line of length 10 cut at coordinates projecting to 7 and 3 gives keys 0,
            // 3, 7, 10 and three pieces [0,3], [3,7], [7,10]. With no cut points the single piece
            // is the whole line.
            foreach (LinearLocation item in sorts.Values)
            {
                if (start != null)
                {
                    results.Add((LineString)straightTree.Extract(start, item));
                }
                start = item;
            }
            return results;
        }

        /// <summary>
        /// 打断线串
        /// </summary>
        /// <param name="ls">原始线串</param>
        /// <param name="pts">待打断点</param>
        /// <returns>打断成功返回单线串,打断失败返回null</returns>
        public static LineString InsertPoint(this LineString ls, List<Point> pts)
        {
            // Splitting at the points and merging the pieces back gives a line along the same path
            // with a vertex at each cut position. Only the first merged line is returned, and null
            // if the merger produced none.
            NetTopologySuite.Operation.Linemerge.LineMerger mergers = new LineMerger();
            foreach (LineString item in ls.Split(pts))
            {
                mergers.Add(item);
            }
            IList<Geometry> IGeos = mergers.GetMergedLineStrings();
            if (IGeos.Count == 0)
            {
                return null;
            }
            return IGeos[0] as LineString;
        }

        /// <summary>
        /// 打断线串
        /// </summary>
        /// <param name="ls">原始线串</param>
        /// <param name="pts">待打断点</param>
        /// <returns>打断成功返回单线串,打断失败返回null</returns>
        public static LineString InsertPoint(this LineString ls, List<Coordinate> pts)
        {
            // Same as the point overload, with the coordinates passed straight to the length-based
            // Split.
            NetTopologySuite.Operation.Linemerge.LineMerger mergers = new LineMerger();
            foreach (LineString item in ls.Split(pts))
            {
                mergers.Add(item);
            }
            IList<Geometry> IGeos = mergers.GetMergedLineStrings();
            if (IGeos.Count == 0)
            {
                return null;
            }
            return IGeos[0] as LineString;
        }

        /// <summary>
        /// 两线串合并
        /// </summary>
        /// <param name="ls1">线1</param>
        /// <param name="ls2">线2</param>
        /// <returns>合并成功返回单线串,合并失败返回null</returns>
        public static LineString Merge(this LineString ls1, LineString ls2)
        {
            // Touching lines meet only on their boundaries. The merger joins them into one line
            // only when they form a single chain, end to end. A T-junction also counts as touching
            // but yields two merged lines, and because the branches are else-if the method then
            // returns null without trying the others.
            if (ls1.Touches(ls2))
            {
                NetTopologySuite.Operation.Linemerge.LineMerger miner = new LineMerger();
                miner.Add(ls1);
                miner.Add(ls2);
                IList<Geometry> IGeos = miner.GetMergedLineStrings();
                if (IGeos.Count == 1)
                {
                    return IGeos[0] as LineString;
                }
            }
            else if (ls1.Overlaps(ls2))
            {
                // Partly overlapping lines are rebuilt from the shared stretch plus the two
                // leftovers. For example, (0,0)-(10,0) and (5,0)-(15,0) share (5,0)-(10,0), leave
                // (0,0)-(5,0) and (10,0)-(15,0), and merge into one line spanning x 0 to 15.
                Geometry misGeo = ls1.Intersection(ls2);
                Geometry ls1Part = ls1.Difference(misGeo);
                Geometry ls2Part = ls2.Difference(misGeo);
                LineMerger miner = new LineMerger();
                miner.Add(ls1Part);
                miner.Add(misGeo);
                miner.Add(ls2Part);
                IList<Geometry> IGeos = miner.GetMergedLineStrings();
                if (IGeos.Count == 1)
                {
                    return IGeos[0] as LineString;
                }
            }
            else if (ls1.Covers(ls2))
            {
                return ls1;
            }
            else if (ls2.Covers(ls1))
            {
                return ls2;
            }
            return null;
        }

        /// <summary>
        /// 获取被延长线的延长点
        /// </summary>
        /// <param name="target">被延长线串</param>
        /// <param name="trimer">延长线串</param>
        /// <param name="startExtendPoint">被延长线的起始延长点</param>
        /// <param name="endExtendPoint">被延长线的结束延长点</param>
        public static void GetExtendPoint(this LineString target, LineString trimer, out Coordinate startExtendPoint, out Coordinate endExtendPoint)
        {
            // Each segment of trimer is tested against both end segments of target. Among all
            // hits, the start candidate nearest the first vertex and the end candidate nearest the
            // last vertex win. An out value stays null when nothing hit, and on a tie the first
            // hit found is kept.
            startExtendPoint = null;
            endExtendPoint = null;
            List<Coordinate> sPoints = new List<Coordinate>();
            List<Coordinate> ePoints = new List<Coordinate>();
            for (int i = 0; i < trimer.Coordinates.Length - 1; i++)
            {
                LineSegment ls = new LineSegment(trimer.Coordinates[i], trimer.Coordinates[i + 1]);
                Coordinate s = null;
                Coordinate e = null;
                target.GetExtendPoint(ls, out s, out e);
                if (s != null)
                {
                    sPoints.Add(s);
                }
                if (e != null)
                {
                    ePoints.Add(e);
                }
            }
            double distance = double.MaxValue;
            foreach (Coordinate item in sPoints)
            {
                double p = item.Distance(target.Coordinates[0]);
                if (p < distance)
                {
                    startExtendPoint = item;
                    distance = p;
                }
            }
            distance = double.MaxValue;
            foreach (Coordinate item in ePoints)
            {
                double p = item.Distance(target.Coordinates[target.Coordinates.Length - 1]);
                if (p < distance)
                {
                    endExtendPoint = item;
                    distance = p;
                }
            }
        }

        /// <summary>
        /// 获取被延长线的延长点
        /// </summary>
        /// <param name="target">被延长线串</param>
        /// <param name="trimer">延长线段</param>
        /// <param name="startExtendPoint">被延长线的起始延长点</param>
        /// <param name="endExtendPoint">被延长线的结束延长点</param>
        public static void GetExtendPoint(this LineString target, LineSegment trimer, out Coordinate startExtendPoint, out Coordinate endExtendPoint)
        {
            // The end segments point outward: the start one runs from the second vertex to the
            // first, the end one from the next-to-last vertex to the last. That lets the segment
            // overload's P1-side check keep points on the outer side. The target needs at least
            // two coordinates.
            LineSegment leftlineSeg = new LineSegment(target.Coordinates[1], target.Coordinates[0]);
            LineSegment rightlineSeg = new LineSegment(target.Coordinates[target.Coordinates.Length - 2], target.Coordinates[target.Coordinates.Length - 1]);
            startExtendPoint = GetExtendPoint(leftlineSeg, trimer);
            endExtendPoint = GetExtendPoint(rightlineSeg, trimer);
        }

        /// <summary>
        /// 获取延长点
        /// </summary>
        /// <param name="target"></param>
        /// <param name="trimer"></param>
        /// <returns></returns>
        public static Coordinate GetExtendPoint(this LineSegment target, LineSegment trimer)
        {
            // L1 true lets the meeting point lie anywhere on the infinite line through target,
            // while L2 false requires it to lie within trimer; these flags select the range checks
            // below.
            bool L1 = true;
            bool L2 = false;
            // The names pair up per axis, not per point: x1 and y1 hold the X of target's P0 and
            // P1, x3 and y3 their Y, and x2, y2, x4, y4 do the same for trimer.
            double x1 = target.P0.X;
            double y1 = target.P1.X;
            double x2 = trimer.P0.X;
            double y2 = trimer.P1.X;
            double x3 = target.P0.Y;
            double y3 = target.P1.Y;
            double x4 = trimer.P0.Y;
            double y4 = trimer.P1.Y;
            // num is the cross product of the two directions; it is zero for parallel or collinear
            // segments, which have no single meeting point.
            double num = (y4 - x4) * (y1 - x1) - (y2 - x2) * (y3 - x3);
            if (num == 0)
            {
                return null;
            }

            double ua = (y2 - x2) * (x3 - x4) - (y4 - x4) * (x1 - x2);
            double ub = (y1 - x1) * (x3 - x4) - (y3 - x3) * (x1 - x2);
            // ua1 is the meeting point's position along target (0 at P0, 1 at P1), and ub1 its
            // position along trimer.
            double ua1 = ua / num;
            double ub1 = ub / num;
            if (!L1)
            {
                if (ua1 < 0 || ua1 > 1)
                {
                    return null;
                }
            }
            if (!L2)
            {
                if (ub1 < 0 || ub1 > 1)
                {
                    return null;
                }
            }
            Coordinate result = null;

            if (L1 || L2)
            {
                // The point is placed along target's line. The block below recomputes the same
                // coordinates when both parameters lie inside their segments, so the result is P0
                // + ua1·(P1 − P0) either way, without Z.
                double tempX = x1 + ua1 * (y1 - x1);
                double tempY = x3 + ua1 * (y3 - x3);
                result = new Coordinate(tempX, tempY);
            }
            if (ua1 >= 0 && ua1 <= 1 && ub1 >= 0 && ub1 <= 1)
            {
                double resultX = x1 + ua1 * (y1 - x1);
                double resultY = x3 + ua1 * (y3 - x3);
                result = new Coordinate(resultX, resultY);
            }
            // Keeps the point only if it lies nearer P1 than P0, which means ua1 above 0.5.
            // Example: target (0,0)-(1,0) and trimer (3,-1)-(3,1) give num 2, ua1 3 and ub1 0.5.
            // The result (3,0) is 3 from P0 and 2 from P1, so it is returned.
            if (target.P0.Distance(result) > target.P1.Distance(result))
            {
                return result;
            }
            return null;
        }
        #endregion

        #region 自相交(切线依赖处理)
        /// <summary>
        /// 简化自相交线
        /// </summary>
        /// <param name="line"></param>
        /// <param name="geometryFactory"></param>
        /// <returns></returns>
        public static List<LineString> Simplify(this LineString line, GeometryFactory geometryFactory = null)
        {
            // Without a factory the default one is used; it builds the one-segment pieces and
            // re-closed loops.
            if (geometryFactory == null)
            {
                geometryFactory = GeometryFactory.Default;
            }
            return SimplifySelfIntersectionLine(line, geometryFactory);
        }
        /// <summary>
        /// 简化自相交线串集合,先打散线,然后拆分线与共线前的重叠线,简化自相交线,之后合并打断的线串
        /// </summary>
        /// <param name="lines">线串集合</param>
        /// <returns></returns>
        public static List<LineString> Simplify(this List<LineString> lines)
        {
            // The collection goes through the list Merge extension first. Then every line is split
            // at its own crossings, and finally LineSimplify cuts lines where they cross each
            // other.
            lines = lines.Merge();
            lines = SimplifySelfIntersectionLine(lines);
            return LineSimplify(lines);
        }
        private static List<LineString> LineSimplify(List<LineString> lines)
        {
            List<LineString> output = new List<LineString>();
            foreach (LineString line in lines)
            {
                // Cutters are other lines that intersect this one but share none of its endpoints
                // after Round(3). So lines joined end to end never cut each other, even if they
                // also cross elsewhere.
                IEnumerable<LineString> lsEnum = lines.Where(m => (m.Intersects(line)) && (!m.Equals(line)) && (
                        !((m.StartPoint).Coordinate).Round(3).Equals2D((line.StartPoint).Coordinate.Round(3))
                      && !((m.StartPoint).Coordinate).Round(3).Equals2D((line.EndPoint).Coordinate.Round(3))
                      && !((m.EndPoint).Coordinate).Round(3).Equals2D((line.StartPoint).Coordinate.Round(3))
                      && !((m.EndPoint).Coordinate).Round(3).Equals2D((line.EndPoint).Coordinate.Round(3))));
                if (lsEnum.Any())
                {
                    List<Point> Points = new List<Point>();
                    foreach (LineString item in lsEnum)
                    {
                        Geometry igeo = line.Intersection(item);
                        // Only the point parts of each intersection are collected, so a collinear
                        // overlap contributes no cut.
                        foreach (Geometry ig in PointExtracter.GetPoints(igeo))
                        {
                            Points.Add(ig as Point);
                        }
                    }
                    // A line is cut only at its own crossings; the other line is cut when the loop
                    // reaches it, so both sides of a crossing end up split.
                    line.Split(Points).ForEach(l => output.Add(l));
                }
                else
                {
                    output.Add(line);
                }
            }
            return output;
        }
        /// <summary>
        /// 简化自相交线串集合
        /// </summary>
        /// <param name="lss">线串集合</param>
        /// <returns></returns>
        private static List<LineString> SimplifySelfIntersectionLine(List<LineString> lss)
        {
            // Each line is handled on its own and the resulting pieces are concatenated in input
            // order.
            List<LineString> lines = new List<LineString>();
            lss.ForEach(ls => lines.AddRange(SimplifySelfIntersectionLine(ls)));
            return lines;
        }
        private static List<LineString> SimplifySelfIntersectionLine(LineString ls, GeometryFactory geometryFactory = null)
        {
            if (geometryFactory == null)
            {
                geometryFactory = GeometryFactory.Default;
            }
            // A simple line has no self-crossings and comes back alone in the list.
            if (ls.IsSimple)
            {
                return new List<LineString>() { ls };
            }
            // Crossing coordinates are keyed by segment index and matched against each
            // TaggedLineSegment's Index. Segments with crossings are cut at them, and the others
            // stay one-segment lines, so singleSegments keeps the original vertex order.
            Dictionary<int, List<Coordinate>> selfIntersectionSegPoints = GetSelfIntersectionSegPoints(ls);
            List<LineString> singleSegments = new List<LineString>();
            TaggedLineString taggedLines = new TaggedLineString(ls);
            foreach (TaggedLineSegment item in taggedLines.Segments)
            {
                int key = item.Index;
                if (selfIntersectionSegPoints.ContainsKey(key))
                {
                    singleSegments.AddRange(LineStringEx.Split(item.ToGeometry(geometryFactory), selfIntersectionSegPoints[key]));
                }
                else
                {
                    singleSegments.Add(item.ToGeometry(geometryFactory));
                }
            }
            // Distinct crossings over all segments. Self-noding records a crossing on both
            // segments it lies on, so duplicates are expected here.
            List<Coordinate> intersectionPoints = new List<Coordinate>();
            foreach (KeyValuePair<int, List<Coordinate>> item in selfIntersectionSegPoints)
            {
                item.Value.ForEach(c =>
                    {
                        if (!intersectionPoints.Contains(c))
                        {
                            intersectionPoints.Add(c);
                        }
                    });
            }
            // Only vertices that are not crossings may be rejoined, so the final pieces meet only
            // at crossings.
            List<Coordinate> mergePoints = GetMergePoints(ls, intersectionPoints);
            List<LineString> result = MergeSegment(singleSegments, mergePoints, geometryFactory);
            // MergeSegment joins each adjacent pair at most once per pass, so passes repeat until
            // the count stops shrinking. Example: pieces A, B, C with merge vertices A–B and B–C
            // become AB, C after one pass and ABC after the next; a third pass leaves one line and
            // stops.
            while (true)
            {
                //合并该合并的线
                List<LineString> temp = MergeSegment(result, mergePoints, geometryFactory);
                if (temp.Count == result.Count)
                {
                    break;
                }
                result = temp;
            }
            return result;
        }
        /// <summary>
        /// 获取可合并点
        /// 线中非首尾节点循环,如果是切点,记录在list中
        /// </summary>
        /// <param name="ls"></param>
        /// <param name="intersectionPoints"></param>
        /// <returns></returns>
        private static List<Coordinate> GetMergePoints(LineString ls, List<Coordinate> intersectionPoints)
        {
            // Dropping the first and last vertices means a line's own ends are never merge points;
            // this needs at least two coordinates. Contains and Remove compare coordinates exactly
            // in 2D, without the Round(3) that MergeSegment applies.
            List<Coordinate> pts = ls.Coordinates.ToList();
            pts.RemoveAt(0);
            pts.RemoveAt(pts.Count - 1);
            List<Coordinate> lstDel = new List<Coordinate>();
            pts.ForEach(c =>
                {
                    if (intersectionPoints.Contains(c))
                    {
                        lstDel.Add(c);
                    }
                });
            foreach (Coordinate item in lstDel)
            {
                pts.Remove(item);
            }
            return pts;
        }
        /// <summary>
        /// 返回自相交线串
        /// </summary>
        /// <param name="ls"></param>
        /// <returns></returns>
        private static Dictionary<int, List<Coordinate>> GetSelfIntersectionSegPoints(LineString ls)
        {
            Dictionary<int, List<Coordinate>> selfIntersectionSegPoints = new Dictionary<int, List<Coordinate>>();
            // Self-noding a graph of the single line, ring self-nodes included, records where its
            // segments cross. Each crossing is filed under the index of its segment, so a segment
            // crossed several times gets several entries.
            GeometryGraph geometryGraph = new GeometryGraph(0, ls);
            geometryGraph.ComputeSelfNodes(new RobustLineIntersector(), true);
            IEnumerator<Edge> edgeIt = geometryGraph.GetEdgeEnumerator();
            while (edgeIt.MoveNext())
            {
                foreach (EdgeIntersection item in edgeIt.Current.EdgeIntersectionList)
                {
                    Coordinate c = item.Coordinate;
                    int index = item.SegmentIndex;
                    if (!selfIntersectionSegPoints.ContainsKey(index))
                    {
                        selfIntersectionSegPoints.Add(index, new List<Coordinate>());
                    }
                    selfIntersectionSegPoints[index].Add(c);
                }
            }
            return selfIntersectionSegPoints;
        }
        private static List<LineString> MergeSegment(List<LineString> lss, List<Coordinate> mergePoints, GeometryFactory geometryFactory = null)
        {
            if (geometryFactory == null)
            {
                geometryFactory = GeometryFactory.Default;
            }
            List<LineString> result = new List<LineString>();
            // Only list neighbours are paired: a piece is tried against the next one and never
            // against pieces further away.
            for (int i = 0; i < lss.Count; i++)
            {
                LineString ls1 = lss[i];
                // The last piece has no neighbour and passes through unchanged.
                if (i == lss.Count - 1)
                {
                    result.Add(ls1);
                }
                else
                {
                    LineString ls2 = lss[i + 1];
                    Coordinate mergePoint = null;
                    // The pair qualifies if some vertex of ls1 is both on ls2 and a merge point,
                    // compared after Round(3); the first such vertex ends the search.
                    foreach (Coordinate item in ls1.Coordinates)
                    {
                        if (ls2.Coordinates.Any(m => m.Round(3).Equals2D(item.Round(3))))
                        {
                            if (mergePoints.Any(m => m.Round(3).Equals2D(item.Round(3))))
                            {
                                mergePoint = item;
                                break;
                            }
                        }
                    }
                    if (mergePoint != null)
                    {
                        LineMerger miner = new LineMerger();
                        miner.Add(ls1);
                        miner.Add(ls2);
                        // If the merger gives anything other than exactly one line, ls1 is kept
                        // and ls2 gets its own turn as the next ls1.
                        IList<Geometry> IGeos = miner.GetMergedLineStrings();
                        if (IGeos.Count == 1)
                        {
                            LineString newLs = IGeos[0] as LineString;
                            // When the merged line does not start at ls1's start, it is
                            // reoriented. A closed result drops its closing vertex, is rotated
                            // with Scroll so ls1's start comes first, then is closed again. An
                            // open result is reversed.
                            if (!newLs.StartPoint.Coordinate.Equals2D(ls1.StartPoint.Coordinate))
                            {
                                if (newLs.IsClosed)
                                {
                                    Coordinate[] Coos = newLs.Coordinates.ToList().GetRange(0, newLs.Coordinates.Length - 1).ToArray();
                                    CoordinateArrays.Scroll(Coos, ls1.StartPoint.Coordinate);
                                    List<Coordinate> coordins = Coos.ToList();
                                    coordins.Add(coordins[0]);
                                    newLs = geometryFactory.CreateLineString(coordins.ToArray());
                                }
                                else
                                {
                                    newLs = newLs.Reverse() as LineString;
                                }
                            }
                            result.Add(newLs);
                            // Skips ls2, which is already part of newLs.
                            i++;
                        }
                        else
                        {
                            result.Add(ls1);
                        }
                    }
                    else
                    {
                        result.Add(ls1);
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
