using System.Data;
using System.Data.Common;

namespace FenraNia
{
    /// <summary>A CMS column post's replies (cmsComment rows), in the caller's transaction; Tables[0] of each answer is the status (CmsPostDal.Status).</summary>
    public static class CmsCommentDal
    {
        static DataSet Answer(params DataTable[] tables)
        {
            DataSet dsAnswer = new DataSet();
            foreach (DataTable table in tables)
                dsAnswer.Tables.Add(table);
            return dsAnswer;
        }

        /// <summary>The status, the post of the column (post_title, post_content, attachment, to_*, is_* flags) and its replies.</summary>
        public static DataSet GetPostData(DbConnection conn, DataTable dtbCondition, long intPostId, long intTypeId, string strUserId)
        {
            if (!CmsPostDal.IsUser(strUserId))
                return Answer(CmsPostDal.Status("session", ""));
            DataTable dtbPost = SqlDb.Query(@"SELECT p.Subject AS post_title, p.Content AS post_content, p.Attachment AS attachment, p.PostToId AS to_id,
                '' AS to_name, p.ToUser AS to_user, p.ToUser AS to_user_name, p.isPublished AS is_published, p.AllowComment AS is_allow_comment
                FROM cmsPost p WHERE p.CmsPostId = @0 AND p.TypeId = @1", intPostId, intTypeId);
            return Answer(CmsPostDal.Status("success", ""), dtbPost, CmsFunction.GetCmsCommentList(intPostId));
        }

        /// <summary>Adds the user's reply to a post of the column that allows replies.</summary>
        public static DataSet AddComment(DbConnection conn, DataTable dtbCondition, string strTypeId, long intPostId, string strContent, string strUserId, string strIp)
        {
            if (!CmsPostDal.IsUser(strUserId))
                return Answer(CmsPostDal.Status("session", ""));
            if (SqlDb.Scalar("SELECT 1 FROM cmsPost WHERE CmsPostId = @0 AND TypeId = @1 AND AllowComment = 1", intPostId, ComFunc.so_int(strTypeId)) == null)
                return Answer(CmsPostDal.Status("error", "该信息不存在或不允许回复！"));
            if (ComFunc.nvl(strContent).Trim() == "")
                return Answer(CmsPostDal.Status("error", "回复内容为空，请重新输入！"));
            CmsFunction.AddComment(intPostId, strUserId, strContent);
            return Answer(CmsPostDal.Status("success", ""));
        }

        /// <summary>Deletes a reply of the post: the user's own, or any when he is an administrator.</summary>
        public static DataSet DeleteComment(DbConnection conn, DataTable dtbCondition, long intReplyId, long intPostId, int intTypeId, string strUserId, string strIp)
        {
            if (!CmsPostDal.IsUser(strUserId))
                return Answer(CmsPostDal.Status("session", ""));
            int intDeleted = SqlDb.Execute(@"DELETE FROM cmsComment WHERE CmsCommentId = @0 AND CmsPostId = @1
                AND (UserId = @2 OR EXISTS (SELECT 1 FROM users WHERE UserId = @2 AND IsAdmin = 1))", intReplyId, intPostId, strUserId);
            return Answer(intDeleted == 1 ? CmsPostDal.Status("success", "") : CmsPostDal.Status("error", "回复不存在或您没有删除权限！"));
        }
    }
}
