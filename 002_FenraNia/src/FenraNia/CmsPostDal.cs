using System.Data;
using System.Data.Common;

namespace FenraNia
{
    /// <summary>
    /// The posts of the CMS columns (cmsPost rows with a TypeId) in the caller's transaction. Each
    /// call answers a status: columns result ("success", "session" when the user is unknown, "error"), message and details.
    /// </summary>
    public static class CmsPostDal
    {
        public static DataTable Status(string strResult, string strMessage, object objDetails = null)
        {
            DataTable dtbStatus = new DataTable();
            dtbStatus.Columns.Add("result");
            dtbStatus.Columns.Add("message");
            dtbStatus.Columns.Add("details");
            dtbStatus.Rows.Add(strResult, strMessage, objDetails);
            return dtbStatus;
        }

        public static bool IsUser(string strUserId)
        {
            return SqlDb.Scalar("SELECT 1 FROM users WHERE UserId = @0", strUserId ?? "") != null;
        }

        /// <summary>Adds a post to column strTypeId from the user's department; details: the new post's id.</summary>
        public static DataTable AddPost(DbConnection conn, string strTypeId, string strToId, string strToUser, string strPostTitle, string strPostContent, int intPublished, int intAllowComment, string strUserId, string strIp)
        {
            if (!IsUser(strUserId))
                return Status("session", "");
            object objPostId = SqlDb.Scalar(@"INSERT INTO cmsPost (CmsChannelId, CategoryId, TypeId, DepartmentId, PublishOrgId, PostToId, ToUser, Subject, Content, ContentFormat,
                isPublished, AllowComment, CreateTime, CreateDepartmentId, CreateUserId, CreateUserRoleId, ViewCount)
                SELECT 0, COALESCE((SELECT CategoryId FROM CmsType WHERE TypeId = @0), 0), @0, DepartmentId, DepartmentId, @1, @2, @3, @4, 'html', @5, @6, NOW(), DepartmentId, UserId, RoleId, 0 FROM users WHERE UserId = @7; SELECT LAST_INSERT_ID()",
                ComFunc.so_int(strTypeId), strToId, strToUser ?? "", strPostTitle, strPostContent, intPublished, intAllowComment, strUserId);
            return Status("success", "", objPostId);
        }

        /// <summary>Saves post intPostId of column strTypeId.</summary>
        public static DataTable UpdatePost(DbConnection conn, long intPostId, string strTypeId, string strToId, string strToUser, string strPostTitle, string strPostContent, int intPublished, int intAllowComment, string strUserId, string strIp)
        {
            if (!IsUser(strUserId))
                return Status("session", "");
            int intRows = SqlDb.Execute("UPDATE cmsPost SET PostToId = @0, ToUser = @1, Subject = @2, Content = @3, isPublished = @4, AllowComment = @5 WHERE CmsPostId = @6 AND TypeId = @7",
                strToId, strToUser ?? "", strPostTitle, strPostContent, intPublished, intAllowComment, intPostId, ComFunc.so_int(strTypeId));
            return intRows == 1 ? Status("success", "") : Status("error", "记录不存在或编号错误!");
        }

        /// <summary>Post intPostId of the column, with the column's name and the links to its files; the read counts as the user's view.</summary>
        public static DataTable ReadPost(DbConnection conn, long intPostId, string strTypeId, string strUserId)
        {
            if (!IsUser(strUserId))
                return Status("session", "");
            if (SqlDb.Scalar("SELECT 1 FROM cmsPost WHERE CmsPostId = @0 AND TypeId = @1", intPostId, ComFunc.so_int(strTypeId)) == null)
                return Status("error", "记录不存在或编号错误!");
            CmsFunction.AddViewCount(intPostId);
            DataTable dtbPost = SqlDb.Query(@"SELECT 'success' AS result, '' AS message, t.TypeName AS type_name, p.Subject AS post_title, d.Name AS dept_name,
                u.Name AS user_name, p.CreateTime AS post_time, p.CreateTime AS create_time, p.ViewCount AS view_count, p.Content AS post_content, '' AS attachment
                FROM cmsPost p LEFT JOIN CmsType t ON t.TypeId = p.TypeId LEFT JOIN users u ON u.UserId = p.CreateUserId LEFT JOIN departments d ON d.DepartmentId = p.CreateDepartmentId
                WHERE p.CmsPostId = @0 AND p.TypeId = @1", intPostId, ComFunc.so_int(strTypeId));
            dtbPost.Rows[0]["attachment"] = CmsFunction.GetAttachmentFiles(intPostId, 0, int.MaxValue);
            return dtbPost;
        }

        /// <summary>
        /// A page of the column's posts, newest first, whose title has cond's "search", written from its "begin" to its
        /// "end" day when it has them: cond's "page" counts from 0, SysConfig's page_size posts a page. Each row carries
        /// the status and totalItems, totalPages; without rows the status is the one row.
        /// </summary>
        public static DataTable ListPosts(DbConnection conn, DataTable dtbCondition, int intTypeId, string strUserId)
        {
            if (!IsUser(strUserId))
                return Status("session", "");
            DataRow drCondition = dtbCondition.Rows[0];
            object Day(string strColumn, int intAdd) =>
                dtbCondition.Columns.Contains(strColumn) && DateTime.TryParse(ComFunc.nvl(drCondition[strColumn]), out DateTime dteDay) ? dteDay.Date.AddDays(intAdd) : null;
            int intPageSize = ComFunc.so_int(SysConfig.GetValue("page_size"));
            if (intPageSize <= 0)
                intPageSize = Global.intDefaultPageSize;
            const string strWhere = "FROM cmsPost p LEFT JOIN users u ON u.UserId = p.CreateUserId LEFT JOIN departments d ON d.DepartmentId = p.CreateDepartmentId "
                + "WHERE p.TypeId = @0 AND p.Subject LIKE CONCAT('%', @1, '%') AND (@2 IS NULL OR p.CreateTime >= @2) AND (@3 IS NULL OR p.CreateTime < @3) ";
            object[] args = { intTypeId, ComFunc.nvl(drCondition["search"]), Day("begin", 0), Day("end", 1), ComFunc.so_int(ComFunc.nvl(drCondition["page"])) * intPageSize, intPageSize };
            long intTotal = Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) " + strWhere, args));
            DataTable dtbPosts = SqlDb.Query(@"SELECT p.CmsPostId AS post_id, p.Subject AS post_title, d.Name AS dept_name, u.Name AS user_name,
                p.CreateTime AS post_time, p.ViewCount AS view_count, 'success' AS result, '' AS message, @6 AS totalItems, @7 AS totalPages " + strWhere
                + "ORDER BY p.CmsPostId DESC LIMIT @4, @5", args.Append(intTotal).Append((intTotal + intPageSize - 1) / intPageSize).ToArray());
            if (dtbPosts.Rows.Count > 0)
                return dtbPosts;
            DataTable dtbStatus = Status("success", "");
            dtbStatus.Columns.Add("totalItems");
            dtbStatus.Columns.Add("totalPages");
            dtbStatus.Rows[0]["totalItems"] = intTotal;
            dtbStatus.Rows[0]["totalPages"] = 0;
            return dtbStatus;
        }
    }
}
