using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.DependencyInjection;
using FenraNia.Code;

namespace Brasator.Base
{
    /// <summary>The signed-in user as the flow pages read it.</summary>
    public class UserAccount
    {
        public string strAccount;
        public string strDeptId;
        public string strDeptName;
        /// <summary>The actions the user may take beside an administrator's (none are kept for a user).</summary>
        public string strAuthIdList = "";
    }

    /// <summary>
    /// The members that the flow pages (query, recover, serverless, type) take from their base: the host, the request,
    /// the signed-in user, and the paths and settings that they hand to ClassMng. The flow settings (FlowRootPath, PhpExec,
    /// PhpIni, MoreWebConfigPath, OA_big5_json_file) are read from the configuration, null where unset.
    /// </summary>
    public static class PageMembers
    {
        extension(PageModel page)
        {
            public IWebHostEnvironment _webHostEnvironment => page.HttpContext.RequestServices.GetRequiredService<IWebHostEnvironment>();

            public HttpContext _httpContext => page.HttpContext;

            public UserAccount _userAccount => new UserAccount
            {
                strAccount = Convert.ToString(SqlDb.Scalar("SELECT Account FROM users WHERE UserId = @0", page.User.FindFirst("UserId")?.Value ?? "")),
                strDeptId = page.HttpContext.Session.GetString("DeptId"),
                strDeptName = page.HttpContext.Session.GetString("DeptName")
            };

            public string strConnectionString => SqlDb.ConnectionString;

            public string strSiteDataFolder => Global.RootPath;

            public string strUrlRoot => page.Request.PathBase + "/";

            public string strFlowRootPath => ConfigService.Configuration["FlowRootPath"];

            public string strPhpExec => ConfigService.Configuration["PhpExec"];

            public string strPhpIni => ConfigService.Configuration["PhpIni"];

            public string strMoreWebConfigPath => ConfigService.Configuration["MoreWebConfigPath"];

            public string strOA_big5_json_file => ConfigService.Configuration["OA_big5_json_file"];
        }
    }
}
