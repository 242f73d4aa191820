using System.Data;
using System.Net;
using System.Security.Claims;
using FenraNia.Component;
using Microsoft.Extensions.Localization;

namespace FenraNia.Storage
{
    /// <summary>
    /// Uploaded files, one cmsAttachment row each: Attachments = "storage category/file name", the file kept as
    /// storage category/{id}_M.{ext} in the attachment folder. A file waits with head 0 until the procedure that saves a
    /// post gives the user's head-0 files to it.
    /// </summary>
    public static class clsAttachmentService
    {
        static string Stored(long intId, string strAttachments)
        {
            return Path.GetDirectoryName(strAttachments) + "/" + intId + "_M" + Path.GetExtension(strAttachments);
        }

        public static string GetUrl(long intId, string strAttachments)
        {
            return "/" + new AppSettings().strAttachPath + Stored(intId, strAttachments);
        }

        public static string GetPath(long intId, string strAttachments)
        {
            return Path.Combine(Global.RootPath, new AppSettings().strAttachPath + Stored(intId, strAttachments));
        }

        /// <summary>
        /// Keeps the given file, or else the request's files, in the storage category as files of head intHeadId;
        /// answers the id of the last one kept ("0": none). A file over the size limit is left out and named in strStorageError.
        /// </summary>
        public static string Upload(IStringLocalizer localizer, int intCategory, int intHeadId, string strStorableId, int intSid, string strStorageCategory,
            string strStorageGuid, string strUserId, string strMachineKey, string strUploadUserId, string strGroupId, string strLanguage, string strMission,
            out string strAttachMaxSize, out string strStorageError, IFormFile upload = null)
        {
            long intMaxKB = new AppSettings().intMaxFileSizeKB;
            strAttachMaxSize = intMaxKB + " KB";
            strStorageError = "";
            HttpRequest request = Global.HttpContextAccessor.HttpContext.Request;
            IEnumerable<IFormFile> files = upload != null ? new[] { upload } : request.HasFormContentType ? request.Form.Files : Array.Empty<IFormFile>();
            string strId = "0";
            foreach (IFormFile file in files.Where(f => f.Length > 0))
            {
                if (file.Length > intMaxKB * 1024)
                {
                    strStorageError += localizer["The file is larger than the limit:"] + " " + file.FileName + " ";
                    continue;
                }
                string strAttachments = Path.GetFileName(strStorageCategory) + "/" + Path.GetFileName(file.FileName);
                long intId = Convert.ToInt64(SqlDb.Scalar(@"INSERT INTO cmsAttachment (CmsPostId, Attachments, Totalsize, CreateUserId, CreateDepartmentId)
                    VALUES (@0, @1, @2, @3, @4); SELECT LAST_INSERT_ID()", intHeadId, strAttachments, file.Length, strUploadUserId, strGroupId));
                Directory.CreateDirectory(Path.Combine(Global.RootPath, strMission));
                using (FileStream stream = File.Create(GetPath(intId, strAttachments)))
                    file.CopyTo(stream);
                strId = intId.ToString();
            }
            return strId;
        }

        /// <summary>Links to the files of head strHeadId; to its uploader and administrators also the buttons that delete a file or make it the cover (the page's post form holds them).</summary>
        public static string List(IStringLocalizer localizer, int intCategory, string strHeadId, ClaimsPrincipal user)
        {
            clsUserInfo objUserInfo = new();
            bool isAdmin = objUserInfo.GetIsAdmin(user);
            return string.Join("<br />", SqlDb.Query("SELECT CmsAttachmentId, Attachments, CreateUserId FROM cmsAttachment WHERE CmsPostId = @0 AND Attachments LIKE '%/%' ORDER BY CmsAttachmentId", strHeadId)
                .Rows.Cast<DataRow>().Select(dr =>
                {
                    long intId = Convert.ToInt64(dr["CmsAttachmentId"]);
                    string strAttachments = dr["Attachments"].ToString();
                    string strLink = "<a href=\"" + GetUrl(intId, strAttachments) + "\">" + WebUtility.HtmlEncode(Path.GetFileName(strAttachments)) + "</a>";
                    if (isAdmin || dr["CreateUserId"].ToString() == objUserInfo.GetUserId(user))
                        strLink += " <button type=\"submit\" formaction=\"edit?handler=DeleteFile&UserId=" + intId + "\">" + localizer["Delete"] + "</button> <button type=\"submit\" formaction=\"edit?handler=HomePicture&intGroupId=" + strHeadId
                            + "&intHomePicture=" + intId + "&intCategoryId=" + intCategory + "\">" + localizer["Cover"] + "</button>";
                    return strLink;
                }));
        }

        /// <summary>Deletes the file and its row.</summary>
        public static void Remove(long intId)
        {
            object strAttachments = SqlDb.Scalar("SELECT Attachments FROM cmsAttachment WHERE CmsAttachmentId = @0", intId);
            if (strAttachments != null && strAttachments.ToString().Contains('/'))
                File.Delete(GetPath(intId, strAttachments.ToString()));
            SqlDb.Execute("DELETE FROM cmsAttachment WHERE CmsAttachmentId = @0", intId);
        }
    }
}
