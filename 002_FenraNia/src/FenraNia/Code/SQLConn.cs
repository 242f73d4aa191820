using System.Data;
using Brasator.FenraNia.Data;
using Microsoft.EntityFrameworkCore;

namespace FenraNia.Code
{
    /// <summary>The connection of HRMDbContext: the same database as SqlDb.</summary>
    public static class SQLConn
    {
        public static DbContextOptions<HRMDbContext> HRMDbContext()
        {
            return new DbContextOptionsBuilder<HRMDbContext>().UseMySql(SqlDb.ConnectionString, new MariaDbServerVersion(new Version(10, 11))).Options;
        }

        public static DataTable GetDataTable(string sql)
        {
            return SqlDb.Query(sql);
        }

        /// <summary>An application value from the settings, "" when it is not set.</summary>
        public static string GetValue(string strKey)
        {
            return ConfigService.GetConfig(strKey);
        }
    }
}
