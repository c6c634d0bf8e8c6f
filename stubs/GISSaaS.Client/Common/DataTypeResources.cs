// Stand-in for the vendor's resource class GISSaaS.Client.Common.DataTypeResources.DataTypeResources.
namespace GISSaaS.Client.Common.DataTypeResources
{
    public static class DataTypeResources
    {
        public const string appendingFile = "正在追加文件 ...";
    }
}
