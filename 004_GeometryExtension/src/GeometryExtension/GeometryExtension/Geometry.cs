using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Index.Strtree;
using NetTopologySuite.Operation.Union;

using GeoAPI.CoordinateSystems;
using GeoAPI.CoordinateSystems.Transformations;
using GeoAPI.Geometries;

using NetTopologySuite.Operation.Linemerge;

namespace NetTopologySuite.GeometryExtension
{
    /// <summary>
    /// IGeometry扩展方法
    /// </summary>
    public static class GeometryEx
    {

        /// <summary>
        /// 求图形合并
        /// </summary>
        /// <param name="geometries"></param>
        /// <returns></returns>
        public static IGeometry Union(this List<IGeometry> geometries)
        {
            if (geometries.Count == 0)
                return null;
            if (geometries.Count == 1)
                return geometries[0];
            IGeometry union = geometries[0].Union(geometries[1]);
            if (geometries.Count > 2)
            {
                for (int i = 2; i < geometries.Count; i++)
                {
                    union = union.Union(geometries[i]);
                }
            }
            return union;
        }
        /// <summary>
        /// 求图形相交
        /// </summary>
        /// <param name="geometries"></param>
        /// <returns></returns>
        public static IGeometry Intersect(this List<IGeometry> geometries)
        {
            if (geometries.Count == 0)
                return null;
            if (geometries.Count == 1)
                return geometries[0];
            IGeometry intersect = geometries[0].Intersection(geometries[1]);
            if (geometries.Count > 2)
            {
                for (int i = 2; i < geometries.Count; i++)
                {
                    if (intersect.IsEmpty)
                        break;
                    intersect = intersect.Intersection(geometries[i]);
                }
            }
            return intersect;
        }
        /// <summary>
        /// 求图形求差
        /// </summary>
        /// <param name="geometries"></param>
        /// <returns></returns>
        public static IGeometry Difference(this List<IGeometry> geometries)
        {
            if (geometries.Count == 0)
                return null;
            if (geometries.Count == 1)
                return geometries[0];
            IGeometry diff = geometries[0].Difference(geometries[1]);
            if (geometries.Count > 2)
            {
                for (int i = 2; i < geometries.Count; i++)
                {
                    if (diff.IsEmpty)
                        break;
                    diff = diff.Difference(geometries[i]);
                }
            }
            return diff;
        }

        /// <summary>
        /// 合并：考虑能连接的线是包含连接的，如(0 0, 1 1, 2 2)与(1 1, 2 2)
        /// </summary>
        /// <param name="lss"></param>
        /// <returns></returns>
        public static List<ILineString> Merge(this List<ILineString> lss)
        {
            List<ILineString> lStrs = lss;
            while (IsAnyIntersect(lStrs))
            {
                lStrs = LinesMerge(lStrs);
            }
            return lStrs;
        }

        private static List<ILineString> LinesMerge(List<ILineString> lss)
        {
            List<ILineString> lStrs = new List<ILineString>();
            while (lss.Count != 0)
            {
                ILineString ls = lss[0];
                lss.Remove(ls);
                IEnumerable<ILineString> ldrs = lss.Where(m => IsAdjacent(m, ls));
                if (ldrs.Any())
                {
                    ILineString ldr = ldrs.First();
                    ILineString nLd = LineStringEx.Merge(ls, ldr);
                    if (nLd != null)
                    {
                        lStrs.Add(nLd);
                        lss.Remove(ldr);
                    }
                    else
                    {
                        lStrs.Add(ls);
                    }
                }
                else
                {
                    lStrs.Add(ls);
                }
            }
            return lStrs;
        }

        private static Boolean IsAnyIntersect(List<ILineString> lss)
        {
            foreach (ILineString ls in lss)
            {
                if (lss.Any(m => !m.Equals(ls) && IsAdjacent(m, ls)))
                {
                    return true;
                }
            }
            return false;
        }

        private static Boolean IsAdjacent(ILineString ls1, ILineString ls2)
        {
            if (ls1.Overlaps(ls2))
                return true;
            LineMerger merger = new LineMerger();
            merger.Add(ls1);
            merger.Add(ls2);
            return merger.GetMergedLineStrings().Count == 1;
        }
    }
}
