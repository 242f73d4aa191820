using System.Globalization;
using System.Security.Claims;

namespace FenraNia.Component
{
    /// <summary>The signed-in user, from the claims that sign-in gives and the user's row.</summary>
    public class clsUserInfo
    {
        public string GetUserId(ClaimsPrincipal user)
        {
            return user.FindFirst("UserId")?.Value ?? "";
        }

        public string GetUserLanguage(ClaimsPrincipal user)
        {
            return CultureInfo.CurrentUICulture.Name;
        }

        public string GetLocaleName(ClaimsPrincipal user)
        {
            return CultureInfo.CurrentCulture.Name;
        }

        /// <summary>The user's department.</summary>
        public string GetUserGroupId(ClaimsPrincipal user)
        {
            return SqlDb.Scalar("SELECT DepartmentId FROM users WHERE UserId = @0", GetUserId(user))?.ToString() ?? "";
        }

        public bool GetIsAdmin(ClaimsPrincipal user)
        {
            return Convert.ToBoolean(SqlDb.Scalar("SELECT COUNT(*) FROM users WHERE UserId = @0 AND IsAdmin = 1", GetUserId(user)));
        }

        /// <summary>Whether the user is of the system managers, the group "administrator".</summary>
        public bool GetIsSysMgmt(ClaimsPrincipal user)
        {
            return SysPara.ValidGroupMember("administrator");
        }
    }
}
