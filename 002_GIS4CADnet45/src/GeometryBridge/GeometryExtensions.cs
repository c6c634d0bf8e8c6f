/*
 * Extension methods that let AutoCAD entities be measured, compared and combined through
 * NetTopologySuite geometry. Almost every method converts each entity with
 * CadGeometryConverter.ToGeometry, runs one NTS operation, and returns its result directly or maps
 * it back to AutoCAD types such as Point3d, Extents3d or Polyline. GetGeometry and GetGeometries
 * take a different route, through GeometryConverter with a database and a digit count. The
 * difference region also holds a point-in-ring classifier, which DifferenceAsPolylines uses to
 * split the result's outline into separate closed polylines. No state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acdb = Autodesk.AutoCAD.DatabaseServices;
using Acgi = Autodesk.AutoCAD.GraphicsInterface;
using Actrans = Autodesk.AutoCAD.DatabaseServices.TransactionManager;
using Acge = Autodesk.AutoCAD.Geometry;
using NetTopologySuite.Geometries;
using App.Geometry;
using CadGeometryConversion;
using Host;
using SpatialAlgorithms;
using ZoomCommands;

namespace GeometryBridge
{
    static class GeometryExtensions
    {
        /// <summary>
        /// Returns only the first geometry the converter produces for the entity, or null when the
        /// converter gives null or an empty list; use GetGeometries when an entity can yield
        /// several parts.
        /// </summary>
        public static NetTopologySuite.Geometries.Geometry GetGeometry(this Acdb.Entity that, Acdb.Database db = null, int digits = 7)
        {
            // Without a database argument the plugin's working database is used, so callers
            // outside a drawing context should pass one explicitly.
            if (db == null)
            {
                db = PluginSettings.GetWorkingDatabase();
            }
            // The digits value (7 unless given) is passed straight to the converter together with
            // a false flag.
            var geoms = GeometryConverter.ConvertEntityToGeometries(that, db, false, digits);
            if (geoms == null || geoms.Count == 0)
            {
                return null;
            }
            return geoms[0];
        }

        /// <summary>
        /// Same conversion as GetGeometry but returns the whole list; an empty result is turned
        /// into null, so callers test for null rather than for Count == 0.
        /// </summary>
        public static List<NetTopologySuite.Geometries.Geometry> GetGeometries(this Acdb.Entity that, Acdb.Database db = null, int digits = 7)
        {
            if (db == null)
            {
                db = PluginSettings.GetWorkingDatabase();
            }
            var geoms = GeometryConverter.ConvertEntityToGeometries(that, db, false, digits);
            if (geoms == null || geoms.Count == 0)
            {
                return null;
            }
            return geoms;
        }

        /// <summary>
        /// Builds a pure translation from the vector between the two points and applies it in
        /// place, e.g. origin (1,1,0) and target (4,5,0) move the entity by (3,4,0).
        /// </summary>
        public static void DisplaceEntity(this Acdb.Entity that,Acge.Point3d OriginPoint,Acge.Point3d targetPoint)
        {
            Acge.Matrix3d matrix = Acge.Matrix3d.Displacement(OriginPoint.GetVectorTo(targetPoint));
            that.TransformBy(matrix);
        }

        public static Acdb.Entity ToEntity(this NetTopologySuite.Geometries.Geometry that)
        {
           return null;
        }

        /// <summary>
        /// Returns null when the entity has no convertible geometry; otherwise the envelope held by
        /// the converted NTS geometry.
        /// </summary>
        public static Envelope GetEnvelope(this Acdb.Entity that)
        {
            var geom = CadGeometryConverter.ToGeometry(that, null, false, null);
            if(geom==null)
            {
                return null;
            }
            return geom.EnvelopeInternal;
        }

        public static double GetArea(this Acdb.Entity that)
        {
            return CadGeometryConverter.ToGeometry(that, null, false, null).Area;
        }

        /// <summary>
        /// Folds the envelopes of all non-null geometries into one; null elements are skipped, and
        /// a null or empty sequence yields null.
        /// </summary>
        static public Envelope Merge(this IEnumerable<NetTopologySuite.Geometries.Geometry> entities)
        {
            if (entities == null || entities.Count() == 0)
            {
                return null;
            }
            Envelope extends = null;
            int entCount = 0;
            foreach (var el in entities)
            {
                if (el == null)
                {
                    continue;
                }
                var objEx = el.EnvelopeInternal;
                // The first non-null envelope seeds the result, and later ones widen it.
                if (extends == null)
                {
                    extends = objEx;
                }
                extends.ExpandToInclude(objEx);
                entCount++;
            }
            return extends;
        }



        /// <summary>
        /// Combines the extents of entities into one envelope, but only for entities that pass the
        /// filters below; returns null when the input is null or empty, or when every entity is
        /// filtered out.
        /// </summary>
        static public Envelope GetEntitiesEnvelope(this IEnumerable<Acdb.Entity> entities)
        {
            if (entities == null || entities.Count() == 0)
            {
                return null;
            }
            Envelope extends = null;
            int entCount = 0;
            foreach (var el in entities)
            {
                if (el == null)
                {
                    continue;
                }

                // Text and block references are left out of the extents entirely, whatever their
                // size.
                if (el is Acdb.DBText || el is Acdb.BlockReference)
                {
                    continue;
                }

                Acdb.Entity entity = el as Acdb.Entity;

                if (CadGeometryConverter.ToGeometry(entity, null, false, null) == null)
                {
                    continue;
                }
                // The geometry is simplified with a Douglas-Peucker tolerance of 0.001 and
                // validated; entities whose simplified geometry is invalid do not contribute to
                // the extents.
                if(NetTopologySuite.Simplify.DouglasPeuckerSimplifier.Simplify(CadGeometryConverter.ToGeometry(el, null, false, null),0.001d).IsValid==false)
                {
                    continue;
                }

                // The envelope comes from AutoCAD's own GeometricExtents rather than the NTS
                // geometry, and Z is dropped; note that the entity is converted twice before
                // reaching this point.
                var objEx = new Envelope(el.GeometricExtents.MinPoint.X, el.GeometricExtents.MaxPoint.X, el.GeometricExtents.MinPoint.Y, el.GeometricExtents.MaxPoint.Y);

                if (extends == null)
                {
                    extends = objEx;
                }
                extends.ExpandToInclude(objEx);
                entCount++;
            }
            return extends;
        }

        /// <summary>
        /// Maps an envelope to flat extents with Z = 0 on both corners, e.g. X 0..10 and Y 5..8
        /// give (0,5,0)-(10,8,0).
        /// </summary>
        public static Acdb.Extents3d ToExtents3d(Envelope extends)
        {
            var point1 = new Autodesk.AutoCAD.Geometry.Point3d(extends.MinX, extends.MinY, 0);
            var point2 = new Autodesk.AutoCAD.Geometry.Point3d(extends.MaxX, extends.MaxY, 0);

            return new Acdb.Extents3d(point1, point2);
        }

        static public Acdb.Entity ThrowUnsupportedEntity(this Acdb.Entity that)
        {
            throw new Exception();
        }

        /// <summary>
        /// Uses the NTS centroid of the converted geometry, so the returned point always has Z = 0.
        /// </summary>
        static public Acge.Point3d GetCentroid(this Acdb.Entity that)
        {
            var geo = CadGeometryConverter.ToGeometry(that, null, false, null).Centroid;
            return new Acge.Point3d(geo.X, geo.Y, 0);
        }

        static public double GetLength(this Acdb.Entity that)
        {
            return CadGeometryConverter.ToGeometry(that, null, false, null).Length;
        }

        /// <summary>
        /// Serializes the converted geometry as Well-Known Binary.
        /// </summary>
        static public byte[] GetBinaryGeometry(this Acdb.Entity that)
        {
            return CadGeometryConverter.ToGeometry(that, null, false, null).AsBinary() as byte[];
        }

        static public string GetWktText(this Acdb.Entity that)
        {
            return CadGeometryConverter.ToGeometry(that, null, false, null).AsText();
        }

        /// <summary>
        /// This and the following predicates all convert both entities and delegate to the matching
        /// NTS relation, with the method's own entity as the left operand, so argument order
        /// matters for asymmetric tests such as Contains, Covers and Within.
        /// </summary>
        static public bool ContainsEntity(this Acdb.Entity that,Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.Contains(geo2);
        }

        static public bool IsCoveredByEntity(this Acdb.Entity that,Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.CoveredBy(geo2);
        }

        static public bool CoversEntity(this Acdb.Entity that, Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.Covers(geo2);
        }

        static public bool CrossesEntity(this Acdb.Entity that,Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.Crosses(geo2);
        }

        static public bool IsDisjointFrom(this Acdb.Entity that,Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.Disjoint(geo2);
        }

        public static double GetDistance(this Acdb.Entity that, Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.Distance(geo2);
        }

        /// <summary>
        /// EqualsExact compares vertex by vertex in order, so the same shape with a different start
        /// point or direction counts as unequal.
        /// </summary>
        static public bool IsExactlyEqual(this Acdb.Entity that, Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.EqualsExact(geo2);
        }

        /// <summary>
        /// Like IsExactlyEqual, but each pair of vertices may differ by up to the given tolerance.
        /// </summary>
        static public bool IsExactlyEqualWithinTolerance(this Acdb.Entity that, Acdb.Entity entity,double tolerance)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.EqualsExact(geo2,tolerance);
        }

        /// <summary>
        /// Both geometries are normalized before comparison, so differences in ring start point or
        /// orientation do not matter.
        /// </summary>
        static public bool IsNormalizedEqual(this Acdb.Entity that, Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.EqualsNormalized(geo2);
        }

        /// <summary>
        /// Compares point sets, so geometries with different vertex lists that cover the same
        /// points are equal.
        /// </summary>
        static public bool IsTopologicallyEqual(this Acdb.Entity that, Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.EqualsTopologically(geo2);
        }

        static public bool IntersectsEntity(this Acdb.Entity that,Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.Intersects(geo2);
        }

        /// <summary>
        /// True when the shortest distance between the two geometries is at most the given
        /// distance.
        /// </summary>
        static public bool IsWithinDistance(this Acdb.Entity that,Acdb.Entity entity,double distance)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.IsWithinDistance(geo2,distance);
        }

        static public bool OverlapsEntity(this Acdb.Entity that, Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.Overlaps(geo2);
        }

        /// <summary>
        /// The pattern is a nine-character DE-9IM matrix pattern; for example "T********" succeeds
        /// when the interiors intersect.
        /// </summary>
        static public bool Relate(this Acdb.Entity that, Acdb.Entity entity,string intersectionPattern)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.Relate(geo2, intersectionPattern);
        }

        static public bool TouchesEntity(this Acdb.Entity that, Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.Touches(geo2);
        }

        static public bool IsWithinEntity(this Acdb.Entity that, Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.Within(geo2);
        }

        /// <summary>
        /// Grows this entity's geometry by the distance and tests whether it contains the other
        /// entity; the buffer itself is computed outside the try block.
        /// </summary>
        public static bool ContainsAfterBuffer(this Acdb.Entity that, Acdb.Entity entity, double distance)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);

            var geom = geo1.Buffer(distance);
            try
            {
                return geom.Contains(geo2);
            }
            catch (Exception)
            {
                // If the containment test throws, the view zooms to the other entity with a marker
                // so the user can inspect it, and the method reports false.
                ZoomCommands2.ZoomToObjectWithMarker(PluginSettings.GetWorkingDatabase(), entity.Id, PluginSettings.GetActiveEditor(), false);
                return false;
            }
        }

        /// <summary>
        /// Returns null when the entity has no convertible geometry; otherwise the NTS buffer at
        /// the given distance, where a negative distance shrinks areal shapes.
        /// </summary>
        static public NetTopologySuite.Geometries.Geometry BufferGeometry(this Acdb.Entity that, double distance)
        {
            var geom = CadGeometryConverter.ToGeometry(that, null, false, null);
            if(geom==null)
            {
                return null;
            }
            return geom.Buffer(distance);
        }

        static public NetTopologySuite.Geometries.Geometry ThrowNotImplementedBuffer(this Acdb.Entity that, double distance,int quadrantSegments)
        {
            throw new Exception();
        }

        static public NetTopologySuite.Geometries.Geometry ThrowNotImplementedGeometry(this Acdb.Entity that)
        {
            throw new Exception();
        }

        /// <summary>
        /// Returns the part of this entity's geometry that lies outside the other's, as an NTS
        /// geometry.
        /// </summary>
        static public NetTopologySuite.Geometries.Geometry DifferenceGeometry(this Acdb.Entity that,Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.Difference(geo2);
        }

        /// <summary>
        /// Returns the shared part of both geometries as an NTS geometry.
        /// </summary>
        static public NetTopologySuite.Geometries.Geometry IntersectionOf(this Acdb.Entity that, Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.Intersection(geo2);
        }

        static public NetTopologySuite.Geometries.Geometry IntersectionGeometry(this Acdb.Entity that, Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            return geo1.Intersection(geo2);
        }

        static public NetTopologySuite.Geometries.Geometry ThrowNotImplementedUnion(this Acdb.Entity that, Acdb.Entity entity)
        {
            throw new Exception();
        }

        /// <summary>
        /// Unions the two geometries and rebuilds the outer boundary as a closed lightweight
        /// polyline; holes are not carried over.
        /// </summary>
        static public Acdb.Entity UnionAsPolyline(this Acdb.Entity that, Acdb.Entity entity)
        {
            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);
            // When the union is not a single Polygon, for example a MultiPolygon from disjoint
            // inputs, the cast gives null and the method returns null.
            var linearRing1 = geo1.Union(geo2) as Polygon;
            List<Coordinate> Coords = linearRing1 == null ? new List<Coordinate>() : linearRing1.Shell.Coordinates.ToList();
            if (Coords.Count <= 1)
            {
                return null;
            }
            Acdb.Polyline p = new Acdb.Polyline();
            for (var i = 0; i < Coords.Count; i++)
            {
                // Vertices are added with zero bulge and widths, so arcs in the inputs come back
                // as straight segments; the shell's repeated closing coordinate is added too.
                p.AddVertexAt(i, new Acge.Point2d(Coords[i].X, Coords[i].Y), 0, 0, 0);
            }
            p.Thickness = 0.3;
            // Thickness 0.3 is set and the polyline is marked closed before it is returned
            // unattached to any database.
            p.Closed = true;

            return p;
        }

        #region 差集
        /// <summary>
        /// Averages each axis, e.g. (0,0,0) and (4,2,0) give (2,1,0).
        /// </summary>
        public static Coordinate Midpoint(Coordinate c1, Coordinate c2)
        {
            double xcenter = (c2.X + c1.X) / 2;
            double ycenter = (c2.Y + c1.Y) / 2;
            double zcenter = (c2.Z + c1.Z) / 2;
            return new CoordinateZ(xcenter, ycenter, zcenter);
        }

        /// <summary>
        /// Computes the difference of two polylines and splits its coordinate sequence wherever a
        /// segment's midpoint lies inside the subtracted shape, returning each run of kept vertices
        /// as a closed polyline.
        /// </summary>
        public static List<Acdb.Polyline> DifferenceAsPolylines(this Acdb.Polyline that, Acdb.Polyline entity)
        {

            var geo1 = CadGeometryConverter.ToGeometry(that, null, false, null);
            var geo2 = CadGeometryConverter.ToGeometry(entity, null, false, null);

            var linearRing1 = geo1.Difference(geo2);
            // All coordinates of the difference are taken as one flat sequence; with a single
            // difference ring, consecutive coordinates are its vertices in order.
            List<Coordinate> Coords = linearRing1.Coordinates.ToList();
            // An empty or single-point difference yields null rather than an empty list.
            if (Coords.Count <= 1)
            {
                return null;
            }
            Acdb.Polyline p = new Acdb.Polyline();

            List<Acdb.Polyline> resultPline = new List<Acdb.Polyline>();
            int count = 0;
            // Index i visits each segment from Coords[i-1] to Coords[i]; the extra pass at i ==
            // Count tests the wrap-around segment from the last coordinate back to the first.
            for (int i = 1; i <= Coords.Count; i++)
            {

                //判断最后一点和起始点的中点
                if (i == Coords.Count)
                {
                    // Only a result of 1 (strictly inside) ends the current run; midpoints on an
                    // edge or vertex, or outside, keep the vertex.
                    if (ClassifyPointInRing(Midpoint(Coords[i - 1], Coords[0]), geo2.Coordinates.ToList()) == 1)
                    {
                        p.Thickness = 0.3;
                        p.Closed = true;

                        resultPline.Add(p);

                        p = new Acdb.Polyline();
                        count = 0;
                    }
                    else
                    {
                        // On the wrap-around pass the last vertex is appended and the open run is
                        // closed and added, so the final piece is always emitted.
                        p.AddVertexAt(count, new Acge.Point2d(Coords[i - 1].X, Coords[i - 1].Y), 0, 0, 0);
                        p.Thickness = 0.3;
                        p.Closed = true;
                        resultPline.Add(p);
                    }
                    continue;
                }


                //先判断两点的中点和插值目标的关系
                if (ClassifyPointInRing(Midpoint(Coords[i - 1], Coords[i]), geo2.Coordinates.ToList()) == 1)
                {
                    p.Thickness = 0.3;
                    p.Closed = true;

                    resultPline.Add(p);

                    p = new Acdb.Polyline();
                    count = 0;
                }
                else
                {
                    // The segment stays outside the subtracted shape, so its start vertex joins
                    // the current run at the next index.
                    p.AddVertexAt(count, new Acge.Point2d(Coords[i - 1].X, Coords[i - 1].Y), 0, 0, 0);
                    count++;
                }
            }
            return resultPline;
        }


        /// <summary>
        /// 判断点与多边形的位置关系
        /// 程序中使用角度叠加法判断夹角和绕向
        /// </summary>
        static public int ClassifyPointInRing(Coordinate point, List<Coordinate> polygon)
        {
            // Tolerance for comparing the angle sum and edge angles with 0, π and 2π; vertex
            // coincidence uses double.Epsilon instead, so only an exact match counts as a vertex.
            const double Equal = 0.00001;
            double angleSum;
            double angle;
            int res = -1;
            Coordinate next = new Coordinate();
            Coordinate current = new Coordinate();
            angleSum = 0.0;
            // Every vertex i is paired with i+1 modulo n, so the last vertex pairs with the first;
            // when the list is a single closed ring the final pair repeats one point.
            int n = polygon.Count; //目标多边形的顶点个数
            for (int i = 0; i < n; i++)
            {
                next.X = polygon[(i + 1) % n].X;
                next.Y = polygon[(i + 1) % n].Y;
                current.X = polygon[i % n].X;
                current.Y = polygon[i % n].Y;
                // A point equal to either end of the current edge stops the walk and returns 2.
                if (System.Math.Abs(point.X - next.X) < double.Epsilon && System.Math.Abs(point.Y - next.Y) < double.Epsilon
                    || System.Math.Abs(point.X - current.X) < double.Epsilon && System.Math.Abs(point.Y - current.Y) < double.Epsilon)
                {
                    res = 2;
                    break;//如果点p为多边形的顶点，返回2；在多边形的外部
                }
                //两个角度相减，得到两条边相对动点P点的夹角
                angle = GeometryAlgorithms.DegreesToRadians(GeometryAlgorithms.AngleBetweenDegrees(point, next) - GeometryAlgorithms.AngleBetweenDegrees(point, current));
                // An angle of about ±π means the point lies between the two vertices on a straight
                // line, that is on the edge, which returns 3; this check runs before the wrap
                // below.
                if (System.Math.Abs(System.Math.Abs(angle) - System.Math.PI) < Equal)
                {
                    res = 3;
                    break;//如果点P在多边形的一条边上，返回3
                }
                // Wraps the angle into the range -π to π, e.g. a difference of 270° (3π/2) becomes
                // -π/2, so each edge adds its shortest signed turn.
                if (angle > System.Math.PI)//如果夹角大于180度，减去360度
                {
                    angle = angle - 2 * System.Math.PI;
                }
                if (angle < -System.Math.PI) //如果夹角小于-180度，加上360度
                {
                    angle = 2 * System.Math.PI + angle;
                }
                angleSum += angle;
            }
            if (res != -1)
            {
                return res;  //返回2或3
            }
            // A total turn of about zero means the edges never wound around the point, so it is
            // outside the ring and 0 is returned.
            if (System.Math.Abs(angleSum) < Equal)
            {
                return 0; //返回0，如果和为0
            }
            // A total of about ±2π means one full winding in either direction, so the point is
            // inside and 1 is returned.
            if (System.Math.Abs(System.Math.Abs(angleSum) - 2 * System.Math.PI) < Equal)
            {
                return 1; //返回1，表示点在多边形内部
            }
            // Any other sum returns 2, the same code as the vertex case.
            return 2; //返回2，            在多边形外部
        }
        #endregion
    }
}
