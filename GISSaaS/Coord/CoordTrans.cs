// GISSaaS.Coord, the vendor's coordinate library: transformation of points between two coordinate systems
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;

namespace GISSaaS.Coord
{
    /// <summary>
    /// Converts points from one coordinate system to another. It projects or unprojects as each
    /// side needs and can apply a four- or seven-parameter datum shift, either given directly or
    /// fitted lazily from SamePoints.
    /// </summary>
    public class CoordTrans
    {
        private readonly bool isSwitchXY;

        /// <summary>
        /// Neither side gets a zone width or meridian, so CoordinateSystem falls back to 3-degree
        /// zones. Both sides are taken to carry zone numbers, and X and Y are not swapped.
        /// </summary>
        public CoordTrans(CoordinateSystemName from, CoordinateSystemName to)
            : this(from, null, null, to, null, null, true, true, false)
        {
        }

        /// <summary>
        /// The target side gets no zone width or meridian and is taken to carry zone numbers in its
        /// eastings.
        /// </summary>
        public CoordTrans(CoordinateSystemName from, double? fromZoneWide, double? fromMeridian, CoordinateSystemName to, bool fromContainProjNo, bool isSwitchXY)
            : this(from, fromZoneWide, fromMeridian, to, null, null, fromContainProjNo, true, isSwitchXY)
        {
        }

        public CoordTrans(CoordinateSystemName from, double? fromZoneWide, double? fromMeridian,
            CoordinateSystemName to, double? toZoneWide, double? toMeridian, bool fromContainProjNo, bool toContainProjNo, bool isSwitchXY)
        {
            // Constructing a CoordinateSystem throws ArgumentException for a name without an
            // ellipsoid (None, ErrorCoordinate), so such systems fail here rather than at the
            // first point.
            FromCoordinateSystem = new CoordinateSystem(from, fromZoneWide, fromMeridian, fromContainProjNo);
            ToCoordinateSystem = new CoordinateSystem(to, toZoneWide, toMeridian, toContainProjNo);
            this.isSwitchXY = isSwitchXY;
        }

        public CoordinateSystem FromCoordinateSystem { get; private set; }

        public CoordinateSystem ToCoordinateSystem { get; private set; }

        /// <summary>
        /// Read only when GetTransParam has to fit parameters from SamePoints. Left unset it is
        /// 四参数, the enum's first member, so fitting then yields a FourParameter.
        /// </summary>
        public CoordTransParamType CoordTransParamType { get; set; }

        /// <summary>
        /// 转换参数，为空时由同名点计算
        /// </summary>
        public CoordTransParamBase CoordTransParam { get; set; }

        /// <summary>
        /// Source point mapped to target point. Keys compare by value through Point.Equals, so each
        /// source position appears once.
        /// </summary>
        public Dictionary<Point, Point> SamePoints { get; set; }

        public bool IsProjToGeo
        {
            get { return FromCoordinateSystem.IsProjected && !ToCoordinateSystem.IsProjected; }
        }

        public bool IsGeoToProj
        {
            get { return !FromCoordinateSystem.IsProjected && ToCoordinateSystem.IsProjected; }
        }

        /// <summary>
        /// A Point made from X and Y alone has Z 0, so 2D points pass through with height 0. The
        /// result is a new Point.
        /// </summary>
        public Point TransCoord(Point point)
        {
            double x = 0, y = 0, z = 0;
            TransCoord(point.X, point.Y, point.Z, ref x, ref y, ref z);
            return new Point(x, y, z);
        }

        /// <summary>
        /// 四参数作用于两侧的平面坐标(地理坐标先按本侧分带投影)，七参数作用于空间直角坐标
        /// </summary>
        public void TransCoord(double x, double y, double z, ref double toX, ref double toY, ref double toZ)
        {
            // With isSwitchXY the input pair is taken in (north, east) or (lat, lon) order and
            // swapped so x is easting or longitude, as Project and ToGeocentric expect. The output
            // is not swapped back.
            if (isSwitchXY)
            {
                double t = x; x = y; y = t;
            }
            // The first call may fit parameters, so it can throw ArgumentException when SamePoints
            // has too few pairs.
            CoordTransParamBase param = GetTransParam();
            // Four parameters act on plane coordinates: a geographic source is projected first,
            // and a geographic target is unprojected afterwards. z passes through unchanged.
            if (param is FourParameter)
            {
                if (!FromCoordinateSystem.IsProjected)
                    FromCoordinateSystem.Project(ref x, ref y);
                param.Transform(ref x, ref y, ref z);
                if (!ToCoordinateSystem.IsProjected)
                    ToCoordinateSystem.Unproject(ref x, ref y);
            }
            else
            {
                // Seven-parameter or no-parameter path: the point is first brought to geographic
                // degrees on the source ellipsoid.
                if (FromCoordinateSystem.IsProjected)
                    FromCoordinateSystem.Unproject(ref x, ref y);
                // param is null only when no parameters were set and SamePoints is null. The datum
                // step is then skipped. Example: a Gauss 3-degree source and a CGS2000 target give
                // plain longitude and latitude.
                if (param != null)
                {
                    // The shift works on geocentric X, Y, Z. The source ellipsoid converts in and
                    // the target ellipsoid converts out, using z as the ellipsoidal height.
                    FromCoordinateSystem.ToGeocentric(ref x, ref y, ref z);
                    param.Transform(ref x, ref y, ref z);
                    ToCoordinateSystem.FromGeocentric(ref x, ref y, ref z);
                }
                if (ToCoordinateSystem.IsProjected)
                    ToCoordinateSystem.Project(ref x, ref y);
            }
            toX = x;
            toY = y;
            toZ = z;
        }

