// The vendor library's kinds of spatial database; each name is also its format's Name.
namespace GISSaaS.IO.Format
{
    public enum DatabaseType
    {
        SQLServer,
        MySql,
        PostgreSql
    }
}
