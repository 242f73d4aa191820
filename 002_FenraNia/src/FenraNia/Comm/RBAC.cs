using System.Security.Claims;

namespace FenraNia.Comm
{
    /// <summary>Functions assigned by role: an administrator has every function.</summary>
    public static class RBAC
    {
        public static bool hasFunctionAssigned(ClaimsPrincipal user, string strFunctionId)
        {
            return Convert.ToInt32(SqlDb.Scalar("SELECT IsAdmin FROM users WHERE UserId = @0", user.FindFirst(ClaimTypes.Sid).Value)) == 1;
        }
    }
}
