using System.Data;
using System.Data.Common;
using FenraNia.Code;

namespace DbHelperSQL
{
    /// <summary>
    /// The T-SQL helper of the contact and mail pages, handed on to SqlDb. A page of rows comes back as a list of
    /// rows, which goes to JSON; the pagers' "AS $table" mark is dropped.
    /// </summary>
    public static class SQLHelper
    {
        static string Prepare(string sql)
        {
            return sql.Replace(" AS $table", "");
        }

        /// <summary>A COUNT comes back as Int64: one that fits is given as Int32, as the callers unbox it.</summary>
        public static object GetScalar(string sql, params DbParameter[] ps)
        {
            object value = SqlDb.Scalar(Prepare(sql), ps);
            return value is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : value;
        }

        public static DataSet Query(string sql, params DbParameter[] ps)
        {
            DataSet dst = new DataSet();
            dst.Tables.Add(SqlDb.Query(Prepare(sql), ps));
            return dst;
        }

        /// <summary>The rows of page intPageIndex (from 0), intPageSize rows a page.</summary>
        public static object ExecuteDataTableWithPage(string sql, int intPageSize, int intPageIndex)
        {
            return SqlDb.Rows(SqlDb.Query(Prepare(sql) + " LIMIT @0, @1", intPageIndex * intPageSize, intPageSize));
        }

        /// <summary>The rows of page intPageNum (from 1).</summary>
        public static object List(string sql, int intPageNum, int intPageSize)
        {
            return ExecuteDataTableWithPage(sql, intPageSize, intPageNum - 1);
        }

        public static int ExecuteSqlByTime(string sql, params DbParameter[] ps)
        {
            return SqlDb.Execute(Prepare(sql), ps);
        }

        public static int ExecuteSqlWithParams(string sql, params DbParameter[] ps)
        {
            return ExecuteSqlByTime(sql, ps);
        }

        public static int ExecuteSqlTran(string sql)
        {
            return ExecuteSqlByTime(sql);
        }

        /// <summary>One transaction; current_IDENT is the id of the INSERT before it.</summary>
        public static void ExecuteSqlStringListTran(List<(string sql, System.Data.SqlClient.SqlParameter[] ps)> statements)
        {
            SqlDb.ExecuteTransaction(statements.Select(statement => (Prepare(statement.sql), (object[])statement.ps)));
        }
    }
}
