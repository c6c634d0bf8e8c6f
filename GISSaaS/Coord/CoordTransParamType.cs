// GISSaaS.Coord, the vendor's coordinate library: kind of transformation parameters
namespace GISSaaS.Coord
{
    public enum CoordTransParamType
    {
        四参数,
        七参数
    }
}
