/*
 * Gives a request one data-access object, which passes SQL through to SqlDb, and adds small
 * services for conversion, auto ids, wordings and attachments. SystemConfig.DBA keeps the object
 * in HttpContext.Items, so every call within one request shares it. A transaction is opened with
 * BeginTransaction and ended with Commit or Rollback, and the transaction state lives in SqlDb.
 * Conv turns unreadable input into 0, "" or DateTime.MinValue instead of throwing.
 */
using System.Data;
using FenraNia.Code;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace FenraNia.Data
{
    /// <summary>The data access of the current request.</summary>
    public static class SystemConfig
    {
        /// <summary>
        /// ??= creates the object on a request's first use and returns the same one afterward;
        /// without a current HttpContext there are no Items to read.
        /// </summary>
        public static DbAccess DBA => (DbAccess)(Global.HttpContextAccessor.HttpContext.Items["DBA"] ??= new DbAccess());
    }

    /// <summary>Hands each statement on to SqlDb; between BeginTransaction and its end, the statements run in that transaction.</summary>
    public class DbAccess
    {
        public DataView GetDataView(string strSql, params object[] args) => SqlDb.Query(strSql, args).DefaultView;

        /// <summary>The first value, or null when there is none.</summary>
        public object GetScalar(string strSql, params object[] args)
        {
            object objValue = SqlDb.Scalar(strSql, args);
            // DBNull becomes null, so callers test for one kind of empty.
            return objValue == DBNull.Value ? null : objValue;
        }

        public object GetSingle(string strSql, params object[] args) => GetScalar(strSql, args);

        public int ExecuteNonQuery(string strSql, params object[] args) => SqlDb.Execute(strSql, args);

        public DbAccess BeginTransaction()
        {
            // Returns itself so a caller can chain, e.g. DBA.BeginTransaction() followed later by
            // Commit() or Rollback().
            SqlDb.BeginTransaction();
            return this;
        }

        public void Commit() => SqlDb.EndTransaction(true);

        public void Rollback() => SqlDb.EndTransaction(false);

        public DbAccess getDbEm() => this;

        /// <summary>The empty date as an SQL literal.</summary>
        public string getDateEmpty => "'" + SystemValue.Date0 + "'";
    }

    public static class _entitySqlBuilder
    {
        /// <summary>The SQL as this database takes it: SqlDb rewrites what it must.</summary>
        public static string ParseQuerySql(string strSql) => strSql;
    }

    public static class Conv
    {
        /// <summary>
        /// "12" gives 12; "1.5", "abc" and null all give 0.
        /// </summary>
        public static int ToInt(object objValue) => int.TryParse(Convert.ToString(objValue), out int intValue) ? intValue : 0;

        public static string ToStr(object objValue) => Convert.ToString(objValue) ?? "";

        /// <summary>
        /// Parsing follows the current culture; text it can't read gives DateTime.MinValue.
        /// </summary>
        public static DateTime ToDateTime(object objValue) => DateTime.TryParse(Convert.ToString(objValue), out DateTime dateValue) ? dateValue : DateTime.MinValue;
    }

    public static class Utility
    {
        public static string GetTranError(Exception ex) => ex.Message;
    }

    /// <summary>Runs whose attachments were changed.</summary>
    public static class TAutoIdService
    {
        public const string PARENT_ID_NAME_ATTACH = "ATTACH";

        /// <summary>
        /// A count above 0 means the run is already recorded. AddAutoId inserts without checking,
        /// so a caller checks here first to avoid duplicate rows.
        /// </summary>
        public static bool IsAutoId(string strName, long intId) =>
            Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM flow_auto_id WHERE PARENT_ID_NAME = @0 AND PARENT_ID = @1", strName, intId)) > 0;

        public static void AddAutoId(string strName, long intId) =>
            SqlDb.Execute("INSERT INTO flow_auto_id (PARENT_ID_NAME, PARENT_ID) VALUES (@0, @1)", strName, intId);
    }

    /// <summary>Common words by dictionary code.</summary>
    public static class TFlowWording
    {
        public static DataView GetWordings(string strDictCode, int pageSize, int pageNum) =>
            SqlDb.Query("SELECT WORDING_ID, WORDING FROM flow_wording WHERE DICT_CODE = @0 ORDER BY ORDER_NO, WORDING_ID LIMIT @1, @2",
                strDictCode, (Math.Max(pageNum, 1) - 1) * pageSize, pageSize).DefaultView;
    }

    public static class CodeTable
    {
        public static class fields
        {
            public const string CODE_NO = "CODE_NO";
            public const string CODE_NAME = "CODE_NAME";
        }
    }

    /// <summary>A run's attached files (T_ATTACHMENT).</summary>
    public class TAttachmentService
    {
        public const int CLASS_OA = 1;
        public const int CLASS_WORKFLOW = 2;

        public static class fields
        {
            public const string ATTACHMENT_NAME = "ATTACHMENT_NAME";
        }

        public TAttachmentService(int intUnused)
        {
        }

        public void DoDelete(string[] ids, int intClass, int intUnused)
        {
            // Ids are trimmed and blank ones skipped, and only rows of the given attachment class
            // are deleted.
            foreach (string strId in ids.Where(id => id.Trim() != ""))
                SqlDb.Execute("DELETE FROM T_ATTACHMENT WHERE ATTACH_ID = @0 AND ATTACH_CLASS = @1", strId.Trim(), intClass);
        }
    }

    public static class DataViewExtensions
    {
        /// <summary>
        /// SelectListItem takes the text first and the value second, hence the order of the
        /// arguments.
        /// </summary>
        public static List<SelectListItem> GetSelectListItem(this DataView dv, string strValueField, string strTextField) =>
            dv.Cast<DataRowView>().Select(row => new SelectListItem(Convert.ToString(row[strTextField]), Convert.ToString(row[strValueField]))).ToList();
    }
}
