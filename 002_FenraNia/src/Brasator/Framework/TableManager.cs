using System.Data;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;

namespace Brasator.Framework
{
    /// <summary>Table helpers of a page's request: the temp area that a form's files wait in.</summary>
    public class TableManager
    {
        readonly HttpRequest Request;

        public readonly TableConnection Conn = new TableConnection();

        public TableManager(string strConnectionName, HttpRequest request, HttpResponse response)
        {
            Request = request;
        }

        /// <summary>The name of a new temp area, the form's temp guid.</summary>
        public string GenerateTempFile(string strGroupId)
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>Drops the file named by the query's name from the temp area named by its guid.</summary>
        public ActionResult DeleteTempFile()
        {
            string strGuid = Request.Query["guid"];
            string strFile = Path.Combine(FileManager.TempFolder(strGuid), Path.GetFileName(Request.Query["name"].ToString()));
            bool blnFound = FileManager.TempFiles(strGuid).Contains(strFile);
            if (blnFound)
                File.Delete(strFile);
            return new JsonResult(new { status = blnFound ? 1 : 0 });
        }
    
        /// <summary>The rows of a table as the options of a select list, JSON [{value, text}].</summary>
        public ActionResult SelectList(string strTable, string strValueColumn, string strTextColumn)
        {
            return new JsonResult(SqlDb.Query("SELECT " + strValueColumn + ", " + strTextColumn + " FROM " + strTable + " ORDER BY " + strValueColumn).Rows.Cast<DataRow>()
                .Select(row => new { value = row[strValueColumn].ToString(), text = row[strTextColumn].ToString() }));
        }
    }

    /// <summary>The queries of a table manager; named parameters (@meetingId) are filled by position.</summary>
    public class TableConnection
    {
        public DataTable GetDataTable(string strSql, params object[] args)
        {
            List<string> names = new List<string>();
            return SqlDb.Query(Regex.Replace(strSql, @"(?<!@)@[A-Za-z_]\w*", match =>
            {
                if (!names.Contains(match.Value))
                    names.Add(match.Value);
                return "@" + names.IndexOf(match.Value);
            }), args);
        }
    }

    /// <summary>Single-value lookups: {_, text column, key column, key} gives the text of that key's row.</summary>
    public class TableManager2(string strConnectionName, HttpRequest request, HttpResponse response)
    {
        public string LogicQuery(string strTable, string[] aryValue)
        {
            return Convert.ToString(SqlDb.Scalar("SELECT " + aryValue[1] + " FROM " + strTable + " WHERE " + aryValue[2] + " = @0", aryValue[3]));
        }
    }
}
