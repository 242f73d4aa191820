using System.Data;

namespace FenraNia
{
    /// <summary>Data access and settings of the office pages, handed on to SqlDb and ConfigService.</summary>
    public static class WebCore
    {
        /// <summary>Set by the pages while they read or write.</summary>
        public static bool obatRead, obatWrite;

        static HttpContext Context => Global.HttpContextAccessor.HttpContext;

        /// <summary>Page page (from 1) of table's rows where the condition holds; returns the count of all such rows.</summary>
        public static long obatDataSet(ref DataTable table, string tableName, string keyColumn, string orderBy, string where, int pageSize, long page)
        {
            where = where == "" ? "" : " WHERE " + where;
            table = SqlDb.Query("SELECT * FROM " + tableName + where + " ORDER BY " + orderBy + " LIMIT " + pageSize + " OFFSET " + (Math.Max(page, 1) - 1) * pageSize);
            return Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(" + keyColumn + ") FROM " + tableName + where));
        }

        /// <summary>Calls the stored procedure with args bound in order; its rows are kept in the request's Items["obatTable000002"].</summary>
        public static void obatExecuteSP(string strProcedure, params object[] args)
        {
            Context.Items["obatTable000002"] = SqlDb.Query("CALL " + strProcedure + "(" + string.Join(", ", args.Select((arg, i) => "@" + i)) + ")", args);
        }

        /// <summary>The setting key of appsettings.json, "" when it is not set.</summary>
        public static string abaqa(string key)
        {
            return ConfigService.GetConfig(key);
        }
    }
}
