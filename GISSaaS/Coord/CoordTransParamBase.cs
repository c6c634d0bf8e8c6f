// GISSaaS.Coord, the vendor's coordinate library: transformation parameters fitted from same points (同名点)
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GISSaaS.Coord
{
    /// <summary>
    /// Base of the transformation parameters. CoordTrans checks IsNull, calls CalculateTransParam
    /// to fit from same points, then calls Transform for each point; setters report changes through
    /// PropertyChanged.
    /// </summary>
    public abstract class CoordTransParamBase : INotifyPropertyChanged
    {
        /// <summary>
        /// 每弧度的秒数
        /// </summary>
        internal const double SecondsPerRadian = 180 * 3600 / Math.PI;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 由同名点按最小二乘计算参数
        /// </summary>
        public abstract void CalculateTransParam(Dictionary<Point, Point> samePoints);

        /// <summary>
        /// 参数是否全为0
        /// </summary>
        public abstract bool IsNull();

        internal abstract void Transform(ref double x, ref double y, ref double z);

        /// <summary>
        /// Assigns and raises PropertyChanged every time, even when the value is unchanged. With no
        /// subscriber it only assigns.
        /// </summary>
        protected void SetValue(ref double field, double value, string propertyName)
        {
            field = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected static void CheckSamePoints(Dictionary<Point, Point> samePoints, int minCount, string paramName)
        {
            // A null dictionary counts as zero points in the message. Example: one pair for 四参数
            // reports that at least 2 are needed and only 1 is given.
            if (samePoints == null || samePoints.Count < minCount)
                throw new ArgumentException(string.Format("计算{0}至少需要{1}个同名点，当前只有{2}个。", paramName, minCount, samePoints == null ? 0 : samePoints.Count));
        }
    }
}
