using System.Data;
using Microsoft.Extensions.Localization;

namespace FenraNia.Code
{
    /// <summary>
    /// The posts of the CMS columns (CmsType) as the manage pages of office/mgmt/cms/post keep them, and the posts of a kind
    /// (regulation: CmsFunction.Channels) with their comments, over the one data-access class. A post's files wait in the
    /// user's temp folder cms/{guid} until the post is saved, then stay in its folder cmsPosts/{post id}.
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

        /// <summary>
        /// Deletes a post of the column (with no column, as regulation/delete asks: a regulation), with its replies, views and files. As SaveCmsPost,
        /// a manager of the CMS deletes any post, another user his own.
        /// </summary>
        public void DeleteCmsPost(string strConnection, int intPostId, string strTypeId, string strUserId, bool isPostCmsManage)
        {
            if (SqlDb.Execute("DELETE FROM cmsPost WHERE CmsPostId = @0 AND " + (strTypeId == "" ? "CmsChannelId = @1" : "TypeId = @1") + " AND (@2 OR CreateUserId = @3)", intPostId,
                strTypeId == "" ? CmsFunction.Channels["regulation"] : ComFunc.so_int(strTypeId), isPostCmsManage, strUserId) == 0)
                return;
            foreach (string strTable in new[] { "cmsComment", "cmsViewRecord", "cmsAttachment" })
                SqlDb.Execute("DELETE FROM " + strTable + " WHERE CmsPostId = @0", intPostId);
            string strFolder = fileService.GetAttachPath(intPostId, "", "cmsPosts");
            if (Directory.Exists(strFolder))
                Directory.Delete(strFolder, true);
        }

        /// <summary>The files of post intPostId that an attachment id (strCode) names.</summary>
        public string[] GetPostFiles(long intPostId, string strCode)
        {
            string strFolder = fileService.GetAttachPath(intPostId, "", "cmsPosts");
            return Directory.Exists(strFolder) && strCode != "" ? Directory.GetFiles(strFolder, Path.GetFileName(strCode) + ".*") : [];
        }

        /// <summary>
        /// Removes the file that an attachment id names from post intPostId: from its Attachment, its folder and its list of files. As SaveCmsPost,
        /// a manager of the CMS removes it from any post, another user from his own.
        /// </summary>
        public void DeletePostFile(long intPostId, string strCode, string strUserId, bool isPostCmsManage)
        {
            if (dbUnit.GetDataResult("SELECT PostId FROM CmsPost WHERE PostId = ? AND (? OR CreateUserId = ?)", new object[] { intPostId, isPostCmsManage, strUserId }) == "")
                return;
            dbUnit.GetDataResult("UPDATE CmsPost SET Attachment = REPLACE(Attachment, ?, '') WHERE PostId = ?", new object[] { "file:" + strCode + ";", intPostId });
            foreach (string strFile in GetPostFiles(intPostId, strCode))
            {
                File.Delete(strFile);
                dbUnit.GetDataResult("UPDATE cmsAttachment SET Attachments = TRIM(BOTH ',' FROM REPLACE(CONCAT(',', Attachments, ','), CONCAT(',', ?, ','), ',')) WHERE CmsPostId = ?", new object[] { Path.GetFileName(strFile), intPostId });
            }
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

        /// <summary>The id that the next post takes.</summary>
        public long CreateCmsPostId()
        {
            return Convert.ToInt64(SqlDb.Scalar("SELECT COALESCE(MAX(CmsPostId), 0) + 1 FROM cmsPost"));
        }

        /// <summary>Adds post intPostId of kind strKind from the user's department, as SaveCmsPost keeps its fields. Answers "OK" or why not.</summary>
        public string CreateCmsPost(long intPostId, string strTypeId, string strDeptId, string strPostTitle, string strSummary, string strUserId, DateTime dtePostDate,
            int intPublished, string strAttachment, string strKind, int intAllowComment, int intSticky, DateTime dteExpire, string strPostContent, DateTime dteUpdate,
            string strToId, string strToUser)
        {
            int intAdded = SqlDb.Execute(@"INSERT INTO cmsPost (CmsPostId, CmsChannelId, CategoryId, DepartmentId, PostToId, ToUser, Subject, Content, ContentFormat, isPublished,
                AllowComment, Attachment, EndTime, CreateTime, CreateDepartmentId, CreateUserId, CreateUserRoleId, ViewCount)
                SELECT @0, @1, 0, DepartmentId, @2, @3, @4, @5, 'html', @6, @7, @8, @9, @10, DepartmentId, UserId, RoleId, 0 FROM users WHERE UserId = @11",
                intPostId, CmsFunction.Channels[strKind], strToId ?? "", strToUser ?? "", strPostTitle, strPostContent, intPublished, intAllowComment, strAttachment, dteExpire, dtePostDate, strUserId);
            return intAdded == 1 ? "OK" : "用户不存在！";
        }

