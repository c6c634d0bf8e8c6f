// GISSaaS.Coord, the vendor's coordinate library: one side of a transformation, its ellipsoid and Gauss-Krüger zone
using System;
using System.Collections.Generic;
using System.Globalization;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace GISSaaS.Coord
{
    public class CoordinateSystem
    {
        /// <summary>
        /// ProjNet transforms shared by all instances, keyed by the projected WKT plus the inverse
        /// flag. Entries are only ever added.
        /// </summary>
        private static readonly Dictionary<string, MathTransform> projections = new Dictionary<string, MathTransform>();

        /// <summary>
        /// Axis and inverse flattening come from GetEllipsoid. zoneWide is 1.5 or 3 for names that
        /// fix it, else the given width, else 3.
        /// </summary>
        private readonly double semiMajorAxis, inverseFlattening, zoneWide;
        /// <summary>
        /// When set, this fixes the central meridian for Project and Unproject instead of deriving
        /// it from the longitude or the zone number.
        /// </summary>
        private readonly double? meridian;
        /// <summary>
        /// Whether eastings carry the zone number in their millions, as false easting = zone ×
        /// 1,000,000 + 500,000.
        /// </summary>
        private readonly bool isContainProjNo;

        internal CoordinateSystem(CoordinateSystemName name, double? zoneWide, double? meridian, bool isContainProjNo)
        {
            CoordinateSystemName = name;
            // GetEllipsoid returns false for None, ErrorCoordinate and undefined values, which
            // makes construction throw.
            if (!GetEllipsoid(name, out semiMajorAxis, out inverseFlattening))
                throw new ArgumentException("不支持的坐标系：" + CoordTrans.GetCoordinateSystemTypeText(name.ToString()));
            // 名称中带分带宽度的坐标系不取传入的带宽
            if (name == CoordinateSystemName.CGCS2000GaoSiZone1Point5Degree)
                this.zoneWide = 1.5;
            else if (name == CoordinateSystemName.CGCS2000GaoSiZone3Degree || name == CoordinateSystemName.BeiJing54GaoSiZone3Degree)
                this.zoneWide = 3;
            else
                this.zoneWide = zoneWide ?? 3;
            this.meridian = meridian;
            this.isContainProjNo = isContainProjNo;
        }

        public CoordinateSystemName CoordinateSystemName { get; private set; }

        internal bool IsProjected
        {
            get { return CoordTrans.IsProjectedCoordinateSystem(CoordinateSystemName); }
        }

        /// <summary>
        /// 椭球长半轴和扁率倒数
        /// </summary>
        internal static bool GetEllipsoid(CoordinateSystemName name, out double a, out double invF)
        {
            // Names sharing an ellipsoid share a case group. The geographic, projected and zoned
            // forms of one datum get the same axis and flattening.
            switch (name)
            {
                case CoordinateSystemName.Geographic:
                case CoordinateSystemName.CGCS2000GaoSiZone3Degree:
                case CoordinateSystemName.CGCS2000GaoSiZone1Point5Degree:
                case CoordinateSystemName.CGS2000:
                case CoordinateSystemName.CGS2000Projection:
                case CoordinateSystemName.RGF93:
                case CoordinateSystemName.RGF93Projection:
                    a = 6378137; invF = 298.257222101; return true;
                case CoordinateSystemName.XiAn80Geographic:
                    a = 6378140; invF = 298.257; return true;
                case CoordinateSystemName.Beijing54Geographic:
                case CoordinateSystemName.BeiJing54GaoSiZone3Degree:
                case CoordinateSystemName.BJS54:
                case CoordinateSystemName.BJS54Projection:
                    a = 6378245; invF = 298.3; return true;
                case CoordinateSystemName.WGS84:
                case CoordinateSystemName.WGS84Projection:
                    a = 6378137; invF = 298.257223563; return true;
                default:
                    a = invF = 0; return false;
            }
        }

        /// <summary>
        /// 高斯投影正算：经纬度(度) -> 平面坐标(x东, y北)
        /// </summary>
        internal void Project(ref double x, ref double y)
        {
            // Without a meridian, the central meridian comes from the longitude. At 3° width,
            // 116.4 gives floor(38.8 + 0.5) × 3 = 117 and zone 39; at 6°, floor(19.4) × 6 + 3 =
            // 117 and zone 20; at 1.5°, 115.5 and zone 77.
            double centralMeridian = meridian ?? (zoneWide == 6 ? Math.Floor(x / 6) * 6 + 3 : Math.Floor(x / zoneWide + 0.5) * zoneWide);
            int zone = (int)Math.Round(zoneWide == 6 ? (centralMeridian + 3) / 6 : centralMeridian / zoneWide);
            // Without zone numbers the false easting is 500,000 m; with zone 39 it is 39,500,000
            // m.
            GetProjection(centralMeridian, isContainProjNo ? zone : 0, false).Transform(ref x, ref y);
        }

        /// <summary>
        /// 高斯投影反算：平面坐标 -> 经纬度(度)
        /// </summary>
        internal void Unproject(ref double x, ref double y)
        {
            // The zone is read from the easting's millions: 39,512,345 gives 39. Without zone
            // numbers it is 0, so a meridian must be given.
            int zone = isContainProjNo ? (int)Math.Floor(x / 1e6) : 0;
            if (!meridian.HasValue && zone == 0)
                throw new InvalidOperationException("坐标不含带号且未指定中央经线，无法反算经纬度。");
            // The inverse of the forward rule: zone 39 at 3° gives 117, and zone 20 at 6° gives 20
            // × 6 − 3 = 117.
            double centralMeridian = meridian ?? (zoneWide == 6 ? zone * 6 - 3 : zone * zoneWide);
            // Building the inverse with the same zone puts the same false easting in the WKT, so
            // the zone offset is removed again.
            GetProjection(centralMeridian, zone, true).Transform(ref x, ref y);
        }

        private MathTransform GetProjection(double centralMeridian, int zone, bool inverse)
        {
            // InvariantCulture keeps decimal points as dots in the WKT whatever the thread's
            // culture is.
            string geographic = string.Format(CultureInfo.InvariantCulture,
                "GEOGCS[\"G\",DATUM[\"D\",SPHEROID[\"S\",{0},{1}]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]", semiMajorAxis, inverseFlattening);
            // Transverse Mercator with scale 1 and latitude of origin 0 on this side's ellipsoid,
            // in metres.
            string wkt = string.Format(CultureInfo.InvariantCulture,
                "PROJCS[\"GK\",{0},PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",{1}],PARAMETER[\"scale_factor\",1],PARAMETER[\"false_easting\",{2}],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1]]",
                geographic, centralMeridian, zone * 1000000.0 + 500000);
            // The dictionary is static, so lookup and creation are serialised on it.
            lock (projections)
            {
                MathTransform transform;
                // The key holds the whole projected WKT, which embeds the ellipsoid, meridian and
                // false easting, plus "True" or "False" for the direction.
                if (!projections.TryGetValue(wkt + inverse, out transform))
                {
                    var factory = new CoordinateSystemFactory();
                    transform = new CoordinateTransformationFactory().CreateFromCoordinateSystems(
                        factory.CreateFromWkt(geographic), factory.CreateFromWkt(wkt)).MathTransform;
                    // The forward transform maps degrees to metres. The inverse is derived from it
                    // and cached under its own key.
                    if (inverse)
                        transform = transform.Inverse();
                    projections.Add(wkt + inverse, transform);
                }
                return transform;
            }
        }

        /// <summary>
        /// 大地坐标(经度, 纬度, 大地高) -> 空间直角坐标
        /// </summary>
        internal void ToGeocentric(ref double x, ref double y, ref double z)
        {
            // Squared eccentricity e² = f(2 − f) with f = 1/invF. For CGCS2000 this is about
            // 0.00669438.
            double e2 = (2 - 1 / inverseFlattening) / inverseFlattening;
            double lon = x * Math.PI / 180, lat = y * Math.PI / 180;
            // n is the prime-vertical radius of curvature at this latitude.
            double n = semiMajorAxis / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
            x = (n + z) * Math.Cos(lat) * Math.Cos(lon);
            y = (n + z) * Math.Cos(lat) * Math.Sin(lon);
            z = (n * (1 - e2) + z) * Math.Sin(lat);
        }

        /// <summary>
        /// 空间直角坐标 -> 大地坐标(经度, 纬度, 大地高)
        /// </summary>
        internal void FromGeocentric(ref double x, ref double y, ref double z)
        {
            double e2 = (2 - 1 / inverseFlattening) / inverseFlattening;
            double p = Math.Sqrt(x * x + y * y);
            // Starts from a latitude estimate that ignores height, then refines n, h and latitude
            // together over a fixed 10 rounds with no convergence test.
            double lat = Math.Atan2(z, p * (1 - e2)), n = semiMajorAxis, h = 0;
            for (int i = 0; i < 10; i++)
            {
                n = semiMajorAxis / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
                h = p / Math.Cos(lat) - n;
                lat = Math.Atan2(z, p * (1 - e2 * n / (n + h)));
            }
            // Atan2 keeps the longitude in the right quadrant, within −180 to 180 degrees.
            x = Math.Atan2(y, x) * 180 / Math.PI;
            y = lat * 180 / Math.PI;
            z = h;
        }
    }
}
