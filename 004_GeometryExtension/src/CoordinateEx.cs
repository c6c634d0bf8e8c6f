/*
 * Rounds each X, Y and Z of one coordinate, or of every coordinate in an array, to a given number
 * of decimal places, and always returns CoordinateZ values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NetTopologySuite.Geometries;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Operation.Union;


namespace NetTopologySuite.GeometryExtension
{
    public static class CoordinateEx
    {
        /// <summary>
        /// 坐标三维，四舍五入
        /// </summary>
        /// <param name="c"></param>
        /// <param name="decimals">保留几位小数</param>
        /// <returns></returns>
        public static Coordinate Round(this Coordinate c, int decimals)
        {
            // Math.Round with a digit count rounds halves to even, so 2.5 at 0 decimals gives 2. A
            // plain 2D Coordinate reports Z as NaN, which stays NaN here.
            return new CoordinateZ(Math.Round(c.X, decimals), Math.Round(c.Y, decimals), Math.Round(c.Z, decimals));
        }
        /// <summary>
        /// 坐标数组三维，四舍五入
        /// </summary>
        /// <param name="coords"></param>
        /// <param name="decimals">保留几位小数</param>
        /// <returns></returns>
        public static Coordinate[] Round(this Coordinate[] coords, int decimals)
        {
            // ToList copies the array, so the caller's array is left unchanged and a new array of
            // rounded coordinates is returned.
            List<Coordinate> cls = coords.ToList();
            for (int i = 0; i < cls.Count; i++)
            {
                cls[i] = CoordinateEx.Round(cls[i], decimals);
            }
            return cls.ToArray();
        }
    }


}
