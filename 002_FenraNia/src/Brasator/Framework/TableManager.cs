using Microsoft.AspNetCore.Mvc;

namespace Brasator.Framework
{
    /// <summary>Table helpers of a page's request: the temp area that a form's files wait in.</summary>
    public class TableManager
    {
        readonly HttpRequest Request;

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
    }
}
