using System.Data;
using FenraNia.Storage;

namespace FenraNia.Component
{
    /// <summary>One post of the CMS post store, as the cls* pages read and delete it.</summary>
    public static class clsPostCore
    {
        public static DataTable GetPost(long intPostId)
        {
            return SqlDb.Query(@"SELECT p.CmsPostId AS intId, p.Subject AS strPostTitle, d.Name AS strDeptName, u.Name AS strUserName,
                p.CreateTime AS dtmPublishedTime, p.ViewCount AS intViewCount, p.PostToId AS strStudentId, p.Content AS htmlContent,
                p.CreateUserId AS strUserId, p.Content AS strPostContent, IF(p.isPublished, 'Y', 'N') AS strPublished,
                IF(p.AllowComment, 'Y', 'N') AS strAllowComment, COALESCE(p.CmsGuid, '') AS strExch1
                FROM cmsPost p LEFT JOIN users u ON u.UserId = p.CreateUserId LEFT JOIN departments d ON d.DepartmentId = p.CreateDepartmentId
                WHERE p.CmsPostId = @0", intPostId);
        }

        public static bool AddView(long intPostId)
        {
            CmsFunction.AddViewCount(intPostId);
            return true;
        }

        /// <summary>Deletes the post with its files, comments and view records.</summary>
        public static void Delete(long intPostId)
        {
            foreach (DataRow dr in SqlDb.Query("SELECT CmsAttachmentId FROM cmsAttachment WHERE CmsPostId = @0", intPostId).Rows)
                clsAttachmentService.Remove(Convert.ToInt64(dr["CmsAttachmentId"]));
            SqlDb.Execute("DELETE FROM cmsComment WHERE CmsPostId = @0; DELETE FROM cmsViewRecord WHERE CmsPostId = @0; DELETE FROM cmsPost WHERE CmsPostId = @0", intPostId);
        }

        /// <summary>Deletes comment intCommentId of the post, when it is the user's own or he is an administrator; answers what was done.</summary>
        public static string Delete(long intPostId, long intCommentId, string strUserId)
        {
            int intRows = SqlDb.Execute("DELETE FROM cmsComment WHERE CmsCommentId = @0 AND CmsPostId = @1 AND (UserId = @2 OR EXISTS (SELECT 1 FROM users WHERE UserId = @2 AND IsAdmin = 1))", intCommentId, intPostId, strUserId);
            return intRows > 0 ? "The comment is deleted.<br />" : "";
        }
    }
}