        /// <summary>The posts that the user may see: published ones, and all when he manages the CMS or wrote them.</summary>
        const string strKindFrom = @"FROM cmsPost p LEFT JOIN users u ON u.UserId = p.CreateUserId LEFT JOIN departments d ON d.DepartmentId = p.CreateDepartmentId
            WHERE (p.isPublished = 1 OR @0 OR p.CreateUserId = @1) ";

        const string strKindSelect = @"SELECT p.CmsPostId AS PostId, p.Subject AS PostTitle, d.Name AS DeptName, u.Name AS UserName, p.CreateTime AS PostDate,
            p.ViewCount, p.Content AS PostContent, p.isPublished, p.Attachment ";

        /// <summary>
        /// Page intPage (from 1) of the posts of kind strKind whose title has strPostTitle, written from the day strBeginTime
        /// to the day strEndTime (either may be ""), newest first; intTotal counts them all.
        /// </summary>
        public DataTable QueryCmsPost(IStringLocalizer localizer, HttpContext context, string strUserId, bool isPostCmsManage, bool isAll, string strTypeId, int intState,
            string strKind, string strPostTitle, string strDeptId, string strPostUserId, string strToId, string strOrder, string strBeginTime, string strEndTime,
            int intPage, int intPageSize, out long intTotal)
        {
            string strWhere = strKindFrom + "AND p.CmsChannelId = @2 AND p.Subject LIKE CONCAT('%', @3, '%') AND (@4 IS NULL OR p.CreateTime >= @4) AND (@5 IS NULL OR p.CreateTime < @5) ";
            object[] args = [isPostCmsManage, strUserId, CmsFunction.Channels[strKind], strPostTitle ?? "", Day(strBeginTime), Day(strEndTime)?.AddDays(1)];
            intTotal = Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) " + strWhere, args));
            return SqlDb.Query(strKindSelect + strWhere + "ORDER BY p.CmsPostId DESC LIMIT @6 OFFSET @7", [.. args, intPageSize, (Math.Max(intPage, 1) - 1) * intPageSize]);
        }

        static DateTime? Day(string strDate)
        {
            return DateTime.TryParse(strDate, out DateTime dteDay) ? dteDay.Date : null;
        }

        /// <summary>Post intPostId, when the user may see it; Attachment: the links to its files.</summary>
        public DataTable GetCmsPostInfo(IStringLocalizer localizer, HttpContext context, string strUserId, bool isPostCmsManage, bool isAll, long intPostId)
        {
            DataTable dtbPost = SqlDb.Query(strKindSelect + strKindFrom + "AND p.CmsPostId = @2", isPostCmsManage, strUserId, intPostId);
            foreach (DataRow row in dtbPost.Rows)
                row["Attachment"] = CmsFunction.GetAttachmentFiles(intPostId, 0, int.MaxValue);
            return dtbPost;
        }

        public void IncrementViewCount(long intPostId)
        {
            CmsFunction.AddViewCount(intPostId);
        }

        /// <summary>Page intPage (from 1) of the comments on post intPostId, oldest first; intTotal counts them all.</summary>
        public DataTable QueryCmsComment(IStringLocalizer localizer, HttpContext context, string strUserId, bool isPostCmsManage, bool isAll, long intPostId, int intState,
            int intPage, int intPageSize, out long intTotal)
        {
            DataTable dtbComments = CmsFunction.GetCmsCommentList(intPostId);
            intTotal = dtbComments.Rows.Count;
            DataTable dtbPage = dtbComments.Clone();
            foreach (DataRow row in dtbComments.Rows.Cast<DataRow>().Skip((Math.Max(intPage, 1) - 1) * intPageSize).Take(intPageSize))
                dtbPage.ImportRow(row);
            return dtbPage;
        }

        /// <summary>The user's comment on a post that allows comments. Answers "OK" or why not.</summary>
        public string CreateCmsComment(long intPostId, int intParentId, string strContent, string strUserId, string strUserName, string strUrl, DateTime dteReply)
        {
            if (SqlDb.Scalar("SELECT 1 FROM cmsPost WHERE CmsPostId = @0 AND AllowComment = 1", intPostId) == null)
                return "该信息不存在或不允许回复！";
            CmsFunction.AddComment(intPostId, strUserId, strContent);
            return "OK";
        }

        /// <summary>Deletes comment strCode: the signed-in user's own, or any when he is an administrator.</summary>
        public void DeleteCmsComment(string strCode)
        {
            SqlDb.Execute("DELETE FROM cmsComment WHERE CmsCommentId = @0 AND (UserId = @1 OR EXISTS (SELECT 1 FROM users WHERE UserId = @1 AND IsAdmin = 1))",
                strCode, Global.strLoginUserId);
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
