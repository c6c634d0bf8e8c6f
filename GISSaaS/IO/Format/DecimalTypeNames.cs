// The vendor library's names of the .NET floating types, whose dBase fields get decimals.
namespace GISSaaS.IO.Format
{
    public static class DecimalTypeNames
    {
        public const string Name1 = "System.Double";

        public const string Name2 = "System.Single";

        public const string Name3 = "System.Decimal";
    }
}
