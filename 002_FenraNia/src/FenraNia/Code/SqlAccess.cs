using System.Data;

namespace FenraNia.Code
{
    /// <summary>Queries of a named connection; "Linkage" is the application's database, SqlDb's.</summary>
    public class SqlAccess
    {
        public DataTable GetDataTable(string strSql, string strConnection)
        {
            return SqlDb.Query(strSql);
        }

        /// <summary>The first value the query answers, as text; "" when none.</summary>
        public string GetScalar(string strSql, string strConnection)
        {
            return SqlDb.Scalar(strSql)?.ToString() ?? "";
        }
    }
}
