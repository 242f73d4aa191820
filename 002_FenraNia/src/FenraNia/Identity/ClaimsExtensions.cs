/*
 * Reads the signed-in user's id from the "UserId" claim and looks up the other user values in the
 * users table on every call, with nothing cached. The attachment classes check that attachment
 * rows exist and name the folder where attached files are kept.
 */
using System.Security.Claims;
using FenraNia.Code;
using FenraNia.Const;

namespace FenraNia.Identity
{
    public class TUser
    {
        public int UserId { get; set; }
    }

    /// <summary>The signed-in user's values, from the claims that /login sets.</summary>
    public static class ClaimsExtensions
    {
        public static int GetUserId(this ClaimsPrincipal user) => GeneralTool.StrToInt(user.FindFirst("UserId")?.Value);

        /// <summary>"1" for the administrator.</summary>
        public static string GetUserPriv(this ClaimsPrincipal user) =>
            Convert.ToString(SqlDb.Scalar("SELECT IsAdmin FROM users WHERE UserId = @0", user.GetUserId().ToString()));

        public static int GetDeptId(this ClaimsPrincipal user) =>
            GeneralTool.StrToInt(Convert.ToString(SqlDb.Scalar("SELECT DepartmentId FROM users WHERE UserId = @0", user.GetUserId().ToString())));

        public static int GetUserRoleId(this ClaimsPrincipal user) =>
            GeneralTool.StrToInt(Convert.ToString(SqlDb.Scalar("SELECT RoleId FROM users WHERE UserId = @0", user.GetUserId().ToString())));

        /// <summary>
        /// An anonymous user gives null instead of a TUser.
        /// </summary>
        public static TUser ToTUser(this ClaimsPrincipal user) => user.Identity.IsAuthenticated ? new TUser { UserId = user.GetUserId() } : null;

        public static AttachmentSystem GetSys(this ClaimsPrincipal user) => new AttachmentSystem();
    }

    /// <summary>The store of attached files.</summary>
    public class AttachmentSystem
    {
        public AttachmentUpload AttachmentUpload { get; } = new AttachmentUpload();

        /// <summary>Throws unless each attachment id has its row.</summary>
        public void EnsureAttachmentExist(string strIds, string strNames)
        {
            // Splitting drops blank entries and spaces, so "4, ,5" checks 4 and 5; the first id
            // without a row throws.
            foreach (string strId in strIds.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                if (Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM T_ATTACHMENT WHERE ATTACH_ID = @0", strId)) == 0)
                    throw new FileNotFoundException("No attachment " + strId);
        }
    }

    public class AttachmentUpload
    {
        public string DataPath { get; set; }

        /// <summary>The folder of the attached files of a kind (AttachConstant.AttachFull.AttachNo + 1: those of the runs).</summary>
        public AttachmentUpload GetAttachment(AttachmentUpload upload, int intSortId, int intKind) => new AttachmentUpload { DataPath = SetConfig.strAttachPath };
    }
}
