/*
 * Folds a list of geometries from left to right into one union, intersection or difference, and
 * merges line strings that touch or overlap. Merge repeats LinesMerge passes for as long as
 * IsAnyIntersect finds a pair that IsAdjacent accepts. Each pass takes lines from the front of the
 * list, joins each one with the first adjacent line left using LineStringEx.Merge, and carries the
 * results to the next pass. So each pass can at most halve the number of lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Index.Strtree;
using NetTopologySuite.Operation.Union;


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
        public static Geometry Union(this List<Geometry> geometries)
        {
            // An empty list gives null. A single geometry comes back as the same instance, not as
            // a copy.
            if (geometries.Count == 0)
                return null;
            if (geometries.Count == 1)
                return geometries[0];
            // Left fold: for [A, B, C] the result is (A ∪ B) ∪ C.
            Geometry union = geometries[0].Union(geometries[1]);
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
        public static Geometry Intersect(this List<Geometry> geometries)
        {
            if (geometries.Count == 0)
                return null;
            if (geometries.Count == 1)
                return geometries[0];
            Geometry intersect = geometries[0].Intersection(geometries[1]);
            if (geometries.Count > 2)
            {
                for (int i = 2; i < geometries.Count; i++)
                {
                    // Once the running intersection is empty, further intersections stay empty, so
                    // the remaining geometries are skipped.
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
        public static Geometry Difference(this List<Geometry> geometries)
        {
            if (geometries.Count == 0)
                return null;
            if (geometries.Count == 1)
                return geometries[0];
            // The first geometry minus each later one in turn: for [A, B, C] the result is (A − B)
            // − C. Unlike Union and Intersect, the order of the list matters here.
            Geometry diff = geometries[0].Difference(geometries[1]);
            if (geometries.Count > 2)
            {
                for (int i = 2; i < geometries.Count; i++)
                {
                    // An empty remainder cannot shrink further, so the loop stops early.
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
        public static List<LineString> Merge(this List<LineString> lss)
        {
            // LinesMerge removes items from the list it is given. Copying here keeps the caller's
            // list intact, and later passes only consume lists that LinesMerge built itself.
            List<LineString> lStrs = new List<LineString>(lss);
            while (IsAnyIntersect(lStrs))
            {
                lStrs = LinesMerge(lStrs);
            }
            return lStrs;
        }

        private static List<LineString> LinesMerge(List<LineString> lss)
        {
            List<LineString> lStrs = new List<LineString>();
            while (lss.Count != 0)
            {
                // Takes the first line and removes it, so it is never compared with itself.
                LineString ls = lss[0];
                lss.Remove(ls);
                // Where is lazy, so Any and First both evaluate it against the list as it stands
                // now, after ls has been removed.
                IEnumerable<LineString> ldrs = lss.Where(m => IsAdjacent(m, ls));
                if (ldrs.Any())
                {
                    LineString ldr = ldrs.First();
                    LineString nLd = LineStringEx.Merge(ls, ldr);
                    // If the join yields null, ls is kept unchanged and ldr stays in the list to
                    // be handled later in the same pass.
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

        private static Boolean IsAnyIntersect(List<LineString> lss)
        {
            foreach (LineString ls in lss)
            {
                // !m.Equals(ls) skips ls itself, and any line that Equals reports as equal to it,
                // so such a pair never counts as adjacent.
                if (lss.Any(m => !m.Equals(ls) && IsAdjacent(m, ls)))
                {
                    return true;
                }
            }
            return false;
        }

        private static Boolean IsAdjacent(LineString ls1, LineString ls2)
        {
            // Overlaps is true for lines that share a stretch while each also has parts outside
            // the other.
            if (ls1.Overlaps(ls2))
                return true;
            LineMerger merger = new LineMerger();
            merger.Add(ls1);
            merger.Add(ls2);
            // LineMerger joins lines that meet end to end at a node where only they end. For
            // example, (0 0, 1 1) and (1 1, 2 2) give the single line (0 0, 1 1, 2 2), so the
            // count is 1. Lines that only cross mid-way stay two.
            return merger.GetMergedLineStrings().Count == 1;
        }
    }
}
