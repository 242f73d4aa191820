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

        /// <summary>The office setting key as saved (office_config), else office:{key} of appsettings.json.</summary>
        public static string GetOfficeConfigParaElement(string key)
        {
            string strValue = Convert.ToString(SqlDb.Scalar("SELECT value FROM office_config WHERE name = @0", key));
            return strValue != "" ? strValue : ConfigService.GetConfig("office:" + key);
        }

        public static void SetOfficeConfigParaElement(string strName, string strValue)
        {
            SqlDb.Execute("REPLACE INTO office_config (name, value) VALUES (@0, @1)", strName, strValue);
        }
    }
}
