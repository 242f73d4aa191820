using System.Data;

namespace FenraNia.Code
{
    /// <summary>The workflow lists' database and the signed-in user's values, read from the current request.</summary>
    public static class SystemValue
    {
        public static readonly DataBase DataBase = new DataBase();

        /// <summary>The end time of a run that is still open.</summary>
        public static string Date0 = "0000-00-00 00:00:00";

        public static int int_DefaultPage = 0;

        public static string StrLoginUserID => Global.strLoginUserId;
        public static int int_UserID => GeneralTool.StrToInt(StrLoginUserID);
        public static int int_UserDeptID => GeneralTool.StrToInt(Global.strLoginDeptId);
    }

    /// <summary>Builds the lists' SQL from its parts and runs it through SqlDb.</summary>
    public class DataBase
    {
        /// <summary>1: MySQL, whose IFNULL and "AS" aliases the SQL takes.</summary>
        public int DBType = 1;

        /// <summary>The tail is an ORDER BY or WHERE clause, or a bare condition.</summary>
        public DataTable GetDataTable(string strTables, string strFields, string strTail)
        {
            string strClause = strTail.TrimStart();
            if (!strClause.StartsWith("ORDER BY", StringComparison.OrdinalIgnoreCase) && !strClause.StartsWith("WHERE", StringComparison.OrdinalIgnoreCase))
                strClause = "WHERE " + strClause;
            return SqlDb.Query("SELECT " + strFields + " FROM " + strTables + " " + strClause);
        }

        public DataTable GetPageDataTable(string strTables, string strFields, string strWhere, string strOrder, long intPage = 1, int intPageSize = 0)
        {
            if (intPageSize <= 0)
                intPageSize = Global.intDefaultPageSize;
            return SqlDb.Query(Select(strTables, strFields, strWhere, strOrder) + " LIMIT @0, @1", (Math.Max(intPage, 1) - 1) * intPageSize, intPageSize);
        }

        static string Select(string strTables, string strFields, string strWhere, string strOrder)
        {
            return "SELECT " + strFields + " FROM " + strTables + (strWhere.Trim().Length > 0 ? " WHERE " + strWhere : "") + " " + strOrder;
        }

        public void ReadData(string strSql, out DataTable dtbData) => dtbData = SqlDb.Query(strSql);

        /// <summary>strSql is a SELECT without its SELECT, such as "COUNT(*) AS DATA_COUNT FROM ...".</summary>
        public void ReadData(string strSql, out long intData) => intData = Convert.ToInt64(SqlDb.Scalar("SELECT " + strSql));

        public void ReadData(string strTables, string strFields, string strWhere, string strOrder, out DataTable dtbData) =>
            dtbData = SqlDb.Query(Select(strTables, strFields, strWhere, strOrder));

        public void ReadData(string strTables, string strFields, string strWhere, out DataTable dtbData) =>
            ReadData(strTables, strFields, strWhere, "", out dtbData);

        /// <summary>The first value that the select gives, or "".</summary>
        public void ReadData(string strTables, string strFields, string strWhere, out string strData) =>
            strData = Convert.ToString(SqlDb.Scalar(Select(strTables, strFields, strWhere, ""))) ?? "";

        public string ExecuteScalar(string strTable, string strField, string strWhere, string strOrder, string strDefault)
        {
            object objValue = SqlDb.Scalar(Select(strTable, strField, strWhere, strOrder));
            return objValue == null || objValue == DBNull.Value ? strDefault : objValue.ToString();
        }

        public void LeftJoin(ref string strTables, string strTable, string strOn) => strTables += " LEFT JOIN " + strTable + " ON " + strOn;
        public void OuterJoin(ref string strTables, string strTable, string strOn) => strTables += " LEFT OUTER JOIN " + strTable + " ON " + strOn;
        public void InnerJoin(ref string strTables, string strTable, string strOn) => strTables += " INNER JOIN " + strTable + " ON " + strOn;

        public string ToField(string strField) => strField;

        /// <summary>The condition that the list strList holds strValue.</summary>
        public string FindInSet(string strValue, string strList) => "find_in_set(" + strValue + ", " + strList + ") > 0";

        /// <summary>The condition that strField ends with strText.</summary>
        public string RIGHT_EQ(string strField, string strText) => "RIGHT(" + strField + ", " + strText.Length + ") = '" + strText.Replace("'", "''") + "'";

        public double TotalDaysDiff(string strDate, DateTime dateTo) => (dateTo - Convert.ToDateTime(strDate)).TotalDays;
        public double TotalHoursDiff(string strDate, DateTime dateTo) => (dateTo - Convert.ToDateTime(strDate)).TotalHours;
        public double TotalMinutesDiff(string strDate, DateTime dateTo) => (dateTo - Convert.ToDateTime(strDate)).TotalMinutes;
        public int DaysOfTimeSpan(DateTime dateFrom, DateTime dateTo) => (dateTo - dateFrom).Days;
        public int HoursOfTimeSpan(DateTime dateFrom, DateTime dateTo) => (int)(dateTo - dateFrom).TotalHours;
        public int MinutesOfTimeSpan(DateTime dateFrom, DateTime dateTo) => (int)(dateTo - dateFrom).TotalMinutes;
    }

    /// <summary>Joins the values that are not empty with strSeparator.</summary>
    public static class DataBaseAccess
    {
        public static string CombinString(string strSeparator, params string[] values) => string.Join(strSeparator, values.Where(value => !string.IsNullOrEmpty(value)));
    }
}
