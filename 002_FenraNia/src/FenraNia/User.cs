using FenraNia.Code;

namespace FenraNia
{
    public class User
    {
        public static string GetUserName(string strUserId, string strLanguageId)
        {
            return Convert.ToString(SqlDb.Scalar("SELECT Name FROM users WHERE UserId = @0", strUserId));
        }

        /// <summary>The name of the user strOrgId ("U" + user id).</summary>
        public string getName(System.Security.Claims.ClaimsPrincipal user, string strOrgId)
        {
            return GetUserName(strOrgId.TrimStart('U'), "");
        }

        /// <summary>Whether the user is a member (or, with isOwnerIncluded, the owner) of a team.</summary>
        public static bool CheckUserJoined(long intUserId, bool isOwnerIncluded)
        {
            return Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM Team WHERE Members LIKE CONCAT('%[', @0, ']%') OR (@1 AND OwnerId = @0)", intUserId, isOwnerIncluded)) > 0;
        }

        /// <summary>The names of the users in a comma-separated id list, in id order, joined by strSeparator.</summary>
        public static string GetUserNames(string strUserIds, string strSeparator = ", ")
        {
            return string.Join(strSeparator, SqlDb.Query("SELECT Name FROM users WHERE FIND_IN_SET(UserId, @0) ORDER BY UserId", strUserIds ?? "").Rows
                .Cast<System.Data.DataRow>().Select(r => r[0].ToString()));
        }
    }
}
