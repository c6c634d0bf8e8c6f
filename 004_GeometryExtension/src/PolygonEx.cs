/*
 * Builds polygons from loose line strings and repairs invalid polygons by splitting them into
 * simple ones. GetPolygons first breaks the input into two-point segments. It then snaps segment
 * ends that lie on other segments and inserts those foot points into the segments they touch.
 * Finally it re-splits, unions and polygonizes the result. Simplify keeps valid polygons unchanged
 * and splits each self-intersecting ring into closed loops, using GetQueueCoordinates,
 * SimplifyQueue and GetRingList in that order. The list overload then clips the pieces against
 * each other so they do not overlap. GetFootPoint fills an insertPoints dictionary that
 * GetPolygons owns and reads only after every snap has been computed.
 */
using NetTopologySuite.Geometries;
using NetTopologySuite.Algorithm;
using NetTopologySuite.GeometriesGraph;
using NetTopologySuite.Operation.Polygonize;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NetTopologySuite.GeometryExtension
{
    public static class PolygonEx
    {
        /// <summary>  
        /// 根据线串集合生成多边形，并自动计算孔洞  
        /// </summary>  
        /// <param name="lineStrings">线串集合</param>  
        /// <param name="geometryFactory">Geometry工厂对象<param>  
        /// <returns>面集合</returns>  
        public static IList<Geometry> GetPolygons(List<LineString> lineStrings, GeometryFactory geometryFactory = null)
        {
            if (geometryFactory == null)
            {
                geometryFactory = GeometryFactory.Default;
            }
            //首先，打断相交的线段  
            var simpleLineStrings = new List<LineString>();
            // Each input line string is broken into single segments, so every entry of
            // simpleLineStrings holds exactly two coordinates; the loop below relies on this when
            // it reads Coordinates[0] and [1].
            foreach (var item in lineStrings)
            {
                var list = new List<LineSegment>();
                LineSegmentEx.ConvertGeomToLineSegment(item, list, geometryFactory);
                list.ForEach(seg =>
                {
                    simpleLineStrings.Add(seg.ToGeometry(geometryFactory));
                });
            }

            //将线串间距很小的顶点进行重合  
            //思路：每次取一条线段和其它线段相对比，求取该线段上与之相交的点。  
            var insertPoints = new Dictionary<LineString, List<Coordinate>>();
            for (int i = 0; i < simpleLineStrings.Count; i++)
            {
                var line = simpleLineStrings[i];

                var fpt = line.Coordinates[0];

                var spt = line.Coordinates[1];

                Coordinate startInsertPoint = null;
                Coordinate endInsertPoint = null;

                // Compares both ends of the current segment against every other segment. When
                // several segments are close enough, the last non-null foot point found wins,
                // because of the ?? fallback.
                foreach (var item in simpleLineStrings)
                {
                    if (item.Equals(line))
                        continue;

                    //先求插入点，后插入，防止集合被修改抛异常  
                    startInsertPoint = GetFootPoint(insertPoints, fpt, item) ?? startInsertPoint;

                    endInsertPoint = GetFootPoint(insertPoints, spt, item) ?? endInsertPoint;
                }

                if (startInsertPoint != null)
                {
                    // The foot point is passed through a Point's InteriorPoint before it replaces
                    // the vertex. For a point geometry that is the point itself, so the X and Y of
                    // the foot point are kept.
                    startInsertPoint = geometryFactory.CreatePoint(startInsertPoint).InteriorPoint.Coordinate;

                    line.Coordinates[0] = startInsertPoint;
                }

                if (endInsertPoint != null)
                {
                    endInsertPoint = geometryFactory.CreatePoint(endInsertPoint).InteriorPoint.Coordinate;

                    line.Coordinates[1] = endInsertPoint;
                }
            }

            //将插入点进行插入  
            foreach (var item in insertPoints)
            {
                var line = item.Key;
                var points = item.Value;

                var ls = line.InsertPoint(points);

                int index = simpleLineStrings.IndexOf(line);

                simpleLineStrings[index] = ls;//替换插入点后的线串  
            }

            //开始进行线串分割  
            var splitLineStrings = new List<LineString>();
            // Splits the segments again after insertion, so a segment that received a foot point
            // turns into several two-point pieces that meet at that point.
            foreach (var item in simpleLineStrings)
            {
                var list = new List<LineSegment>();
                LineSegmentEx.ConvertGeomToLineSegment(item, list, geometryFactory);
                list.ForEach(seg =>
                {
                    splitLineStrings.Add(seg.ToGeometry(5));
                });
            }

            // An empty input leaves splitLineStrings empty, so this index throws
            // ArgumentOutOfRangeException. Unioning the pieces one by one nodes the linework at
            // shared points, which Polygonizer needs in order to close rings.
            Geometry geom = splitLineStrings[0];
            for (int i = 1; i < splitLineStrings.Count; i++)
            {
                geom = geom.Union(splitLineStrings[i]);
            }

            //形成面状  
            var polygonizer = new Polygonizer();
            polygonizer.Add(geom);

            return polygonizer.GetPolygons() as IList<Geometry>;
        }

        /// <summary>  
        /// 求取某一点到门限阈值内另一条线段的垂点  
        /// </summary>  
        /// <param name="insertPoints">插入点集合</param>  
        /// <param name="point">点</param>  
        /// <param name="lineString">线段</param>  
        /// <returns>插入点</returns>  
        private static Coordinate GetFootPoint(Dictionary<LineString, List<Coordinate>> insertPoints, Coordinate point, LineString lineString
            )
        {
            // Returns the foot point whenever the vertex lies within 1e-8 of the segment, even
            // when that point is not recorded. A foot point within 1e-5 of either end of the
            // segment, or one already listed for it, is not added to insertPoints. That stops a
            // segment from being split at its own ends.
            Coordinate insertPoint = null;
            //顶点和线段的距离不是很大时，开始进行垂点的求取  
            if (new Point(point).Distance(lineString) < 0.00000001)
            {
                //计算垂足  
                insertPoint = GetFootOfPerpendicular(
                    new Coordinate(point.X, point.Y),
                    new Coordinate(lineString.StartPoint.X, lineString.StartPoint.Y),
                    new Coordinate(lineString.EndPoint.X, lineString.EndPoint.Y));

                if (insertPoint != null)
                {
                    if (!insertPoints.ContainsKey(lineString))
                    {
                        insertPoints.Add(lineString, new List<Coordinate>());
                    }

                    if (!insertPoints[lineString].Contains(insertPoint)
                        && lineString.StartPoint.Distance(new Point(insertPoint)) > 0.00001
                        && lineString.EndPoint.Distance(new Point(insertPoint)) > 0.00001)
                    {
                        insertPoints[lineString].Add(insertPoint);
                    }
                }
            }
            return insertPoint;
        }

        /// <summary>
        /// 求垂点
        /// </summary>
        /// <param name="pt">外部点</param>
        /// <param name="begin">点1</param>
        /// <param name="end">点2</param>
        /// <returns>垂点</returns>
        public static Coordinate GetFootOfPerpendicular(Coordinate pt, Coordinate begin, Coordinate end)
        {
            // The foot is begin + u·(begin − end), with u = ((pt − begin)·(begin − end)) / |begin
            // − end|². Example: for pt (1,1), begin (0,0) and end (2,0), dx = −2, u = −2/4 = −0.5,
            // and the result is (1,0). When begin and end coincide within 1e-8, begin is returned,
            // which avoids dividing by zero. The result is not clamped to the segment, and Z is
            // set to 0.
            var dx = begin.X - end.X;
            var dy = begin.Y - end.Y;

            if (Math.Abs(dx) < 0.00000001 && Math.Abs(dy) < 0.00000001)
            {
                return begin;
            }

            var u = (pt.X - begin.X) * (begin.X - end.X) + (pt.Y - begin.Y) * (begin.Y - end.Y);
            u = u / (dx * dx + dy * dy);

            return new CoordinateZ(begin.X + u * dx, begin.Y + u * dy, 0);
        }

        /// <summary>
        /// 对几何对象进行合法化检查并显式更新几何对象
        /// </summary>
        /// <param name="geometry">几何对象</param>
        /// <returns>被检查后的几何对象</returns>
        public static Geometry Validate(this Geometry geometry)
        {
            return NTSUtils.Instance.Validate(geometry);
        }

        /// <summary>
        /// 简化几何对象
        /// </summary>
        /// <param name="polygon">多边形几何对象</param>
        /// <returns>简化后的多边形</returns>
        public static List<Polygon> Simplify(this Polygon polygon)
        {
            return GetSimplifyGeometrys(polygon);
        }

        public static List<Polygon> Simplify(this List<Polygon> polygons)
        {
            // With a single polygon the pieces are returned without any clipping, even if they
            // overlap. An empty list is not handled by this shortcut and reaches stack.Pop with
            // nothing pushed, which throws InvalidOperationException.
            if (polygons.Count == 1)
            {
                return polygons[0].Simplify();
            }

            List<Polygon> result = new List<Polygon>();

            Stack<Polygon> stack = new Stack<Polygon>();
            foreach (var polygon in polygons)
            {
                foreach (var item in polygon.Simplify())
                {
                    stack.Push(item);
                }
            }

            // The last piece pushed becomes the first entry of results. Every later piece has the
            // area of the accepted ones that it overlaps subtracted from it, so the accepted
            // pieces stay disjoint.
            var temp = stack.Pop();
            var results = new List<Geometry>();
            results.Add(temp);

            while (stack.Count > 0)
            {
                temp = stack.Pop();
                var curResults = new List<Geometry>(results);
                Geometry g = temp;

                foreach (var item in results)
                {
                    if (!g.Intersection(item).IsEmpty)
                    {
                        g = g.Difference(item);
                    }
                }

                // A difference that produces a MultiPolygon is flattened into its parts. An empty
                // Polygon, or any other geometry type, is dropped, so a piece that is completely
                // covered disappears.
                if (g is Polygon && !g.IsEmpty)
                {
                    curResults.Add(g as Polygon);
                }
                else if (g is MultiPolygon)
                {
                    foreach (var p in (g as MultiPolygon).Geometries)
                    {
                        curResults.Add(p);
                    }
                }

                results = curResults;
            }

            // Only Polygon entries are copied out, so the returned list holds polygons only.
            foreach (var r in results)
            {
                if (r as Polygon != null)
                    result.Add(r as Polygon);
            }

            return result;
        }

        /// <summary>
        /// 获得多多边形对象的简化结果
        /// </summary>
        /// <param name="mp">多多边形</param>
        /// <returns>多多边形集合</returns>
        private static List<Polygon> GetMultiPolygon(MultiPolygon mp)
        {
            // Walks the members of a multipolygon. Polygons are repaired through
            // GetSimplifyGeometrys, and nested MultiPolygons are flattened by recursion.
            List<Polygon> result = new List<Polygon>();
            foreach (var geometry in mp.Geometries)
            {
                if (geometry is Polygon)
                {
                    var geoms = GetSimplifyGeometrys(geometry as Polygon);
                    if (geoms == null || geoms.Count == 0) continue;

                    foreach (var geom in geoms)
                    {
                        result.Add(geom);
                    }
                }
                if (geometry is MultiPolygon)
                {
                    var plgs = GetMultiPolygon(geometry as MultiPolygon);
                    result.AddRange(plgs);
                }
            }
            return result;
        }

        /// <summary>
        /// 获得简化几何对象
        /// </summary>
        /// <param name="mp">Polygon几何对象</param>
        /// <returns>简化后的Polygon几何对象集合</returns>
        private static List<Polygon> GetSimplifyGeometrys(Polygon mp)
        {
            var result = new List<Polygon>();
            // A valid polygon comes back as its only element. If splitting the shell gives no
            // rings, the original polygon is returned. One ring keeps all the hole rings. With
            // several rings, each ring gets only the hole rings that lie within it.
            if (mp.IsValid)
            {
                result.Add(mp);
                return result;
            }

            //检查外圈是否自身相交  
            var shell = GetSelfIntersections(mp.Shell);

            //检查内圈是否自身相交,无自身相交的存在子面，退化面  
            var holes = new List<LinearRing>();
            foreach (var hole in mp.Holes)
            {
                var intersectRings = GetSelfIntersections(hole);
                holes.AddRange(intersectRings);
            }

            if (shell == null || shell.Count == 0)
            {
                result.Add(mp);
                return result;
            }

            if (shell.Count == 1)
            {
                var p = new Polygon(shell[0], holes.ToArray());
                result.Add(p);
                return result;
            }

            foreach (var item in shell)
            {
                // A hole that lies within none of the shell rings is left out of every result
                // polygon.
                var temp = holes.Where(o => o.Within(new Polygon(item)));
                if (temp.Count() > 0)
                {
                    var p = new Polygon(item, temp.ToArray());
                    result.Add(p);
                }
                else
                {
                    var p = new Polygon(item);
                    result.Add(p);
                }
            }

            return result;
        }

        /// <summary>
        /// 获得线环自身相交的结果
        /// </summary>
        /// <param name="ring">线环</param>
        /// <returns>线环集合</returns>
        private static List<LinearRing> GetSelfIntersections(LinearRing ring)
        {
            var result = new List<LinearRing>();

            // A valid ring is returned unchanged. Otherwise the ring is split at its
            // self-intersections into closed loops.
            if (ring.IsValid)
            {
                result.Add(ring);
                return result;
            }

            // Passing true to ComputeSelfNodes records the crossings of the ring with itself on
            // the edge. The graph is built from a single ring, so the first edge is the one read
            // here.
            var li = new RobustLineIntersector();
            var graph = new GeometryGraph(0, ring);

            //自身相交，此时边的相交信息集合长度  
            //大于0,且至少包含一个自交点  
            graph.ComputeSelfNodes(li, true);
            var edgeEnum = graph.GetEdgeEnumerator();
            edgeEnum.MoveNext();

            var curEdge = edgeEnum.Current;
            var coords = curEdge.GetQueueCoordinates();
            var simplifyList = coords.SimplifyQueue();

            result = simplifyList.GetRingList();

            return result;
        }

        /// <summary>
        /// 获得线环列表
        /// </summary>
        /// <param name="simplifyList">简化坐标队列</param>
        /// <returns>线环队列</returns>
        private static List<LinearRing> GetRingList(this Queue<Coordinate> simplifyList)
        {
            var result = new List<LinearRing>();
            Stack<Coordinate> stack = new Stack<Coordinate>();
            // Coordinates are pushed onto a stack until one repeats a coordinate already on it.
            // The entries back to that earlier occurrence then form a closed loop, and the shared
            // point is pushed back so it can close an outer loop. Example: for A,B,X,C,D,X,E,A,
            // the second X gives X,C,D,X, and the last A gives A,B,X,E,A.
            while (simplifyList.Count > 0)
            {
                var temp = simplifyList.Dequeue();

                // Enumerating a Stack starts at the top, so this finds the most recent occurrence.
                // Coordinate.Equals compares only X and Y.
                var coord = stack.Where(o => o.Equals(temp)).FirstOrDefault();

                if (coord != null)
                {
                    List<Coordinate> list = new List<Coordinate>();
                    list.Insert(0, temp);

                    bool flag = true;
                    while (flag)
                    {
                        var p = stack.Pop();
                        if (p.Equals(coord))
                        {
                            flag = false;
                            stack.Push(p);
                        }

                        list.Insert(0, p);
                    }
                    // Loops with three coordinates or fewer are discarded, because a LinearRing
                    // needs at least four coordinates.
                    if (list.Count > 3)
                    {
                        var ring = new LinearRing(list.ToArray());
                        result.Add(ring);
                    }

                }
                else
                {
                    stack.Push(temp);
                }
            }

            return result;
        }

        /// <summary>
        /// 获得坐标队列
        /// </summary>
        /// <param name="curEdge">图形对象当前边</param>
        /// <returns>坐标队列</returns>
        private static Queue<Coordinate> GetQueueCoordinates(this Edge curEdge)
        {
            // k is the index of the next vertex not yet queued. Each intersection first queues the
            // vertices up to its segment index and then the intersection point. Example: with
            // intersection X on segment 1 and Y on segment 3, the queue is P0,P1,X,P2,P3,Y. Since
            // k only moves forward, the entries are expected in increasing segment order.
            int k = 1;

            var list = new List<Coordinate>(curEdge.Coordinates);
            var queue = new Queue<Coordinate>();
            queue.Enqueue(list[0]);
            foreach (EdgeIntersection crs in curEdge.EdgeIntersectionList)
            {
                int segIndex = crs.SegmentIndex;
                for (; segIndex >= k; k++)
                {
                    queue.Enqueue(list[k]);
                }
                queue.Enqueue(crs.Coordinate);
            }

            return queue;
        }

        /// <summary>
        /// 简化坐标队列
        /// </summary>
        /// <param name="qList">简化前队列</param>
        /// <returns>简化后队列</returns>
        private static Queue<Coordinate> SimplifyQueue(this Queue<Coordinate> qList)
        {
            // Removes only consecutive repeats, such as an intersection that falls on a vertex and
            // is queued twice. Repeats that are not next to each other stay, because GetRingList
            // uses them to close loops.
            var result = new Queue<Coordinate>();
            Coordinate last = null;
            while (qList.Count > 0)
            {
                if (last == null)
                {
                    last = qList.Dequeue();
                    result.Enqueue(last);
                }
                else
                {
                    var current = qList.Dequeue();
                    if (current.Equals(last))
                    {
                        last = current;
                        continue;
                    }
                    else
                    {
                        last = current;
                        result.Enqueue(last);
                    }
                }
            }
            return result;
        }
    }
}
