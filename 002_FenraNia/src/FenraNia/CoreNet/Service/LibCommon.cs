using System.Data;
using Microsoft.Data.SqlClient;
using MySqlConnector;

namespace CoreNet.Service
{
    /// <summary>Data, settings and paths for the page of one request; the SQL is handed on to SqlDb.</summary>
    public class LibCommon
    {
        readonly HttpContext _httpContext;

        public LibCommon(HttpContext httpContext)
        {
            _httpContext = httpContext;
        }

        public DataTable SqlQuery(string sql, ref List<SqlParameter> parameters)
        {
            return SqlDb.Query(sql, parameters.ToArray());
        }

        public T SqlScalar<T>(string sql, ref List<SqlParameter> parameters)
        {
            return (T)Convert.ChangeType(SqlDb.Scalar(sql, parameters.ToArray()), typeof(T));
        }

        public void ExecuteSqlNoReturn(string sql, ref List<SqlParameter> parameters)
        {
            SqlDb.Execute(sql, parameters.ToArray());
        }

        /// <summary>The ORDER BY clause of column in direction ("asc"/"desc").</summary>
        public string OrderbyString(string type, string column, string direction, string column2, string direction2, string column3)
        {
            return "order by " + column + " " + direction;
        }

        public string CurrentDBName()
        {
            return new MySqlConnectionStringBuilder(SqlDb.ConnectionString).Database;
        }

        public string GetWebRootPath()
        {
            return Global.RootPath;
        }

        /// <summary>The first value that sql gives for the record id, or "".</summary>
        public string LoadStringDynamic(string database, string module, string id, string sql)
        {
            return SqlDb.Scalar(sql + " where record_id = @0", id)?.ToString() ?? "";
        }

        /// <summary>The setting key of configuration, or "" when it is not set.</summary>
        public string ReturnCloudConfig(string key, IConfiguration configuration)
        {
            return configuration[key] ?? "";
        }

        /// <summary>The setting key of the site's configuration.</summary>
        public string CheckString(string key)
        {
            return ReturnCloudConfig(key, _httpContext.RequestServices.GetRequiredService<IConfiguration>());
        }
    }
}
