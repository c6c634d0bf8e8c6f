/*
 * Repairs invalid polygonal geometries and parses WKT, all through one lazily created shared
 * instance. Validate normalizes valid polygons, multipolygons and collections in place and returns
 * them. For invalid ones it turns every ring into noded linework with AddLineString and feeds it
 * to an NTS Polygonizer. ToPolygonGeometry then keeps the face with the largest envelope,
 * subtracts faces lying mostly inside it or its holes, and unions the rest. Other geometry types
 * pass through untouched, and an input that yields no faces comes back as null.
 */
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Polygonize;
using System.Collections.Generic;
using System.Linq;

namespace NetTopologySuite.GeometryExtension
{
    /// <summary>
    /// NTS工具类
    /// </summary>
    public class NTSUtils
    {
        /// <summary>
        /// Set on the first read of Instance; lockObj serializes that first creation so concurrent
        /// first callers get the same object.
        /// </summary>
        private static NTSUtils _this = null;
        private static readonly object lockObj = new object();
        /// <summary>
        /// 对外提供获取单例属性
        /// </summary>
        public static NTSUtils Instance
        {
            get
            {
                // Checked both outside and inside the lock, so the lock is only taken while the
                // instance is still unset.
                if (_this == null)
                {
                    lock (lockObj)
                    {
                        if (_this == null)
                        {
                            _this = new NTSUtils();
                        }
                        return _this;
                    }
                }
                else
                {
                    return _this;
                }
            }
        }

        /// <summary>
        /// 对几何对象进行合法化检查
        /// </summary>
        /// <param name="geometry">几何对象</param>
        /// <returns>被检查后的几何对象</returns>
        public Geometry Validate(Geometry geometry)
        {
            Polygonizer polygonizer = null;

            // Subtypes are tested first because in NTS both Polygon and MultiPolygon derive from
            // GeometryCollection.
            if (geometry is Polygon)
            {
                if (geometry.IsValid)
                {
                    // Normalize rewrites the caller's geometry in place (ring order and
                    // orientation), so valid input comes back as the same, modified object.
                    geometry.Normalize();
                    return geometry;
                }

                polygonizer = new Polygonizer();

                AddPolygon(geometry as Polygon, polygonizer);
            }
            else if (geometry is MultiPolygon)
            {
                if (geometry.IsValid)
                {
                    geometry.Normalize();
                    return geometry;
                }

                polygonizer = new Polygonizer();

                int i = geometry.NumGeometries;
                // Visits members from last to first, e.g. 3 members are read as indices 2, 1, 0.
                while (i-- > 0)
                {
                    AddPolygon(geometry.GetGeometryN(i) as Polygon, polygonizer);
                }
            }
            else if (geometry is GeometryCollection)
            {
                if (geometry.IsValid)
                {
                    geometry.Normalize();
                    return geometry;
                }

                polygonizer = new Polygonizer();

                int i = geometry.NumGeometries;
                while (i-- > 0)
                {
                    var g = geometry.GetGeometryN(i);
                    // Only polygonal members contribute linework; points and lines in the
                    // collection are absent from the repaired result.
                    if (g is Polygon)
                        AddPolygon(g as Polygon, polygonizer);
                    else if (g is MultiPolygon)
                    {
                        int n = g.NumGeometries;
                        while (n-- > 0)
                        {
                            AddPolygon(g.GetGeometryN(n) as Polygon, polygonizer);
                        }
                    }
                }
            }
            else
            {
                return geometry;
            }

            // Returns null instead of the input when the linework forms no faces.
            return ToPolygonGeometry(polygonizer.GetPolygons(), geometry.Factory);
        }

        /// <summary>  
        /// 将多边形几何对象添加进Polygonizer对象  
        /// </summary>  
        /// <param name="polygon">多边形对象</param>  
        /// <param name="polygonizer">Polygonizer对象</param>  
        private void AddPolygon(Polygon polygon, Polygonizer polygonizer)
        {
            // Holes are added as separate linework, so the polygonizer yields each hole as a face
            // of its own besides the holed shell; ToPolygonGeometry has to subtract those again.
            AddLineString(polygon.ExteriorRing, polygonizer);

            int i = polygon.NumInteriorRings;
            while (i-- > 0)
            {
                AddLineString(polygon.GetInteriorRingN(i), polygonizer);
            }
        }

