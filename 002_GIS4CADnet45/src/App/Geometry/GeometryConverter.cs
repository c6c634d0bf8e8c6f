/*
 * Converts AutoCAD entities into NetTopologySuite geometries, and turns geometry results back into
 * lightweight Polylines for trimming and merging closed outlines. ConvertEntityToGeometries
 * dispatches on the runtime type name to per-type converters that round X and Y to a digit count.
 * Block references are expanded through their definition and moved into drawing space.
 * MergeEntities sorts curves into open and closed and unions the closed ones in
 * UnionClosedPolygons. It then lets ComputeTrimCoordinates close off regions between an open line
 * and an outline, and feeds each new ring back into the union. Buffer distance, simplification
 * tolerance and rounding digits are static settings shared by all these steps.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Simplify;
using GeometryMath;
using CadGeometryConversion;
using CadUtilities;
using SpatialAlgorithms;
using Host;

namespace App.Geometry
{
    /// <summary>
    /// Holds no per-instance state. Every member is static and shares the three settings below, so
    /// changing one of them changes trimming and union behaviour for all callers.
    /// </summary>
    internal class GeometryConverter
    {
        /// <summary>
        /// Distance used to grow the boundary polygon in ComputeTrimCoordinates, and to grow the
        /// first geometry in UnionClosedPolygons when bufferFirst is set. It is 0.001 once the
        /// static constructor has run.
        /// </summary>
        private static double BufferDistance;

        /// <summary>
        /// Douglas-Peucker tolerance applied to boundaries, cutting lines and union results.
        /// Vertices that deviate from the simplified path by less than this are dropped.
        /// </summary>
        private static double SimplifyTolerance;

        /// <summary>
        /// Decimal places for the coordinates rounded in the bufferFirst branch of
        /// UnionClosedPolygons. This is separate from the digits parameter (default 7) of the
        /// Convert methods.
        /// </summary>
        private static int RoundingDigits;

        /// <summary>
        /// <strong>CreateEntityOfSameType</strong> 根据Entity的类型创建一个同类型的新Entity
        /// </summary>
        public static Entity CreateEntityOfSameType(Entity entity)
        {
            // Dispatches on the exact runtime type name, so a subclass of a listed type matches no
            // case and yields null. Apart from the block case the new entity is blank: no
            // geometry, layer or other property of the source is copied.
            Entity result;
            switch (entity.GetType().Name)
            {
                case "DBText":    // 单行文本
                    {
                        result = new DBText();
                        break;
                    }
                case "Line":      // 直线
                    {
                        result = new Line();
                        break;
                    }
                case "Polyline":  // 多段线
                    {
                        result = new Polyline();
                        break;
                    }
                case "Polyline2d":  // 多段线
                    {
                        result = new Polyline2d();
                        break;
                    }
                case "DBPoint":  // 点
                    {
                        result = new DBPoint();
                        break;
                    }
                case "Circle":  // 圆
                    {
                        result = new Circle();
                        break;
                    }
                case "Arc":       // 弧
                    {
                        result = new Arc();
                        break;
                    }
                case "Ellipse":   // 椭圆
                    {
                        result = new Ellipse();
                        break;
                    }
                case "BlockReference":  // 块参照
                    {
                        // A block reference needs a position and a block definition id. The
                        // position comes from GetCentroid of the source rather than its insertion
                        // point, while the definition id is shared with the source.
                        result = new BlockReference(GeometryBridge.GeometryExtensions.GetCentroid(entity), ((BlockReference)entity).BlockTableRecord);
                        break;
                    }
                case "Hatch":  // 填充
                    {
                        result = new Hatch();
                        break;
                    }
                default:  // 无要求的类型，不返回任何东西
                    {
                        // MText and any other type not listed land here, so callers must check for
                        // null.
                        result = null;
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// <strong>ConvertPolyline2dToPolyline</strong> 提取Polyline2d中的顶点重新构建Polyline
        /// </summary>
        public static Polyline ConvertPolyline2dToPolyline(Polyline2d polyline2d, Transaction transaction)
        {
            // Returns null for a null input; otherwise a new Polyline that is not added to any
            // database.
            Polyline result;
            if (polyline2d != null)
            {
                Polyline polyline = new Polyline();
                int num = 0;
                // Enumerating a Polyline2d yields its vertices. ObjectId items are opened through
                // the caller's transaction, which must stay open for the whole call. Every vertex
                // is added with zero bulge and width, so arc segments of the source become
                // straight segments between the same vertices.
                foreach (object obj in polyline2d)
                {
                    // Tested on each item. For a fitted or spline type the loop stops before
                    // adding anything, which gives an empty Polyline that still copies the Closed
                    // flag below.
                    if (polyline2d.PolyType != Poly2dType.SimplePoly)
                    {
                        break;
                    }
                    if (obj is Point2d)
                    {
                        Point2d point2d = (Point2d)obj;
                        polyline.AddVertexAt(num, point2d, 0.0, 0.0, 0.0);
                    }
                    if (obj is ObjectId)
                    {
                        DBObject dBObject = transaction.GetObject((ObjectId)obj, OpenMode.ForRead);
                        if (dBObject is Vertex2d)
                        {
                            Vertex2d vertex2d = (Vertex2d)dBObject;
                            if (vertex2d != null)
                            {
                                polyline.AddVertexAt(num, new Point2d(vertex2d.Position.X, vertex2d.Position.Y), 0.0, 0.0, 0.0);
                            }
                        }
                    }
                    // Incremented for every item, so the insertion index tracks the item's
                    // position in the enumeration.
                    num++;
                }
                // Closed is set after the vertices exist, so the closing segment runs from the
                // last vertex back to the first.
                if (polyline2d.Closed)
                {
                    polyline.Closed = true;
                }
                result = polyline;            
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// <strong>ConvertEntityToGeometries</strong> 提取图形特征
        /// </summary>
        public static List<NetTopologySuite.Geometries.Geometry> ConvertEntityToGeometries(Entity entity, Database database, bool asLine = false, int digits = 7)
        {
            // Each case hands the entity to its converter. The list is empty for any type without
            // a case, such as Polyline3d, Solid or Face, and can hold many entries for a block
            // reference.
            NetTopologySuite.Geometries.Geometry geometry = null;
            List<NetTopologySuite.Geometries.Geometry> list = new List<NetTopologySuite.Geometries.Geometry>();
            List<NetTopologySuite.Geometries.Geometry> result;
            switch (entity.GetType().Name)
            {
                case "Line":
                    {
                        geometry = GeometryConverter.ConvertLine(entity as Line, digits);
                        list.Add(geometry);
                        break;
                    }
                case "Polyline":
                    {
                        // ConvertPolyline returns null when it throws, and this case adds its
                        // result unchecked, so callers may receive a null entry. The Polyline2d
                        // case below filters null out.
                        geometry = GeometryConverter.ConvertPolyline(entity as Polyline, asLine, digits);
                        list.Add(geometry);
                        break;
                    }
                case "Polyline2d":
                    {
                        geometry = GeometryConverter.ConvertPolyline2d(entity as Polyline2d, asLine, digits);
                        if (geometry != null)
                        {
                            list.Add(geometry);
                        }
                        break;
                    }
                case "DBPoint":
                    {
                        geometry = GeometryConverter.ConvertPoint(entity as DBPoint, digits);
                        list.Add(geometry);
                        break;
                    }
                case "Circle":
                    {
                        geometry = GeometryConverter.ConvertCircle(entity as Circle);
                        list.Add(geometry);
                        break;
                    }
                case "Arc":
                    {
                        // Arc coordinates are rounded to 7 places whatever digits is.
                        geometry = GeometryConverter.ConvertArc(entity as Arc, 7);
                        list.Add(geometry);
                        break;
                    }
                case "Ellipse":
                    {
                        geometry = GeometryConverter.ConvertEllipse(entity as Ellipse, digits);
                        list.Add(geometry);
                        break;
                    }
                case "BlockReference":
                    {
                        List<NetTopologySuite.Geometries.Geometry> collection = GeometryConverter.ConvertBlockReference(entity as BlockReference, database, digits);
                        list.AddRange(collection);
                        break;
                    }
                case "DBText":
                    {
                        geometry = GeometryConverter.ConvertText(entity as DBText, digits);
                        list.Add(geometry);
                        break;
                    }
                case "MText":
                    {
                        geometry = GeometryConverter.ConvertMText(entity as MText, digits);
                        list.Add(geometry);
                        break;
                    }
            }
            result = list;
            return result;
        }

        /// <summary>
        /// <strong>ConvertBlockReference</strong> 用于提取图块参照的特征
        /// </summary>
        public static List<NetTopologySuite.Geometries.Geometry> ConvertBlockReference(BlockReference blockReference, Database database, int digits = 7)
        {
            // Opens its own transaction on database and reads the block definition. It disposes
            // the transaction without committing, since nothing is written.
            List<NetTopologySuite.Geometries.Geometry> list = new List<NetTopologySuite.Geometries.Geometry>();
            List<Entity> list2 = new List<Entity>();
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                // Every entry of the definition is cast to Entity, and all entities are gathered
                // before any conversion starts.
                foreach (object obj in ((BlockTableRecord)transaction.GetObject(blockReference.BlockTableRecord, OpenMode.ForRead)))
                {
                    ObjectId oId = (ObjectId)obj;
                    Entity entity = (Entity)transaction.GetObject(oId, OpenMode.ForRead);
                    list2.Add(entity);
                }
                foreach (Entity entity2 in list2)
                {
                    // Each definition entity is converted in block-local coordinates by
                    // CadGeometryConverter.ToGeometries.
                    List<NetTopologySuite.Geometries.Geometry> list3 = CadGeometryConverter.ToGeometries(entity2, null, false, null);
                    foreach (NetTopologySuite.Geometries.Geometry geometry in list3)
                    {
                        foreach (Coordinate coordinate in geometry.Coordinates)
                        {
                            // Each coordinate is moved into drawing space with BlockTransform,
                            // which carries insertion point, scale, rotation and normal, and the
                            // coordinate object is overwritten in place. Z is fixed at 0 before
                            // the transform. Example: insertion at (100, 50), scale 2 and no
                            // rotation map local (1, 1) to (102, 52).
                            Point3d point = new Point3d(coordinate.X, coordinate.Y, 0.0).TransformBy(blockReference.BlockTransform);
                            coordinate.X = System.Math.Round(point.X, digits);
                            coordinate.Y = System.Math.Round(point.Y, digits);
                        }
                    }
                    list.AddRange(list3);
                }
            }
            return list;
        }

        /// <summary>
        /// Builds a two-point LineString from the line's endpoints, dropping Z and rounding X and Y
        /// to digits. With digits 3, a start of (1.23456, 2.0) becomes (1.235, 2.0).
        /// </summary>
        private static LineString ConvertLine(Line line, int digits = 7)
        {
            Coordinate start = new Coordinate(System.Math.Round(line.StartPoint.X, digits), System.Math.Round(line.StartPoint.Y, digits));
            Coordinate end = new Coordinate(System.Math.Round(line.EndPoint.X, digits), System.Math.Round(line.EndPoint.Y, digits));
            return new LineString(new List<Coordinate>
            {
                start,
                end
            }.ToArray());
        }

        /// <summary>
        /// Keeps only the rounded X and Y of the point's position.
        /// </summary>
        private static NetTopologySuite.Geometries.Point ConvertPoint(DBPoint point, int digits = 7)
        {
            return new NetTopologySuite.Geometries.Point(new Coordinate(System.Math.Round(point.Position.X, digits), System.Math.Round(point.Position.Y, digits)));
        }

        /// <summary>
        /// Buffers the centre point by the radius, producing a polygon that approximates the disc
        /// with the library's default segment count. These coordinates are not rounded.
        /// </summary>
        private static NetTopologySuite.Geometries.Geometry ConvertCircle(Circle circle)
        {
            return new NetTopologySuite.Geometries.Point(new Coordinate(circle.Center.X, circle.Center.Y)).Buffer(circle.Radius);
        }

        /// <summary>
        /// <strong>ConvertPolyline</strong> 提取Polyline中的信息构建Geometry
        /// </summary>
        public static NetTopologySuite.Geometries.Geometry ConvertPolyline(Polyline polyline, bool asLine = false, int digits = 7)
        {
            NetTopologySuite.Geometries.Geometry result;
            // Any exception while reading segments or building the geometry is caught below, and
            // the result becomes null.
            try
            {
                List<Coordinate> list = new List<Coordinate>();
                if (polyline.HasBulges)
                {
                    // Index i names the segment that starts at vertex i. Each segment contributes
                    // both its endpoints, or all points of its arc approximation, so a vertex
                    // shared by two neighbouring segments appears twice in a row in list.
                    for (int i = 0; i < polyline.NumberOfVertices; i++)
                    {
                        if (polyline.GetSegmentType(i) == SegmentType.Arc)
                        {
                            // Arc segments are approximated by ArcToPolyline, which rounds to 7
                            // places; the points are rounded again to digits here.
                            Polyline arcPolyline = GeometryConverter.ArcToPolyline(polyline.GetArcSegment2dAt(i), 7);
                            for (int j = 0; j < arcPolyline.NumberOfVertices; j++)
                            {
                                Point2d point2dAt = arcPolyline.GetPoint2dAt(j);
                                list.Add(new Coordinate(System.Math.Round(point2dAt.X, digits), System.Math.Round(point2dAt.Y, digits)));
                            }
                        }
                        else
                        {
                            // For an open polyline the last index starts no segment. An exception
                            // from reading a line segment is swallowed here so that the
                            // coordinates already collected are kept.
                            try
                            {
                                LineSegment2d lineSegment2dAt = polyline.GetLineSegment2dAt(i);
                                Polyline polyline2 = new Polyline();
                                polyline2.AddVertexAt(0, new Point2d(lineSegment2dAt.StartPoint.X, lineSegment2dAt.StartPoint.Y), 0.0, 0.0, 0.0);
                                polyline2.AddVertexAt(1, new Point2d(lineSegment2dAt.EndPoint.X, lineSegment2dAt.EndPoint.Y), 0.0, 0.0, 0.0);
                                for (int k = 0; k < polyline2.NumberOfVertices; k++)
                                {
                                    Point2d point2dAt2 = polyline2.GetPoint2dAt(k);
                                    list.Add(new Coordinate(System.Math.Round(point2dAt2.X, digits), System.Math.Round(point2dAt2.Y, digits)));
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                }
                else
                {
                    // Without bulges every vertex is taken once, in order.
                    for (int l = 0; l < polyline.NumberOfVertices; l++)
                    {
                        Point2d point2dAt3 = polyline.GetPoint2dAt(l);
                        list.Add(new Coordinate(System.Math.Round(point2dAt3.X, digits), System.Math.Round(point2dAt3.Y, digits)));
                    }
                }
                bool flag = false;
                // A closing coordinate is added only when the closed polyline can enclose an area:
                // it has at least three vertices, or it has a bulge (two vertices joined by arcs).
                // A closed two-vertex straight polyline stays a two-point LineString.
                if (polyline.Closed)
                {
                    if (polyline.NumberOfVertices > 2 || polyline.HasBulges)
                    {
                        flag = true;
                        Coordinate item = new Coordinate(System.Math.Round(list[0].X, digits), System.Math.Round(list[0].Y, digits));
                        list.Add(item);
                    }
                }
                if (flag)
                {
                    if (!asLine)
                    {
                        // LinearRing needs a closed sequence of at least four coordinates; a
                        // closed triangle gives 3 + 1 = 4. A shorter sequence throws, and the
                        // outer catch returns null.
                        result = new NetTopologySuite.Geometries.Polygon(new LinearRing(list.ToArray()));
                    }
                    else
                    {
                        result = new LineString(list.ToArray());
                    }
                }
                else
                {
                    result = new LineString(list.ToArray());
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// <strong>ConvertPolyline2d</strong> 提取Polyline2d中的信息构建Geometry
        /// </summary>
        public static NetTopologySuite.Geometries.Geometry ConvertPolyline2d(Polyline2d polyline2d, bool asLine = false, int digits = 7)
        {
            // num counts enumerated items from 1, and num2 is EndParam truncated to an int. Both
            // matter only for non-simple (fitted or spline) polylines.
            int num = 1;
            int num2 = (int)polyline2d.EndParam;
            List<Coordinate> list = new List<Coordinate>();
            bool flag = false;
            foreach (object obj in polyline2d)
            {
                // For a non-simple polyline whose EndParam exceeds 1, reading stops once more than
                // EndParam items have been read, and the collected points are returned as an open
                // LineString. Example: EndParam 4.0 gives num2 = 4, so items 1 to 4 are added and
                // the fifth pass, with num = 5, breaks.
                if (polyline2d.PolyType != Poly2dType.SimplePoly && num > num2 && num2 > 1)
                {
                    flag = true;
                    break;
                }
                if (obj is Point2d)
                {
                    Point2d point2d = (Point2d)obj;
                    if (obj != null)
                    {
                        list.Add(new Coordinate(System.Math.Round(point2d.X, digits), System.Math.Round(point2d.Y, digits)));
                    }
                }
                if (obj is ObjectId)
                {
                    // Vertex ids are opened through CadToolkit.GetDBObject instead of through a
                    // passed transaction.
                    DBObject dBObject = CadToolkit.GetDBObject((ObjectId)obj, OpenMode.ForRead);
                    if (dBObject is Vertex2d)
                    {
                        Vertex2d vertex2d = (Vertex2d)dBObject;
                        if (obj != null)
                        {
                            list.Add(new Coordinate(System.Math.Round(vertex2d.Position.X, digits), System.Math.Round(vertex2d.Position.Y, digits)));
                        }
                    }
                }
                num++;
            }
            if (flag)
            {
                return new LineString(list.ToArray());
            }
            // Needs at least one vertex; with an empty list the closing step or First below
            // throws.
            if (polyline2d.Closed)
            {
                Coordinate item = new Coordinate(System.Math.Round(list[0].X, digits), System.Math.Round(list[0].Y, digits));
                list.Add(item);
            }
            // Coordinate.Equals compares X and Y only. An open polyline whose last vertex lies on
            // its first also passes this test and can become a polygon.
            if (!list.First<Coordinate>().Equals(list.Last<Coordinate>()))
            {
                return new LineString(list.ToArray());
            }
            // A polygon needs more than three coordinates including the closing one. A closed
            // triangle (4) qualifies, but a closed two-vertex polyline (3) stays a LineString, as
            // does any ring when asLine is set.
            if (!asLine && list.Count > 3)
            {
                return new NetTopologySuite.Geometries.Polygon(new LinearRing(list.ToArray()));
            }
            return new LineString(list.ToArray());
        }

        /// <summary>
        /// <strong>ConvertPolyline3d</strong> 提取Polyline3d中的信息构建Geometry
        /// </summary>
        public static NetTopologySuite.Geometries.Geometry ConvertPolyline3d(Polyline3d polyline3d, bool asLine = false, int digits = 7)
        {
            // Same scheme as ConvertPolyline2d, but each coordinate keeps a rounded Z taken from
            // the PolylineVertex3d positions.
            int num = 1;
            int num2 = (int)polyline3d.EndParam;
            List<Coordinate> list = new List<Coordinate>();
            bool flag = false;
            foreach (object obj in polyline3d)
            {
                if (polyline3d.PolyType != Poly3dType.SimplePoly && num > num2 && num2 > 1)
                {
                    flag = true;
                    break;
                }
                if (obj is Point3d)
                {
                    Point3d point3d = (Point3d)obj;
                    if (obj != null)
                    {
                        list.Add(new CoordinateZ(System.Math.Round(point3d.X, digits), System.Math.Round(point3d.Y, digits), System.Math.Round(point3d.Z, digits)));
                    }
                }
                if (obj is ObjectId)
                {
                    DBObject dBObject = CadToolkit.GetDBObject((ObjectId)obj, OpenMode.ForRead);
                    if (dBObject is PolylineVertex3d)
                    {
                        PolylineVertex3d vertex3d = (PolylineVertex3d)dBObject;
                        if (obj != null)
                        {
                            list.Add(new CoordinateZ(System.Math.Round(vertex3d.Position.X, digits), System.Math.Round(vertex3d.Position.Y, digits), System.Math.Round(vertex3d.Position.Z, digits)));
                        }
                    }
                }
                num++;
            }
            if (flag)
            {
                return new LineString(list.ToArray());
            }
            if (polyline3d.Closed)
            {
                Coordinate item = new CoordinateZ(System.Math.Round(list[0].X, digits), System.Math.Round(list[0].Y, digits), System.Math.Round(list[0].Z, digits));
                list.Add(item);
            }
            if (!list.First<Coordinate>().Equals(list.Last<Coordinate>()))
            {
                return new LineString(list.ToArray());
            }
            if (!asLine && list.Count > 3)
            {
                return new NetTopologySuite.Geometries.Polygon(new LinearRing(list.ToArray()));
            }
            return new LineString(list.ToArray());
        }

        private static NetTopologySuite.Geometries.Geometry ConvertArc(Arc arc, int digits = 7)
        {
            // Centre, radius and angles are narrowed to float for ArcApproximator, so each carries
            // about seven significant digits. 72 is passed to GetPoints, and the result is always
            // an open LineString.
            ArcApproximator arcApproximator = new ArcApproximator(arc.Center, (float)arc.Radius, (float)arc.StartAngle, (float)arc.EndAngle);
            List<Coordinate> list = new List<Coordinate>();
            foreach (Coordinate coordinate in arcApproximator.GetPoints(72))
            {
                list.Add(new Coordinate(System.Math.Round(coordinate.X, digits), System.Math.Round(coordinate.Y, digits)));
            }
            return new LineString(list.ToArray());
        }

        private static NetTopologySuite.Geometries.Geometry ConvertEllipse(Ellipse ellipse, int digits = 7)
        {
            // The approximator is driven by the ellipse's parameters, while the closing check
            // below uses its angles.
            EllipseApproximator ellipseApproximator = new EllipseApproximator(ellipse.Center, ellipse.MajorAxis, ellipse.MinorAxis, ellipse.StartParam, ellipse.EndParam);
            List<Coordinate> list = new List<Coordinate>();
            foreach (Coordinate coordinate in ellipseApproximator.GetPoints(72))
            {
                list.Add(new Coordinate(System.Math.Round(coordinate.X, digits), System.Math.Round(coordinate.Y, digits)));
            }
            // When the swept angle, rounded to five places, equals the constant rounded the same
            // way, the first point is appended so the sequence closes. The appended entry is the
            // first coordinate object itself.
            if (System.Math.Round(System.Math.Abs(ellipse.EndAngle - ellipse.StartAngle), 5) == System.Math.Round(6.2831852000000002, 5))
            {
                list.Add(list.FirstOrDefault<Coordinate>());
            }
            // A closed sequence becomes a Polygon; anything else stays an open LineString.
            if (list.First<Coordinate>() != list.Last<Coordinate>())
            {
                return new LineString(list.ToArray());
            }
            return new NetTopologySuite.Geometries.Polygon(new LinearRing(list.ToArray()));
        }

        /// <summary>
        /// <strong>ConvertText</strong> 提取DBText的信息
        /// </summary>
        public static NetTopologySuite.Geometries.Point ConvertText(DBText text, int digits = 7)
        {
            // Only the insertion position is kept; the string, height and rotation are dropped.
            return new NetTopologySuite.Geometries.Point(new Coordinate(System.Math.Round(text.Position.X, digits), System.Math.Round(text.Position.Y, digits)));
        }

        /// <summary>
        /// <strong>ConvertMText</strong> 提取MText的信息
        /// </summary>
        public static NetTopologySuite.Geometries.Point ConvertMText(MText text, int digits = 7)
        {
            // Uses Location, the MText insertion point; contents and extents are not represented.
            return new NetTopologySuite.Geometries.Point(new Coordinate(System.Math.Round(text.Location.X, digits), System.Math.Round(text.Location.Y, digits)));
        }

        /// <summary>
        /// <strong>ConvertSolid</strong>  提取Solid的信息构建Geometry
        /// </summary>
        public static NetTopologySuite.Geometries.Polygon ConvertSolid(Solid solid, int digits = 7)
        {
            // Points are added in the order 0, 1, 3, 2 because a solid's last two points are
            // stored crosswise to its outline. When points 2 and 3 coincide (a triangular solid)
            // the duplicate is skipped. Z is kept and nothing is rounded.
            Point3d pointAt = solid.GetPointAt(0);
            Point3d pointAt2 = solid.GetPointAt(1);
            Point3d pointAt3 = solid.GetPointAt(2);
            Point3d pointAt4 = solid.GetPointAt(3);
            List<Coordinate> list = new List<Coordinate>();
            list.Add(new CoordinateZ(pointAt.X, pointAt.Y, pointAt.Z));
            list.Add(new CoordinateZ(pointAt2.X, pointAt2.Y, pointAt2.Z));
            if (pointAt4 != pointAt3)
            {
                list.Add(new CoordinateZ(pointAt4.X, pointAt4.Y, pointAt4.Z));
            }
            list.Add(new CoordinateZ(pointAt3.X, pointAt3.Y, pointAt3.Z));
            // The ring is closed only if it is not closed already, comparing by Coordinate.Equals.
            if (!list[0].Equals(list[list.Count - 1]))
            {
                list.Add(new CoordinateZ(list[0].X, list[0].Y, list[0].Z));
            }
            return new NetTopologySuite.Geometries.Polygon(new LinearRing(list.ToArray()));
        }

        /// <summary>
        /// <strong>ConvertFace</strong> 提取Face的信息构建Geometry
        /// <para>该函数返回构建的Polygon</para>
        /// </summary>
        public static NetTopologySuite.Geometries.Polygon ConvertFace(Face face, int digits = 7)
        {
            // Face vertices are taken in stored order. A fourth vertex equal to the third marks a
            // triangle and is left out, so the ring has 4 or 5 coordinates.
            Point3d vertexAt = face.GetVertexAt(0);
            Point3d vertexAt2 = face.GetVertexAt(1);
            Point3d vertexAt3 = face.GetVertexAt(2);
            Point3d vertexAt4 = face.GetVertexAt(3);
            List<Coordinate> list = new List<Coordinate>();
            list.Add(new CoordinateZ(vertexAt.X, vertexAt.Y, vertexAt.Z));
            list.Add(new CoordinateZ(vertexAt2.X, vertexAt2.Y, vertexAt2.Z));
            list.Add(new CoordinateZ(vertexAt3.X, vertexAt3.Y, vertexAt3.Z));
            if (vertexAt4 != vertexAt3)
            {
                list.Add(new CoordinateZ(vertexAt4.X, vertexAt4.Y, vertexAt4.Z));
            }
            if (!list[0].Equals(list[list.Count - 1]))
            {
                list.Add(new CoordinateZ(list[0].X, list[0].Y, list[0].Z));
            }
            return new NetTopologySuite.Geometries.Polygon(new LinearRing(list.ToArray()));
        }

        /// <summary>
        /// <strong>ConvertXline</strong> 提取Xline的信息构建Geometry
        /// <para>该函数返回构建的LineString</para>
        /// </summary>
        public static LineString ConvertXline(Xline xline, int digits = 7)
        {
            // Only StartPoint and SecondPoint are kept, so the unbounded construction line becomes
            // a finite two-point segment with Z.
            List<Coordinate> list = new List<Coordinate>();
            list.Add(new CoordinateZ(xline.StartPoint.X, xline.StartPoint.Y, xline.StartPoint.Z));
            list.Add(new CoordinateZ(xline.SecondPoint.X, xline.SecondPoint.Y, xline.SecondPoint.Z));
            return new LineString(list.ToArray());
        }

        /// <summary>
        /// <strong>ConvertRay</strong> 提取Ray的信息构建Geometry
        /// <para>该函数返回构建的LineString</para>
        /// </summary>
        public static LineString ConvertRay(Ray ray, int digits = 7)
        {
            // Only StartPoint and SecondPoint are kept, so the ray becomes a finite two-point
            // segment with Z.
            List<Coordinate> list = new List<Coordinate>();
            list.Add(new CoordinateZ(ray.StartPoint.X, ray.StartPoint.Y, ray.StartPoint.Z));
            list.Add(new CoordinateZ(ray.SecondPoint.X, ray.SecondPoint.Y, ray.SecondPoint.Z));
            return new LineString(list.ToArray());
        }

        /// <summary>
        /// <strong>ConvertMline</strong> 提取Mline的信息构建Geometry
        /// <para>该函数返回构建的Geometry</para>
        /// </summary>
        public static NetTopologySuite.Geometries.Geometry ConvertMline(Mline mline, int digits = 7)
        {
            // Vertices keep Z. A closed multiline with at least three vertices gets a closing
            // coordinate and becomes a Polygon; three vertices give a four-coordinate ring. Every
            // other case stays a LineString.
            List<Coordinate> list = new List<Coordinate>();
            for (int i = 0; i < mline.NumberOfVertices; i++)
            {
                Point3d vertex = mline.VertexAt(i);
                list.Add(new CoordinateZ(vertex.X, vertex.Y, vertex.Z));
            }
            NetTopologySuite.Geometries.Geometry result;
            if (list.Count > 2 && mline.IsClosed)
            {
                list.Add(new CoordinateZ(list[0].X, list[0].Y, list[0].Z));
                result = new NetTopologySuite.Geometries.Polygon(new LinearRing(list.ToArray()));
            }
            else
            {
                result = new LineString(list.ToArray());
            }
            return result;
        }

        /// <summary>
        /// <strong>ConvertLeader</strong> 提取leader信息
        /// </summary>
        public static LineString ConvertLeader(Leader leader, int digits = 7)
        {
            // Follows the leader vertices in order as an open LineString; arrowhead and annotation
            // are not represented.
            List<Coordinate> list = new List<Coordinate>();
            for (int i = 0; i < leader.NumVertices; i++)
            {
                Point3d vertex = leader.VertexAt(i);
                list.Add(new CoordinateZ(vertex.X, vertex.Y, vertex.Z));
            }
            return new LineString(list.ToArray());
        }

        /// <summary>
        /// <strong>ComputeTrimCoordinates</strong> 选取的两个曲线实体的求交计算
        /// </summary>
        public static Coordinate[] ComputeTrimCoordinates(Entity line, Entity boundary, ref bool usedBuffer)
        {
            // Reset first, so the caller sees true only when the buffered outline was used for the
            // intersection below.
            usedBuffer = false;
            // The boundary is converted as a polygon. Its buffered and simplified copy is used for
            // the hit test and the fallback, while the unsimplified geometry_ supplies the
            // vertices walked below.
            LineString geometry = (CadGeometryConverter.ToGeometry(line, null, false, null) as LineString);
            var geometry_ = (CadGeometryConverter.ToGeometry(boundary, null, true, null) as NetTopologySuite.Geometries.Polygon);
            NetTopologySuite.Geometries.Geometry bufferPolygonb = geometry_.Buffer(GeometryConverter.BufferDistance);
            bufferPolygonb = DouglasPeuckerSimplifier.Simplify(bufferPolygonb, GeometryConverter.SimplifyTolerance);
            geometry = (DouglasPeuckerSimplifier.Simplify(geometry, GeometryConverter.SimplifyTolerance) as LineString);
            // Proceeds only when the simplified line touches the buffered boundary, is still a
            // LineString, and the boundary curve is closed; otherwise the result is null.
            if (geometry.Intersects(bufferPolygonb) && geometry.GeometryType == "LineString" && (boundary as Curve).Closed)
            {
                var lineb = geometry;
                // Only the exterior ring takes part; holes of the boundary are ignored.
                var poly_exta = geometry_.Shell as LineString;
                var mul = lineb.Intersection(poly_exta);
                // If the exact outline does not give a MultiPoint (no hit, a single point, or
                // overlapping lines), the intersection is retried against the outline of the
                // buffered polygon. That outline reaches points up to BufferDistance away.
                if (!(mul is MultiPoint))
                {
                    usedBuffer = true;
                    var coors = new List<Coordinate>(bufferPolygonb.Coordinates);
                    var lineTmp = new LineString(coors.ToArray());
                    mul = geometry.Intersection(lineTmp);
                }

                // The line must cross the boundary at exactly two points.
                if (mul is MultiPoint && mul.Coordinates.Length == 2)
                {
                    Coordinate[] coor = null;
                    // The line's own endpoints must be those two points within 0.05. isClkW holds
                    // when it starts at the first intersection and ends at the last, and isACL
                    // when it runs the other way. A line that crosses the boundary and continues
                    // past it fails both tests and gives null.
                    bool isClkW = (GeometryAlgorithms.EuclideanDistance(lineb.Coordinates[0], mul.Coordinates[0]) < 0.05 && GeometryAlgorithms.EuclideanDistance(lineb.Coordinates[lineb.Coordinates.Length - 1], mul.Coordinates[mul.Coordinates.Length - 1]) < 0.05);
                    bool isACL = (GeometryAlgorithms.EuclideanDistance(lineb.Coordinates[0], mul.Coordinates[mul.Coordinates.Length - 1]) < 0.05 && GeometryAlgorithms.EuclideanDistance(lineb.Coordinates[lineb.Coordinates.Length - 1], mul.Coordinates[0]) < 0.05);
                    if (isClkW || isACL)
                    {
                        int lineINbrwIndex = -1;
                        int linEndIndex = -1;
                        // Locates the boundary segment holding each intersection; a -1 from either
                        // lookup aborts with null.
                        var mulIndex = GeometryConverter.FindSegmentIndex(geometry_.Coordinates, mul.Coordinates[0], ref lineINbrwIndex);

                        var mulLastIndex = GeometryConverter.FindSegmentIndex(geometry_.Coordinates, mul.Coordinates[mul.Coordinates.Length - 1], ref linEndIndex);

                        bool sameLineBrw = mulIndex == mulLastIndex;
                        List<Coordinate> re1 = new List<Coordinate>();
                        List<Coordinate> re2 = new List<Coordinate>();
                        if (mulIndex >= 0 && mulLastIndex >= 0)
                        {
                            // Both ends lie on one boundary segment, so the line itself, closed by
                            // repeating its first point, is the ring. Example: a loop from (10, 2)
                            // out to (15, 5) and back to (10, 8) on the edge x = 10 yields (10,2),
                            // (15,5), (10,8), (10,2).
                            if (mulIndex == mulLastIndex)
                            {
                                coor = new Coordinate[lineb.Coordinates.Length + 1];
                                int xin = 0;
                                foreach (var cc in (lineb.Coordinates))
                                {
                                    coor[xin] = cc;
                                    xin++;
                                }
                                coor[xin] = coor[0];
                            }
                            if (sameLineBrw)
                            {
                                return coor;
                            }
                            else
                            {
                                // re1 holds the line oriented to run from the first intersection
                                // to the last; an isACL line is reversed by inserting each point
                                // at the front.
                                if (isClkW)
                                {
                                    re1.AddRange(lineb.Coordinates);
                                }
                                else
                                {
                                    foreach (var vv in lineb.Coordinates)
                                    {
                                        re1.Insert(0, vv);
                                    }
                                }
                                // Walks boundary vertices forward from the segment after the end
                                // point round to the start segment's first vertex, wrapping with
                                // the modulo. Example: a square A(0,0) B(10,0) C(10,10) D(0,10)
                                // plus the closing A has 5 coordinates. With mulIndex 1 and
                                // mulLastIndex 2, j runs from 3 to 6 and adds D, A, A, B.
                                for (int j = mulLastIndex + 1; j <= (mulLastIndex > mulIndex ? geometry_.Coordinates.Length : 0) + mulIndex; j++)
                                {
                                    var ii = j % geometry_.Coordinates.Length;
                                    // A match on a later vertex is found first as the end of the
                                    // preceding segment. That vertex therefore sits at
                                    // mulLastIndex + 1 and equals the line's last point, so it is
                                    // skipped here to avoid a repeat.
                                    if (linEndIndex > 0 && j == mulLastIndex + 1)
                                    {
                                        continue;
                                    }
                                    re1.Add(geometry_.Coordinates[ii]);
                                }
                                // The forward ring is accepted only if it stays outside the
                                // boundary. In the square example it wraps the whole square and is
                                // rejected.
                                if (GeometryConverter.IsValidRingOutside(re1, geometry_))
                                {
                                    return re1.ToArray();
                                }
                                else
                                {
                                    if (isClkW)
                                    {
                                        re2.AddRange(lineb.Coordinates);
                                    }
                                    else
                                    {
                                        foreach (var vv in lineb.Coordinates)
                                        {
                                            re2.Insert(0, vv);
                                        }
                                    }
                                    // Walks backward instead. With the same square and a line from
                                    // (10, 8) via (15, 15) to (8, 10), j runs from 7 down to 7 and
                                    // adds C. re2 then closes into the small region between the
                                    // line and corner C, which lies outside the square and is
                                    // returned.
                                    for (int j = mulLastIndex + geometry_.Coordinates.Length; j > (mulLastIndex > mulIndex ? geometry_.Coordinates.Length : 0) + mulIndex; j--)
                                    {
                                        var ii = j % geometry_.Coordinates.Length;
                                        re2.Add(geometry_.Coordinates[ii]);
                                    }
                                    if (GeometryConverter.IsValidRingOutside(re2, geometry_))
                                    {
                                        return re2.ToArray();
                                    }
                                }
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            // Every path that finds no acceptable ring ends here with null.
            return null;
        }

        /// <summary>
        /// Closes the ring by appending its first coordinate to the caller's list when needed, so
        /// the list is changed in place. Fewer than four coordinates cannot form a ring and give
        /// false.
        /// </summary>
        public static bool IsValidRingOutside(List<Coordinate> coors, NetTopologySuite.Geometries.Geometry boundary)
        {
            if (!coors[0].Equals(coors[coors.Count - 1]))
            {
                coors.Add(coors[0]);
            }
            if (coors.Count <= 3)
            {
                return false;
            }
            NetTopologySuite.Geometries.Geometry b2 = new NetTopologySuite.Geometries.Polygon(new LinearRing(coors.ToArray()));
            // The boundary is shrunk by 0.001 so that a ring sharing only the boundary's edge does
            // not count. Any overlap with the interior beyond that margin rejects the ring.
            return !b2.Intersects(boundary.Buffer(-0.001));
        }

        /// <summary>
        /// <strong>CreateTrimmedPolyline</strong> 切割Entity
        /// </summary>
        public static Entity CreateTrimmedPolyline(Entity line, Entity boundary, ref bool usedBuffer)
        {
            // The returned ring repeats its first coordinate at the end, so the loop stops one
            // short and Closed supplies the closing segment. A four-coordinate triangle ring gives
            // three vertices.
            Coordinate[] array = GeometryConverter.ComputeTrimCoordinates(line, boundary, ref usedBuffer);
            Entity result;
            if (array != null)
            {
                Polyline polyline = new Polyline();
                for (int i = 0; i < array.Length - 1; i++)
                {
                    polyline.AddVertexAt(i, new Point2d(array[i].X, array[i].Y), 0.0, 0.0, 0.0);
                }
                polyline.Thickness = 0.3;
                if (array.Length > 2)
                {
                    polyline.Closed = true;
                }
                result = polyline;
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// <strong>FindIntersectingBoundary</strong> 根据闭合曲线切合实体
        /// </summary>
        public static Entity FindIntersectingBoundary(Entity line, List<Entity> closedLines)
        {
            // The closed lines are first merged into non-overlapping outlines without buffering.
            // The first outline that yields a trimmed ring wins, and the original line is returned
            // when none does. Whether the buffer was used is discarded.
            List<Entity> list = GeometryConverter.UnionClosedPolygons(closedLines, false);
            Entity entity = line;
            foreach (Entity entity2 in list)
            {
                bool flag = false;
                Entity entity3 = GeometryConverter.CreateTrimmedPolyline(line, entity2, ref flag);
                if (entity3 != null)
                {
                    entity = entity3;
                    break;
                }
            }
            return entity;
        }

        /// <summary>
        /// <strong>MergeEntities</strong> 融合边线和闭合线，并进行融合
        /// </summary>
        public static List<Entity> MergeEntities(List<Entity> entities)
        {
            List<Entity> list = new List<Entity>();
            List<Entity> list2 = new List<Entity>();
            // The transaction on the working database exists so that Polyline2d vertices can be
            // opened during conversion. It is never committed, since nothing is written.
            using (Transaction transaction = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
            {
                foreach (Entity entity in entities)
                {                
                    // Every entry is read as a Curve for the Closed test below, so inputs are
                    // expected to be curves.
                    Curve curve = entity as Curve;
                    Polyline polyline;
                    if (entity is Polyline2d)
                    {
                        polyline = GeometryConverter.ConvertPolyline2dToPolyline(entity as Polyline2d, transaction);
                    }
                    else
                    {
                        polyline = (entity as Polyline);
                    }
                    // Polylines that contain arc segments are rebuilt from straight pieces: each
                    // arc through ArcToPolyline, and each line as a two-vertex polyline, then all
                    // are joined. Open polylines skip the final index, which starts no segment.
                    if (polyline != null && !polyline.IsOnlyLines)
                    {
                        bool isArc = false;
                        List<Entity> list3 = new List<Entity>();
                        for (int i = 0; i < (polyline.Closed ? polyline.NumberOfVertices : polyline.NumberOfVertices - 1); i++)
                        {
                            if (polyline.GetSegmentType(i) == SegmentType.Arc)
                            {
                                Polyline polyline2 = GeometryConverter.ArcToPolyline(polyline.GetArcSegment2dAt(i), 7);
                                list3.Add(polyline2);
                                isArc = true;
                            }
                            else
                            {
                                LineSegment2d lineSegment2dAt = polyline.GetLineSegment2dAt(i);
                                Polyline polyline3 = new Polyline();
                                polyline3.AddVertexAt(0, new Point2d(lineSegment2dAt.StartPoint.X, lineSegment2dAt.StartPoint.Y), 0.0, 0.0, 0.0);
                                polyline3.AddVertexAt(1, new Point2d(lineSegment2dAt.EndPoint.X, lineSegment2dAt.EndPoint.Y), 0.0, 0.0, 0.0);
                                list3.Add(polyline3);
                            }
                        }
                        // Joining keeps each piece's endpoints, so shared vertices repeat. The
                        // closed flag is applied only if at least three vertices result.
                        Polyline polyline4 = GeometryConverter.JoinPolylines(list3, polyline.Closed);
                        // The rebuilt polyline replaces the original only when an arc was
                        // converted; otherwise flow falls through and the original curve is sorted
                        // by its Closed flag. An empty rebuild is dropped.
                        if (isArc)
                        {
                            if (polyline4.NumberOfVertices > 0)
                            {
                                if (polyline4.Closed)
                                {
                                    list2.Add(polyline4);
                                }
                                else
                                {
                                    list.Add(polyline4);
                                }
                            }
                            continue;
                        }
                    }
                    if (curve.Closed)
                    {
                        list2.Add(curve);
                    }
                    else
                    {
                        list.Add(curve);
                    }
                }
            }          
            // Overlapping closed outlines are merged first. With zero or one closed curve the list
            // comes back unchanged and holds the original entities.
            List<Entity> list4 = GeometryConverter.UnionClosedPolygons(list2, false);
            bool flag = false;
            bool flag2 = false;
            List<Entity> list5 = null;
            // Each open line is tried against each outline in turn. The first trimmed ring found
            // is added to list4 and the inner loop is left at once, so the foreach does not
            // continue over a list that was just changed.
            foreach (Entity entity2 in list)
            {
                foreach (Entity entity3 in list4)
                {
                    bool flag3 = false;
                    Entity entity4 = GeometryConverter.CreateTrimmedPolyline(entity2, entity3, ref flag3);
                    if (flag3)
                    {
                        flag2 = true;
                    }
                    if (entity4 != null)
                    {
                        list4.Add(entity4);
                        flag = true;
                        break;
                    }
                    // list5 is created once and receives the first open line that reaches this
                    // point. Later lines do not enter it, because list5 is no longer null.
                    if (list5 == null)
                    {
                        list5 = new List<Entity>();
                        list5.Add(entity2);
                    }
                }
            }
            List<Entity> result;
            // If any ring was added, the outlines are unioned again, buffering the first one when
            // any trim relied on the buffered outline, and list5 then gets a second trimming pass.
            // Without any trim only the merged closed outlines are returned, and open lines are
            // not part of the result.
            if (flag)
            {
                result = GeometryConverter.MergeOpenLines(GeometryConverter.UnionClosedPolygons(list4, flag2), list5);
            }
            else
            {
                result = list4;
            }
            return result;
        }

        /// <summary>
        /// Concatenates the vertices of every Polyline in the list into one, skipping other entity
        /// types, with zero bulges and widths. Closed is set only for three or more vertices, so a
        /// requested closure on a shorter result is ignored.
        /// </summary>
        private static Polyline JoinPolylines(List<Entity> multiLines, bool closed = false)
        {
            Polyline polyline = new Polyline();
            int num = 0;
            foreach (Entity entity in multiLines)
            {
                Polyline polyline2 = entity as Polyline;
                if (polyline2 != null)
                {
                    for (int i = 0; i < polyline2.NumberOfVertices; i++)
                    {
                        Point2d point2dAt = polyline2.GetPoint2dAt(i);
                        polyline.AddVertexAt(num, point2dAt, 0.0, 0.0, 0.0);
                        num++;
                    }
                }
            }
            if (polyline.NumberOfVertices >= 3 && closed)
            {
                polyline.Closed = closed;
            }
            return polyline;
        }

        /// <summary>
        /// CircularArc2d measures its start and end angles from its reference vector. Here they
        /// become absolute angles: added to the reference angle for counter-clockwise arcs,
        /// subtracted for clockwise ones.
        /// </summary>
        private static Polyline ArcToPolyline(CircularArc2d arc, int digits = 7)
        {
            double startAngle = 0.0;
            double startAngle2 = 0.0;
            if (arc.IsClockWise)
            {
                startAngle = arc.ReferenceVector.Angle - arc.StartAngle;
                startAngle2 = arc.ReferenceVector.Angle - arc.EndAngle;
            }
            else
            {
                startAngle = arc.ReferenceVector.Angle + arc.StartAngle;
                startAngle2 = arc.ReferenceVector.Angle + arc.EndAngle;
            }
            // For a clockwise arc the two angles are swapped so the approximator always sweeps
            // counter-clockwise, and the points are reversed afterwards to restore the arc's own
            // direction. Example: a clockwise arc with reference angle pi/2, start 0 and end pi/2
            // gives pi/2 and 0. These are swapped to 0..pi/2, and the output runs from pi/2 back
            // to 0.
            if (arc.IsClockWise)
            {
                double startAngle3 = startAngle;
                startAngle = startAngle2;
                startAngle2 = startAngle3;
            }
            ArcApproximator arcApproximator = new ArcApproximator(new Point3d(arc.Center.X, arc.Center.Y, 0.0), arc.Radius, startAngle, startAngle2);
            Polyline polyline = new Polyline();
            // Points are rounded to digits, and each point's position in the list is used as its
            // vertex index.
            List<Coordinate> list2 = arcApproximator.GetPoints(48);
            if (arc.IsClockWise)
            {
                list2.Reverse();
            }
            foreach (Coordinate coordinate in list2)
            {
                int index = list2.IndexOf(coordinate);
                polyline.AddVertexAt(index, new Point2d(System.Math.Round(coordinate.X, digits), System.Math.Round(coordinate.Y, digits)), 0.0, 0.0, 0.0);
            }
            return polyline;
        }

        /// <summary>
        /// Second trimming pass: each remaining open line is tried against the current outlines. If
        /// any ring was added, the whole set is unioned again, buffering the first outline when a
        /// trim used the buffered boundary. A null list returns fwxs unchanged.
        /// </summary>
        private static List<Entity> MergeOpenLines(List<Entity> fwxs, List<Entity> noClosedLines)
        {
            List<Entity> result;
            if (noClosedLines == null)
            {
                result = fwxs;
            }
            else
            {
                bool flag = false;
                bool flag2 = false;
                foreach (Entity entity in noClosedLines)
                {
                    foreach (Entity entity2 in fwxs)
                    {
                        bool flag3 = false;
                        Entity entity3 = GeometryConverter.CreateTrimmedPolyline(entity, entity2, ref flag3);
                        if (flag3)
                        {
                            flag2 = true;
                        }
                        if (entity3 != null)
                        {
                            // Adding to fwxs is followed by break, so the inner foreach does not
                            // continue over the changed list.
                            fwxs.Add(entity3);
                            flag = true;
                            break;
                        }
                    }
                }
                if (flag)
                {
                    result = GeometryConverter.UnionClosedPolygons(fwxs, flag2);
                }
                else
                {
                    result = fwxs;
                }
            }
            return result;
        }

        /// <summary>
        /// <strong>UnionClosedPolygons</strong> 将单个的闭合曲线融合为一个，并进行简化
        /// </summary>
        public static List<Entity> UnionClosedPolygons(List<Entity> closedLine, bool bufferFirst = false)
        {
            // With zero or one entry the same list instance is returned, without simplification or
            // conversion to new Polylines.
            if (closedLine.Count == 1 || closedLine.Count == 0)
            {
                return closedLine;
            }
            int num = GeometryConverter.RoundingDigits;
            Stack<NetTopologySuite.Geometries.Geometry> stack = new Stack<NetTopologySuite.Geometries.Geometry>();
            Stack<NetTopologySuite.Geometries.Geometry> stack2 = new Stack<NetTopologySuite.Geometries.Geometry>();
            List<NetTopologySuite.Geometries.Geometry> list = new List<NetTopologySuite.Geometries.Geometry>();
            foreach (Entity entity in closedLine)
            {
                NetTopologySuite.Geometries.Geometry geometry = null;
                // With bufferFirst, only the first entity is grown by BufferDistance, and every
                // geometry is passed to RoundCoordinates with RoundingDigits. Otherwise entities
                // are converted with the working database and left unrounded.
                if (bufferFirst)
                {                   
                     geometry = CadGeometryConverter.ToGeometry(entity, null, true, null);
                     if (closedLine.IndexOf(entity) == 0)
                     {
                         geometry= geometry.Buffer(GeometryConverter.BufferDistance);
                     }                     
                     GeometryRounding.GeometryExtensions.RoundCoordinates(geometry, num);
                }
                else
                {
                    geometry= CadGeometryConverter.ToGeometry(entity, PluginSettings.GetWorkingDatabase(), true, null);
                }
                geometry = DouglasPeuckerSimplifier.Simplify(geometry, GeometryConverter.SimplifyTolerance);
                // All geometries start on stack2, so they are taken in reverse input order.
                stack2.Push(geometry);
            }
            // Greedy grouping: each popped geometry is unioned into the first group it intersects
            // or contains, and one that meets no group is parked on stack. Parked geometries go
            // back to stack2 whenever a group grows, because the larger group may now reach them.
            // When stack2 runs out with a geometry parked, the last parked one starts a new group.
            while (stack2.Count > 0 || stack.Count > 0)
            {
                bool flag = false;
                NetTopologySuite.Geometries.Geometry geometry2 = stack2.Pop();
                if (list.Count == 0)
                {
                    list.Add(geometry2);
                }
                else
                {
                    int num2 = 0;
                    foreach (NetTopologySuite.Geometries.Geometry geometry3 in list)
                    {
                        if (geometry2.Intersects(geometry3) || geometry2.Contains(geometry3))
                        {
                            flag = true;
                            break;
                        }
                        num2++;
                    }
                    if (!flag)
                    {
                        stack.Push(geometry2);
                        if (stack2.Count == 0)
                        {
                            NetTopologySuite.Geometries.Geometry item = stack.Pop();
                            list.Add(item);
                            foreach (NetTopologySuite.Geometries.Geometry item2 in stack)
                            {
                                stack2.Push(item2);
                            }
                            stack.Clear();
                        }
                    }
                    else
                    {
                        // Example with squares A, B and C, where only A and C overlap. C starts a
                        // group, B is parked, A joins C, and B returns. B is parked again and,
                        // with stack2 empty, becomes a second group.
                        list[num2] = list[num2].Union(geometry2);
                        foreach (NetTopologySuite.Geometries.Geometry item3 in stack)
                        {
                            stack2.Push(item3);
                        }
                        stack.Clear();
                    }
                }
            }
            List<Entity> list2 = new List<Entity>();
            foreach (NetTopologySuite.Geometries.Geometry geometry4 in list)
            {
                // Each group is simplified again and turned into a closed Polyline from its
                // coordinates minus the last one, which repeats the first.
                NetTopologySuite.Geometries.Geometry geometry5 = NetTopologySuite.Simplify.DouglasPeuckerSimplifier.Simplify(geometry4, GeometryConverter.SimplifyTolerance);
                Polyline polyline = new Polyline();
                for (int i = 0; i < geometry5.Coordinates.Length - 1; i++)
                {
                    polyline.AddVertexAt(i, new Point2d(geometry5.Coordinates[i].X, geometry5.Coordinates[i].Y), 0.0, 0.0, 0.0);
                }
                polyline.Thickness = 0.3;
                if (geometry5.Coordinates.Length > 2)
                {
                    polyline.Closed = true;
                }
                list2.Add(polyline);
            }
            return list2;
        }

        /// <summary>
        /// Returns the index of the first segment coordinates[i]..coordinates[i+1] that
        /// IsPointWithinTolerance accepts for point with tolerance 0.02, or -1 if none does.
        /// vertexIndex becomes i or i + 1 when point equals that segment end exactly in X and Y,
        /// and -1 otherwise.
        /// </summary>
        private static int FindSegmentIndex(Coordinate[] coordinates, Coordinate point, ref int vertexIndex)
        {
            int result = -1;
            vertexIndex = -1;
            for (int i = 0; i < coordinates.Length - 1; i++)
            {
                if (GeometryAlgorithms.IsPointWithinTolerance(coordinates[i], coordinates[i + 1], point, 0.02f))
                {
                    result = i;
                    if (coordinates[i].Equals(point))
                    {
                        vertexIndex = i;
                    }
                    // Checking the far end after the near one lets a point at the segment's end
                    // vertex report i + 1.
                    if (!coordinates[i + 1].Equals(point))
                    {
                        break;
                    }
                    vertexIndex = i + 1;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the shared settings once, before first use: buffer distance and simplification
        /// tolerance at 0.001 drawing units, and rounding at 3 places.
        /// </summary>
        static GeometryConverter()
        {
            GeometryConverter.BufferDistance = 0.001;
            GeometryConverter.SimplifyTolerance = 0.001;
            GeometryConverter.RoundingDigits = 3;
        }
    }
}
