using FenraNia.Code;

namespace FenraNia.Base
{
    /// <summary>The plan's uploads.</summary>
    public static class uplPlan
    {
        /// <summary>Deletes the file "file" from the attachments of plan "id" (query); tells whether it was there.</summary>
        public static object DeleteFile(HttpRequest request)
        {
            string strAttachmentId = Convert.ToString(Plan.GetPlan(Convert.ToInt64(request.Query["id"]))["Attachment"]);
            string strFile = Global.RootPath + "/" + Global.strFileUploadPath + strAttachmentId + "/" + Path.GetFileName(request.Query["file"].ToString());
            bool isDeleted = strAttachmentId != "" && File.Exists(strFile);
            if (isDeleted)
                File.Delete(strFile);
            return new { deleted = isDeleted };
        }
    }
}
