using System.Data;

namespace DbHelperSQL
{
    /// <summary>The T-SQL helper of the pages; it hands each statement to SqlDb.</summary>
    public static class SQLHelper
    {
        /// <summary>The first value; a BIGINT count comes as int, as SQL Server's COUNT gives it.</summary>
        public static object GetScalar(string strSql)
        {
            object objValue = SqlDb.Scalar(strSql);
            return objValue is long lngValue ? Convert.ToInt32(lngValue) : objValue;
        }

        public static DataSet Query(string strSql)
        {
            DataSet dstResult = new DataSet();
            dstResult.Tables.Add(SqlDb.Query(strSql));
            return dstResult;
        }

        public static int ExecuteSqlTran(string strSql)
        {
            return SqlDb.Execute(strSql);
        }
    }
}
