using System.Globalization;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Code
{
    /// <summary>Site parameters: the client's culture, the department tree's root and the office settings.</summary>
    public static class SysPara
    {
        /// <summary>The department whose children are the top of the department tree (departments.ParentId).</summary>
        public static int RootDeptId = 0;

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

        /// <summary>The setting Office:{key} of appsettings.json.</summary>
        public static string GetOfficeConfigParaElement(string key)
        {
            return Global.HttpContextAccessor.HttpContext.RequestServices.GetRequiredService<IConfiguration>()["Office:" + key];
        }
    }
}
