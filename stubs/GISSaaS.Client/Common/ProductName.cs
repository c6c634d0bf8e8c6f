// Stand-in for the vendor's GISSaaS.Client.Common.ProductName: the products the online service knows.
namespace GISSaaS.Client.Common
{
    public enum ProductName
    {
        GIS2CAD,
        GIS4CAD,
        GISSaaSForAutoCAD
    }
}
