/*
 * Loads one Plan_Comment with its author's name, sex and department name, joined from users and
 * departments.
 */
using System.Data;
using FenraNia.Code;

namespace FenraNia.Base
{
    /// <summary>A plan comment (Plan_Comment) with its author.</summary>
    public class planComment
    {
        public string strUserId;
        public string strName;
        public string strUserSex;
        public string strDeptName;
        public string strContent;
        /// <summary>yyyyMMddHHmmss</summary>
        public long iVarAddTime;

        public void GetById(long intCommentId)
        {
            // Rows[0] throws when no comment has the id. The left joins leave Name, Sex and
            // DeptName empty when the author or department is missing.
            DataRow row = SqlDb.Query("SELECT C.UserId, C.Content, C.AddTime, S.Name, S.Sex, D.Name AS DeptName FROM Plan_Comment C LEFT JOIN users S ON S.UserId = C.UserId LEFT JOIN departments D ON D.DepartmentId = S.DepartmentId WHERE C.Id = @0", intCommentId).Rows[0];
            strUserId = Convert.ToString(row["UserId"]);
            strName = Convert.ToString(row["Name"]);
            strUserSex = Convert.ToString(row["Sex"]);
            strDeptName = Convert.ToString(row["DeptName"]);
            // Content is HTML-encoded here, so it is ready for a page, and encoding it again would
            // double the escapes.
            strContent = System.Net.WebUtility.HtmlEncode(Convert.ToString(row["Content"]));
            iVarAddTime = Convert.ToInt64(Convert.ToDateTime(row["AddTime"]).ToString("yyyyMMddHHmmss"));
        }
    }
}
