using System.Data;

namespace FenraNia.Component
{
    /// <summary>Runs procedure calls written as clsSQL builds them, through SqlDb.</summary>
    public static class clsDataAccess
    {
        /// <summary>Runs the call; the columns of the first row it answers, if any, are its output values.</summary>
        public static int ExecuteNonQuery(string strSql, List<object> arrParameters, out Dictionary<string, object> outputParameters)
        {
            DataTable dtb = SqlDb.Query(strSql, arrParameters.ToArray());
            outputParameters = dtb.Columns.Cast<DataColumn>().Where(c => dtb.Rows.Count > 0).ToDictionary(c => c.ColumnName, c => dtb.Rows[0][c]);
            return dtb.Rows.Count;
        }

        /// <summary>The rows of a paged call; total is the count of all the rows that it pages (its intTotalItems).</summary>
        public static DataTable GetTableBySQL(string strSql, List<object> arrParameters, out long total)
        {
            DataTable dtb = GetTableBySQL(strSql, arrParameters);
            total = dtb.Rows.Count > 0 && dtb.Columns.Contains("intTotalItems") ? Convert.ToInt64(dtb.Rows[0]["intTotalItems"]) : dtb.Rows.Count;
            return dtb;
        }

        public static DataTable GetTableBySQL(string strSql, List<object> arrParameters)
        {
            return SqlDb.Query(strSql, arrParameters.ToArray());
        }
    }
}
