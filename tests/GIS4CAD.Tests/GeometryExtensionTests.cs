using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.GeometryExtension;
using Xunit;

namespace GIS4CAD.Tests
{
    public class GeometryExtensionTests
    {
        static readonly NTSUtils Nts = NTSUtils.Instance;
        static T Wkt<T>(string wkt) where T : Geometry => (T)Nts.WktToGeometry(wkt);

        [Fact]
        public void WktToGeometryReadsAndValidateKeepsValidPolygon()
        {
            var poly = Wkt<Polygon>("POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))");
            Assert.Equal(100, poly.Area, 6);
            Assert.Equal(100, Nts.Validate(poly).Area, 6);
        }
    }
}
