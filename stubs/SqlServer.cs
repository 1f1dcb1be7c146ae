// Stand-in for the SQL Server provider package (Microsoft.EntityFrameworkCore.SqlServer): SQL Server
// can't run here, so UseSqlServer hands on to SQLite and the library's given T-SQL runs unchanged.
namespace Microsoft.EntityFrameworkCore
{
    /// <summary>
    /// The UseSqlServer call the library makes, served by SQLite.
    /// </summary>
    public static class SqlServerStandInExtensions
    {
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        {
            return optionsBuilder.UseSqlite(connectionString);
        }
    }
}
