/*
 * Turns a DataView's rows into a JSON array of column-to-value objects, with DBNull as null, and
 * lists every user as a CODE_NO and CODE_NAME pair for pickers.
 */
using System.Data;
using System.Security.Claims;
using System.Text.Json;
using FenraNia.Code;

namespace FenraNia.Grant
{
    public static class TJsonGrant
    {
        public static string DataViewToJson(DataView dv) =>
            JsonSerializer.Serialize(dv.Cast<DataRowView>().Select(row => dv.Table.Columns.Cast<DataColumn>().ToDictionary(column => column.ColumnName, column => row[column.ColumnName] is DBNull ? null : row[column.ColumnName])));
    }

    public static class TDeptUserMent
    {
        /// <summary>The users one may hand work to (CODE_NO, CODE_NAME).</summary>
        public static DataView GetUsers(ClaimsPrincipal user, int intDeptId, int intKind) =>
            SqlDb.Query("SELECT UserId AS CODE_NO, Name AS CODE_NAME FROM users ORDER BY UserId").DefaultView;
    }
}
