using System.Data;
using System.Net;
using FenraNia.Storage;

namespace FenraNia.Code
{
    /// <summary>
    /// The CMS folders as their readers see them, over the one post store (cmsPost, cmsComment, cmsAttachment,
    /// cmsViewRecord) through SqlDb. A folder's posts are told apart by CmsChannelId.
    /// </summary>
    public static class CmsFunction
    {
        public static readonly Dictionary<string, int> Channels = new() { ["events"] = 1, ["regulation"] = 3 };

        const string strPostSelect = @"SELECT p.CmsPostId AS intPostId, p.Subject AS strPostTitle, d.Name AS strDeptName, u.Name AS strUserName,
            p.CreateTime AS dtePostTime, p.ViewCount AS intViewCount, p.Content AS strPostContent,
            (SELECT GROUP_CONCAT(v.UserId) FROM cmsViewRecord v WHERE v.CmsPostId = p.CmsPostId) AS strReaders
            FROM cmsPost p LEFT JOIN users u ON u.UserId = p.CreateUserId LEFT JOIN departments d ON d.DepartmentId = p.CreateDepartmentId ";

        /// <summary>The posts of channel @0 that user @1 may read: published to him and current, or, when @2, written by him.</summary>
        const string strReadable = @"WHERE p.CmsChannelId = @0 AND ((p.isPublished = 1 AND p.PostToType = 'U' AND p.PostToId = @1
            AND (p.BeginTime IS NULL OR p.BeginTime <= NOW()) AND (p.EndTime IS NULL OR p.EndTime >= NOW())) OR (@2 AND p.CreateUserId = @1)) ";

        /// <summary>The setting strGroup:strKey of appsettings.json, such as CMS:EventsPageDataQty.</summary>
        public static string FetchSysPara(string strGroup, string strKey)
        {
            return ConfigService.GetConfig(strGroup + ":" + strKey);
        }

        /// <summary>Whether the user may do the action: 0 (add posts) an administrator, whom sign-in makes a department manager; any other, such as 2 (comment), every user.</summary>
        public static bool ValidActionPrivilege(string strUserId, int intAction)
        {
            DataTable dtbUser = SqlDb.Query("SELECT IsAdmin FROM users WHERE UserId = @0", strUserId);
            return dtbUser.Rows.Count > 0 && (intAction != 0 || Convert.ToBoolean(dtbUser.Rows[0]["IsAdmin"]));
        }

        public static DataTable GetRecentEventList(string strUserId, bool hasAddPermission)
        {
            return SqlDb.Query(strPostSelect + strReadable + "ORDER BY p.CmsPostId DESC", Channels["events"], strUserId, hasAddPermission);
        }

        /// <summary>The posts of a folder that the user may read, whose title has strPostTitle, written in the days of paraDate.</summary>
        public static DataTable GetPostStatistics(string strKind, string strUserId, string strPostTitle, ParaDate paraDate)
        {
            return SqlDb.Query(strPostSelect + strReadable + "AND p.Subject LIKE CONCAT('%', @3, '%') AND (@4 IS NULL OR p.CreateTime >= @4) AND (@5 IS NULL OR p.CreateTime < @5) ORDER BY p.CmsPostId DESC",
                Channels[strKind], strUserId, ValidActionPrivilege(strUserId, 0), strPostTitle ?? "", paraDate.dteBegin, paraDate.dteEnd?.AddDays(1));
        }

        /// <summary>A "new" sign unless the user is among the post's readers (user ids, comma-separated).</summary>
        public static string CheckNewSign(string strReaders, DateTime dteNow, string strUserId)
        {
            return ("," + strReaders + ",").Contains("," + strUserId + ",") ? "" : "<b>New</b>";
        }

        /// <summary>One more view of the post, and the signed-in user among its readers.</summary>
        public static void AddViewCount(long intPostId)
        {
            SqlDb.Execute("UPDATE cmsPost SET ViewCount = COALESCE(ViewCount, 0) + 1 WHERE CmsPostId = @0", intPostId);
            SqlDb.Execute(@"INSERT INTO cmsViewRecord (CmsPostId, UserId, DepartmentId, ViewTime) SELECT @0, UserId, DepartmentId, NOW() FROM users
                WHERE UserId = @1 AND NOT EXISTS (SELECT 1 FROM cmsViewRecord WHERE CmsPostId = @0 AND UserId = @1)", intPostId, Global.strLoginUserId);
        }

        /// <summary>Post intPostId (only when published, if intPublished is 1).</summary>
        public static DataTable GetAllCmsPostList(string strKind, long intPostId, int intCategoryId, int intPublished, int intPage, int intPageSize, string strScope)
        {
            return SqlDb.Query(strPostSelect + "WHERE p.CmsPostId = @0 AND (@1 = 0 OR p.isPublished = 1)", intPostId, intPublished);
        }

        /// <summary>The content as a page shows it: its pictures stay where the editor put them, in served folders.</summary>
        public static string ReplacePostPic(string strContent)
        {
            return strContent;
        }

        /// <summary>Links to the post's files, intCount of them from intStart on.</summary>
        public static string GetAttachmentFiles(long intPostId, int intStart, int intCount)
        {
            FileService fileService = new FileService(new AppSettings());
            // A row of a list of names in the post's folder, or (with a folder in it) one file that clsAttachmentService keeps.
            IEnumerable<(string url, string name)> files = SqlDb.Query("SELECT CmsAttachmentId, Attachments FROM cmsAttachment WHERE CmsPostId = @0", intPostId).Rows.Cast<DataRow>()
                .SelectMany(row => row["Attachments"].ToString().Contains('/')
                    ? new[] { (clsAttachmentService.GetUrl(Convert.ToInt64(row["CmsAttachmentId"]), row["Attachments"].ToString()), Path.GetFileName(row["Attachments"].ToString())) }
                    : row["Attachments"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries).Select(f => (fileService.GetAttachUrl(intPostId, "cmsPosts", f), f)));
            return string.Join(" ", files.Skip(intStart).Take(intCount)
                .Select(f => "<a href='" + f.url + "'>" + WebUtility.HtmlEncode(f.name) + "</a>"));
        }

        public static DataTable GetCmsCommentList(long intPostId)
        {
            return SqlDb.Query(@"SELECT c.CmsCommentId AS intCommentId, u.Name AS strUserName, c.ReplyTime AS dteReplyTime, c.ReplyContent AS strContent
                FROM cmsComment c LEFT JOIN users u ON u.UserId = c.UserId WHERE c.CmsPostId = @0 ORDER BY c.CmsCommentId", intPostId);
        }

        /// <summary>The gallery's albums (category 5) as their readers see them: published, with the cover and the first image.</summary>
        static readonly string strGallerySelect = @"SELECT p.HomePicture AS intHomePicture, COALESCE(p.CmsGuid, '') AS strFileGuid,
            (SELECT MIN(f.strFileId) FROM sys_comm_file f WHERE f.lngParentId = p.CmsPostId AND f.intIfImg = 1) AS intAttachmentId, "
            + strPostSelect.Substring("SELECT ".Length) + "WHERE p.CategoryId = 5 AND p.isPublished = 1 ";

        /// <summary>Page intPage (from 1) of the albums written up to the last day of paraDate, newest first; intTotal counts them all.</summary>
        public static DataTable GetRecentGalleryList(string strUserId, int intPageSize, long intPage, ParaDate paraDate, ref long intTotal)
        {
            DateTime? dteBefore = paraDate.dteEnd?.AddDays(1);
            intTotal = Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM (" + strGallerySelect + "AND (@0 IS NULL OR p.CreateTime < @0)) t", dteBefore));
            return SqlDb.Query(strGallerySelect + "AND (@0 IS NULL OR p.CreateTime < @0) ORDER BY p.CmsPostId DESC LIMIT @1 OFFSET @2",
                dteBefore, intPageSize, (Math.Max(intPage, 1) - 1) * intPageSize);
        }

        /// <summary>The albums whose title has strPostTitle, written in the days of paraDate.</summary>
        public static DataTable GetGalleryStatistics(string strUserId, string strPostTitle, ParaDate paraDate)
        {
            return SqlDb.Query(strGallerySelect + "AND p.Subject LIKE CONCAT('%', @0, '%') AND (@1 IS NULL OR p.CreateTime >= @1) AND (@2 IS NULL OR p.CreateTime < @2) ORDER BY p.CmsPostId DESC",
                strPostTitle ?? "", paraDate.dteBegin, paraDate.dteEnd?.AddDays(1));
        }

        /// <summary>The URL of the album's cover (homePicture, else the file attachmentId), or of a blank image when it has none.</summary>
        public static string GetGalleryPreview(string strPostId, string strAttachmentId, string strHomePicture)
        {
            string strId = strHomePicture != "0" && strHomePicture != "" ? strHomePicture : strAttachmentId;
            object objAttachments = SqlDb.Scalar("SELECT Attachments FROM cmsAttachment WHERE CmsAttachmentId = @0 AND CmsPostId = @1", strId, strPostId);
            return objAttachments == null ? "/transparent.gif" : clsAttachmentService.GetUrl(Convert.ToInt64(strId), objAttachments.ToString());
        }

        /// <summary>A preview of picture strAttachmentId of the user, strWidth by strHeight, or "" when there is no such file.</summary>
        public static string GetUserPicturePreviewTemplate(string strUserId, string strAttachmentId, string strTitle, string strCss, string strWidth, string strHeight, string strCulture)
        {
            object objAttachments = SqlDb.Scalar("SELECT Attachments FROM cmsAttachment WHERE CmsAttachmentId = @0 AND CreateUserId = @1", strAttachmentId, strUserId);
            return objAttachments == null ? "" : "<img src=\"" + clsAttachmentService.GetUrl(Convert.ToInt64(strAttachmentId), objAttachments.ToString()) + "\" width=\"" + strWidth + "\" height=\"" + strHeight + "\" />";
        }

        /// <summary>The folder of a post among the gallery's dated folders.</summary>
        public static string GetVarPathString(long intPostId)
        {
            return intPostId.ToString();
        }

        public static void DirectoryPath(string strPath)
        {
            Directory.CreateDirectory(strPath);
        }

        public static void AddComment(long intPostId, string strUserId, string strContent)
        {
            SqlDb.Execute(@"INSERT INTO cmsComment (CmsPostId, UserId, DepartmentId, RoleId, AnswerUserId, AnswerTime, ReplyContent, ContentFormat, ReplyTime)
                SELECT @0, UserId, DepartmentId, RoleId, UserId, NOW(), @1, 'html', NOW() FROM users WHERE UserId = @2", intPostId, strContent, strUserId);
        }
    }
}