        /// <summary>  
        /// 将线串几何对象添加进Polygonizer对象  
        /// </summary>  
        /// <param name="lineString">线串对象</param>  
        /// <param name="polygonizer">Polygonizer对象</param>  
        private void AddLineString(LineString lineString, Polygonizer polygonizer)
        {
            if (lineString is LinearRing)
            {
                // LinearRing需转成线串，并且将与第一个点相交的线段打断  
                lineString = lineString.Factory.CreateLineString(lineString.CoordinateSequence);
            }

            var point = lineString.Factory.CreatePoint(lineString.GetCoordinateN(0));

            // Unioning the line with its own start point makes NTS node it, splitting it at every
            // self-crossing and at the start vertex. A bow-tie ring thus becomes separate edges
            // the polygonizer can close into faces.
            var union = lineString.Union(point);

            polygonizer.Add(union);
        }

        /// <summary>  
        /// 从Polygonizer对象中获取多边形对象，并构造MultiPolygon几何对象  
        /// </summary>  
        /// <param name="polygons">Polygonizer对象中的多边形</param>  
        /// <param name="factory">工厂对象</param>  
        /// <returns>几何对象</returns>  
        private Geometry ToPolygonGeometry(ICollection<Geometry> polygons, GeometryFactory factory)
        {
            int count = polygons.Count();

            switch (count)
            {
                case 0:
                    return null;
                case 1:
                    return polygons.FirstOrDefault();
                default:
                    var list = polygons.ToList();
                    // Ranks faces by bounding-box area, not true area; on a tie the first face in
                    // list order becomes the base.
                    var maxArea = list.Select(x => x.Envelope.Area).Max();
                    var maxPolygon = list.FirstOrDefault(x => x.Envelope.Area == maxArea);

                    var result = maxPolygon;

                    for (int i = 0; i < list.Count; i++)
                    {
                        var item = list[i];

                        // Skips the base face and any face equal to it, so it is never merged with
                        // itself.
                        if (item == null || item.Equals(maxPolygon))
                            continue;

                        // While result is still a single Polygon with holes, those holes are
                        // rebuilt as faces to test the item against; once a union makes result a
                        // MultiPolygon, this step no longer runs.
                        if (result is Polygon)
                        {
                            var polygon = result as Polygon;

                            if (polygon != null && polygon.NumInteriorRings > 0)
                            {
                                var plgnz = new Polygonizer();

                                int n = polygon.NumInteriorRings;
                                while (n-- > 0)
                                {
                                    AddLineString(polygon.GetInteriorRingN(n), plgnz);
                                }

                                var polys = plgnz.GetPolygons().ToList();

                                if (polys.Count > 0)
                                {
                                    bool flag = false;
                                    foreach (var itm in polys)
                                    {
                                        if (itm.Intersects(item))
                                        {
                                            // The item counts as a hole when more than 90% of its
                                            // area lies inside one rebuilt hole, e.g. 9.5 of 10
                                            // gives 0.95 and the item is cut from result.
                                            if (itm.Intersection(item).Area / item.Area > 0.9)
                                            {
                                                flag = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (flag)
                                    {
                                        result = result.Difference(item);
                                        continue;
                                    }
                                }
                            }
                        }

                        // Measured against the base face, not the accumulated result. For an item
                        // of area 10, an overlap of 9.5 (0.95) cuts it out, while an overlap of 9
                        // (exactly 0.9) or 5 merges it.
                        if (maxPolygon.Intersects(item))
                        {
                            if (maxPolygon.Intersection(item).Area / item.Area > 0.9)
                            {
                                result = result.Difference(item);
                            }
                            else
                            {
                                result = result.Union(item);
                            }
                        }
                        else
                        {
                            // Faces disjoint from the base face are added, so separate islands
                            // survive as parts of a MultiPolygon.
                            result = result.Union(item);
                        }
                    }

                    return result;
            }
        }

        /// <summary>
        /// WKT转几何对象
        /// </summary>
        /// <param name="wkt">表示几何对象的text</param>
        /// <returns>几何对象</returns>
        public Geometry WktToGeometry(string wkt)
        {
            // Builds a new reader on each call; Read parses the text using the reader's default
            // geometry factory.
            WKTReader reader = new WKTReader();
            return reader.Read(wkt);
        }
    }
}
