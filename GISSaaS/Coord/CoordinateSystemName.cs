// GISSaaS.Coord, the vendor's coordinate library: the coordinate systems it transforms between
namespace GISSaaS.Coord
{
    public enum CoordinateSystemName
    {
        None,
        Geographic,
        XiAn80Geographic,
        Beijing54Geographic,
        CGCS2000GaoSiZone3Degree,
        CGCS2000GaoSiZone1Point5Degree,
        BeiJing54GaoSiZone3Degree,
        CGS2000,
        CGS2000Projection,
        BJS54,
        BJS54Projection,
        WGS84,
        WGS84Projection,
        RGF93,
        RGF93Projection,
        ErrorCoordinate
    }
}
