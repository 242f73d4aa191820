using System.Globalization;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Code
{
    /// <summary>Site parameters: the client's culture, the department tree's root, the groups of users, the attachment and office settings.</summary>
    public static class SysPara
    {
        /// <summary>The department whose children are the top of the department tree (departments.ParentId).</summary>
        public static int RootDeptId = 0;

        /// <summary>Whether the signed-in user is a member of the group (table sysGroupMember).</summary>
        public static bool ValidGroupMember(string strGroupCode)
        {
            return Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM sysGroupMember WHERE GroupCode = @0 AND UserId = @1", strGroupCode, Global.strLoginUserId)) > 0;
        }

        /// <summary>An attachment setting: PhysicalApplicationPath is the writable web root, with a closing "/".</summary>
        public static string FetchAttaElement(string strKey)
        {
            return strKey == "PhysicalApplicationPath" ? Global.RootPath.TrimEnd('/') + "/" : ConfigService.GetConfig("app:office:attachment:" + strKey);
        }

        public static ParaClient GetClientPara()
        {
            return new ParaClient { strDefaultCulture = CultureInfo.CurrentUICulture.Name };
        }

        /// <summary>The culture of the page's request, as the client's date library names it.</summary>
        public static string MomentCultureName(PageModel page)
        {
            return FormatCulture(CultureInfo.CurrentUICulture.Name);
        }

        public static string FormatCulture(string strCulture)
        {
            return strCulture.ToLowerInvariant();
        }

        /// <summary>The setting office:{key} of appsettings.json.</summary>
        public static string GetOfficeConfigParaElement(string key)
        {
            return ConfigService.GetConfig("office:" + key);
        }
    }
}
