using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace FenraNia
{
    /// <summary>
    /// Data access and settings of the office pages, handed on to SqlDb and ConfigService. Each statement runs for the signed-in user: the
    /// database's OaLoginUser() gives him to the views. The connection arguments (pooled, connection, database)
    /// name SqlDb's one database, so they are not read.
    /// </summary>
    public static class WebCore
    {
        /// <summary>Set by the pages while they read or write.</summary>
        public static bool OaRead, OaWrite;

        static DataTable Query(string sql, IEnumerable<object> args)
        {
            return SqlDb.Query("SET @OaLoginUser = @OaLoginUserId; " + sql, args.Append(new MySqlParameter("@OaLoginUserId", Global.strLoginUserId)).ToArray());
        }

        /// <summary>The values in order of the @names that sql holds outside its quotes.</summary>
        static IEnumerable<object> Bind(string sql, IEnumerable<string> names, object[] values)
        {
            names ??= Regex.Matches(Regex.Replace(sql, "'[^']*'", ""), @"@\w+").Select(name => name.Value).Distinct();
            return names.Zip(values, (name, value) => new MySqlParameter(name, value));
        }

        /// <summary>The signed-in user's id.</summary>
        public static string OaConnect(bool isPooled, string strConnection, string strDatabase)
        {
            return Global.strLoginUserId;
        }

        public static void OaBeginTrans(bool isPooled, string strConnection, string strDatabase)
        {
            SqlDb.BeginTransaction();
        }

        public static void OaCommitTrans(bool isPooled, string strConnection, string strDatabase)
        {
            SqlDb.EndTransaction(true);
        }

        /// <summary>Ends the work: what no commit kept is undone.</summary>
        public static void OaDisconnect(bool isPooled, string strConnection, string strDatabase)
        {
            SqlDb.EndTransaction(false);
        }

        /// <summary>Runs sql with values for its @names in the order they first appear.</summary>
        public static void OaExecuteNonQuery(bool isPooled, string strConnection, string strDatabase, string sql, params object[] values)
        {
            Query(sql, Bind(sql, null, values));
        }

        /// <summary>The rows of "sql,@name,..." with values for the names after the sql.</summary>
        public static DataTable OaTable(bool isPooled, string strConnection, string strDatabase, string sqlAndNames, params object[] values)
        {
            Match names = Regex.Match(sqlAndNames, @"^(.*?)((?:\s*,\s*@\w+)*)\s*$", RegexOptions.Singleline);
            return Query(names.Groups[1].Value, Bind(null, names.Groups[2].Value.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries), values));
        }

        public static bool OaDataTableCheckEmpty(bool isPooled, string strConnection, string strDatabase, DataTable table)
        {
            return table == null || table.Rows.Count == 0;
        }

        /// <summary>The values of column in table where the condition holds, joined by separator.</summary>
        public static string OaSelectComma(bool isPooled, string strConnection, string strDatabase, string table, string column, string where, string separator)
        {
            return OaSelectComma(table, column, column, where, separator);
        }

        /// <summary>As the other form, in the order of orderColumn.</summary>
        public static string OaSelectComma(string table, string column, string orderColumn, string where, string separator)
        {
            DataTable values = Query("SELECT " + column + " FROM " + table + " WHERE " + where + " ORDER BY " + orderColumn, []);
            return string.Join(separator, values.Rows.Cast<DataRow>().Select(row => row[0].ToString()));
        }

        /// <summary>Page page (from 1; 0 is 1) of table's rows where the condition holds; returns the count of all such rows.</summary>
        public static long OaDataSet(ref DataTable table, string tableName, string keyColumn, string orderBy, string where, int pageSize, long page)
        {
            where = where == "" ? "" : " WHERE " + where;
            table = Query("SELECT * FROM " + tableName + where + " ORDER BY " + orderBy + " LIMIT @0 OFFSET @1", [pageSize, (Math.Max(page, 1) - 1) * pageSize]);
            return Convert.ToInt64(Query("SELECT COUNT(" + keyColumn + ") FROM " + tableName + where, []).Rows[0][0]);
        }

        /// <summary>Calls the stored procedure with args bound in order; its rows are kept in the request's Items["obatTable000002"].</summary>
        public static void OaExecuteSP(string strProcedure, params object[] args)
        {
            Global.HttpContextAccessor.HttpContext.Items["obatTable000002"] = Query("CALL " + strProcedure + "(" + string.Join(", ", args.Select((arg, i) => "@" + i)) + ")", args);
        }

        /// <summary>The setting key of appsettings.json, "" when it is not set.</summary>
        public static string OaGetConfig(string key)
        {
            return ConfigService.GetConfig(key);
        }

        /// <summary>The rows of sql with @P1, @P2, ... written as the values of a list that leads each with a comma.</summary>
        public static DataTable OaTableCommaArgs(string sql, string args)
        {
            string[] values = args.Split(',');
            for (int i = values.Length - 1; i >= 1; i--)
                sql = sql.Replace("@P" + i, values[i]);
            return Query(sql, []);
        }

        public static bool OaCheckInteger(string text)
        {
            return int.TryParse(text, out _);
        }

        /// <summary>Whether text is a date as yyyy-MM-dd.</summary>
        public static bool OaCheckDate(string text)
        {
            return DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
        }
    }
}
