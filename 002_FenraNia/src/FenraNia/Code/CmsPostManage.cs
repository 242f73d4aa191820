using System.Data;

namespace FenraNia.Code
{
    /// <summary>
    /// The posts of the CMS columns (CmsType) as the manage pages of office/mgmt/cms/post keep them, over the one data-access
    /// class. A post's files wait in the user's temp folder cms/{guid} until the post is saved, then stay in its folder cmsPosts/{post id}.
    /// </summary>
    public class CmsPostManage
    {
        public DbUnit dbUnit = new DbUnit();
        readonly FileService fileService = new FileService(new AppSettings());

        public CmsPostManage(string strConnection, int intDatabaseType)
        {
        }

        /// <summary>The column strTypeId when it is one of the listed columns, else the first of them; "" when there is none.</summary>
        public static string CheckTypeId(string strConnection, string strTypeId)
        {
            return ComFunc.nvl(SqlDb.Scalar("SELECT TypeId FROM CmsType WHERE ListType IN('cms0','cms1') ORDER BY TypeId = @0 DESC, ListNumber LIMIT 1", ComFunc.so_int(strTypeId)));
        }

        /// <summary>The names of the users in a list of user ids.</summary>
        public string GetToName(string strToUser)
        {
            return ComFunc.nvl(SqlDb.Scalar("SELECT GROUP_CONCAT(Name) FROM users WHERE FIND_IN_SET(UserId, @0)", strToUser ?? ""));
        }

        /// <summary>The setting strSection:strKey of appsettings.json.</summary>
        public string GetConfigValue(string strKey, string strSection)
        {
            return ConfigService.GetConfig(strSection + ":" + strKey);
        }

        /// <summary>Deletes a post of the column, with its replies, views and files.</summary>
        public void DeleteCmsPost(string strConnection, int intPostId, string strTypeId)
        {
            if (SqlDb.Execute("DELETE FROM cmsPost WHERE CmsPostId = @0 AND TypeId = @1", intPostId, ComFunc.so_int(strTypeId)) == 0)
                return;
            foreach (string strTable in new[] { "cmsComment", "cmsViewRecord", "cmsAttachment" })
                SqlDb.Execute("DELETE FROM " + strTable + " WHERE CmsPostId = @0", intPostId);
            string strFolder = fileService.GetAttachPath(intPostId, "", "cmsPosts");
            if (Directory.Exists(strFolder))
                Directory.Delete(strFolder, true);
        }

        /// <summary>The number of files that this request carries.</summary>
        public long UploadTempFileCount(string strUserId, string strTempGuid)
        {
            HttpRequest request = Global.HttpContextAccessor.HttpContext.Request;
            return request.HasFormContentType ? request.Form.Files.Count : 0;
        }

        /// <summary>
        /// Keeps file intIndex of the request in the user's temp folder of the guid, named by its id: answers the id,
        /// "0" when the disk is full, "-1" when the file is larger than the space left.
        /// </summary>
        public string UploadTempFile(IFormFileCollection files, int intIndex, string strUserId, string strTempGuid, out long intSize)
        {
            IFormFile file = files[intIndex];
            intSize = file.Length;
            string strFolder = fileService.GetTempPath(strUserId, "cms/" + Path.GetFileName(strTempGuid));
            Directory.CreateDirectory(strFolder);
            long intFree = new DriveInfo(Path.GetFullPath(strFolder)).AvailableFreeSpace;
            if (intFree == 0)
                return "0";
            if (intSize > intFree)
                return "-1";
            string strId = DateTime.Now.ToString("yyyyMMddHHmmssfff") + intIndex;
            using FileStream stream = File.Create(Path.Combine(strFolder, strId + Path.GetExtension(file.FileName).ToLower()));
            file.CopyTo(stream);
            return strId;
        }

        /// <summary>
        /// Saves post intPostId: title, content, flags, attachment, end and recipients; its column and kind stay. A manager
        /// of the CMS saves any post, another user his own. Answers "OK" or why not.
        /// </summary>
        public string SaveCmsPost(long intPostId, string strTypeId, string strDeptId, string strPostTitle, string strSummary, string strUserId, DateTime dtePostDate,
            int intPublished, string strAttachment, string strKind, int intAllowComment, int intSticky, DateTime dteExpire, string strPostContent, DateTime dteUpdate,
            string strToId, string strToUser, bool isPostCmsManage)
        {
            int intSaved = SqlDb.Execute(@"UPDATE cmsPost SET Subject = @0, Content = @1, isPublished = @2, AllowComment = @3, Attachment = @4, EndTime = @5,
                PostToId = COALESCE(NULLIF(@6, ''), PostToId), ToUser = COALESCE(@7, ToUser) WHERE CmsPostId = @8 AND (@9 OR CreateUserId = @10)",
                strPostTitle, strPostContent, intPublished, intAllowComment, strAttachment, dteExpire, strToId, strToUser, intPostId, isPostCmsManage, strUserId);
            return intSaved == 1 ? "OK" : "记录不存在或您没有修改权限！";
        }

        /// <summary>Moves the files waiting under the guid into the post's folder, and lists them among its files.</summary>
        public void SetTempUploadData(long intPostId, string strTempGuid)
        {
            string[] names = fileService.MoveTempFolder(Global.strLoginUserId, "cms/" + Path.GetFileName(strTempGuid), fileService.GetAttachPath(intPostId, "", "cmsPosts"));
            if (names.Length > 0)
                SqlDb.Execute("INSERT INTO cmsAttachment (CmsPostId, Attachments, CreateUserId, CreateDepartmentId) VALUES (@0, @1, @2, @3)",
                    intPostId, string.Join(",", names), Global.strLoginUserId, Global.strLoginDeptId);
        }
    }

    /// <summary>The SQL of CmsPostManage's callers, whose placeholders ("?" or "@Name") take the values in order.</summary>
    public class DbUnit
    {
        static string Placeholders(string strSql)
        {
            int i = 0;
            return System.Text.RegularExpressions.Regex.Replace(strSql, @"\?|@[A-Za-z_]\w*", _ => "@" + i++);
        }

        public DataTable CreateDataTable(string strSql, object[] args = null)
        {
            return SqlDb.Query(Placeholders(strSql), args ?? []);
        }

        /// <summary>The first value that the SQL gives, "" when none.</summary>
        public string GetDataResult(string strSql, object[] args)
        {
            return ComFunc.nvl(SqlDb.Scalar(Placeholders(strSql), args));
        }
    }

    public static class ConnectionSecret
    {
        /// <summary>The configured connection string: the given token is the name the code knows it by, nothing to decode.</summary>
        public static string Decrypt(string strToken)
        {
            return SqlDb.ConnectionString;
        }
    }

    public static class SecurityCns
    {
        /// <summary>Posted text made safe to show: its HTML sanitized, "" when empty.</summary>
        public static string CheckSecurityPost(string strText, HttpContext context)
        {
            return new TextChecker().CheckText(strText, true, int.MaxValue, "");
        }
    }

    public static class OaConfig
    {
        /// <summary>1: the files are kept on the disk, not in the database.</summary>
        public static int SaveDataInDisk = 1;
    }
}