        /// <summary>
        /// Fits parameters from SamePoints when none were given or all are zero, and stores them in
        /// CoordTransParam so later calls reuse them. Setting CoordTransParam back to null forces a
        /// refit on the next call.
        /// </summary>
        private CoordTransParamBase GetTransParam()
        {
            if ((CoordTransParam == null || CoordTransParam.IsNull()) && SamePoints != null)
            {
                CoordTransParamBase param = CoordTransParamType == CoordTransParamType.四参数 ? (CoordTransParamBase)new FourParameter() : new SevenParameter();
                param.CalculateTransParam(SamePoints);
                CoordTransParam = param;
            }
            return CoordTransParam;
        }

        /// <summary>
        /// Compares semi-major axis and inverse flattening exactly. CGCS2000 and WGS84 differ in
        /// inverse flattening (298.257222101 vs 298.257223563), so they are unequal; None and
        /// ErrorCoordinate both get 0 and 0, so they compare equal.
        /// </summary>
        public static bool EllipsoidEqual(CoordinateSystemName first, CoordinateSystemName second)
        {
            double a1, f1, a2, f2;
            CoordinateSystem.GetEllipsoid(first, out a1, out f1);
            CoordinateSystem.GetEllipsoid(second, out a2, out f2);
            return a1 == a2 && f1 == f2;
        }

        /// <summary>
        /// A range guess: true if the pair fits longitude and latitude in either order. Example:
        /// (116.4, 39.9) is true and (500000, 4400000) is false; any pair with both values within
        /// ±90 is true.
        /// </summary>
        public static bool IsGeographicCoordinate(Coordinate coordinate)
        {
            double x = coordinate.X, y = coordinate.Y;
            return x >= -180.0 && x <= 180.0 && y >= -90.0 && y <= 90.0
                || x >= -90.0 && x <= 90.0 && y >= -180.0 && y <= 180.0;
        }

        /// <summary>
        /// Exactly these seven names count as projected. CoordinateSystem.IsProjected relies on
        /// this, so TransCoord treats any name missing here as geographic.
        /// </summary>
        public static bool IsProjectedCoordinateSystem(CoordinateSystemName name)
        {
            switch (name)
            {
                case CoordinateSystemName.CGCS2000GaoSiZone3Degree:
                case CoordinateSystemName.CGCS2000GaoSiZone1Point5Degree:
                case CoordinateSystemName.BeiJing54GaoSiZone3Degree:
                case CoordinateSystemName.CGS2000Projection:
                case CoordinateSystemName.BJS54Projection:
                case CoordinateSystemName.WGS84Projection:
                case CoordinateSystemName.RGF93Projection:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 坐标系的中文名称
        /// </summary>
        public static string GetCoordinateSystemTypeText(string name)
        {
            // Enum.Parse is case-sensitive and throws for an unknown name or null. A numeric
            // string outside the enum parses and falls to 无效坐标系, as does ErrorCoordinate.
            switch ((CoordinateSystemName)Enum.Parse(typeof(CoordinateSystemName), name))
            {
                case CoordinateSystemName.None: return "无";
                case CoordinateSystemName.Geographic: return "地理坐标系";
                case CoordinateSystemName.XiAn80Geographic: return "西安80地理坐标系";
                case CoordinateSystemName.Beijing54Geographic: return "北京54地理坐标系";
                case CoordinateSystemName.CGCS2000GaoSiZone3Degree: return "CGCS2000高斯3度带坐标系";
                case CoordinateSystemName.CGCS2000GaoSiZone1Point5Degree: return "CGCS2000高斯1.5度带坐标系";
                case CoordinateSystemName.BeiJing54GaoSiZone3Degree: return "北京54高斯3度带坐标系";
                case CoordinateSystemName.CGS2000: return "CGCS2000经纬度";
                case CoordinateSystemName.CGS2000Projection: return "CGCS2000高斯投影";
                case CoordinateSystemName.BJS54: return "北京54经纬度";
                case CoordinateSystemName.BJS54Projection: return "北京54高斯投影";
                case CoordinateSystemName.WGS84: return "WGS84经纬度";
                case CoordinateSystemName.WGS84Projection: return "WGS84高斯投影";
                case CoordinateSystemName.RGF93: return "RGF93经纬度";
                case CoordinateSystemName.RGF93Projection: return "RGF93高斯投影";
                default: return "无效坐标系";
            }
        }
    }
}
