/*
 * Supplies members of the serverless page model: a localizer shortcut, page-count arithmetic, and
 * a loader that copies one sys_function row into the caller's variables. It also exposes base page
 * members under plain names through static getters. The loader writes through ref parameters and
 * leaves all of them untouched when no row matches.
 */
using System.Data;
using Brasator.Code;

namespace FenraNia.Pages.flow.serverless;

public partial class indexModel
{
    private string strBaseRemoteWan => "";

    /// <summary>Why the page may not be used; null when it may.</summary>
    public string strIsAccessPageRight;

    private string GetLocalizer(string strKey) => _stringLocalizer[strKey];

    /// <summary>
    /// Ceiling division: 101 items at size 20 give (101 + 19) / 20 = 6 pages, and a size of zero or
    /// below gives 0 instead of dividing by zero.
    /// </summary>
    private static long GetTotalPages(long lngTotal, int intSize) => intSize <= 0 ? 0 : (lngTotal + intSize - 1) / intSize;

    /// <summary>The function's row of sys_function.</summary>
    private void GetFunctionInfoById(ClassMng clsMng, long functionId, ref string functionName, ref string functionType, ref string documentKeySubstr,
        ref string path, ref string groupId, ref string createdTime, ref string updatedTime, ref string description, ref string functionVersion,
        ref long instancesInService, ref string lastDeployed, ref string functionStatus)
    {
        DataTable dtb = SqlDb.Query("SELECT * FROM sys_function WHERE function_id = @0", functionId);
        if (dtb.Rows.Count == 0)
            return;
        DataRow row = dtb.Rows[0];
        functionName = row["function_name"].ToString();
        functionType = row["function_type"].ToString();
        documentKeySubstr = row["document_key_substr"].ToString();
        path = row["path"].ToString();
        groupId = row["group_id"].ToString();
        createdTime = row["created_time"].ToString();
        updatedTime = row["updated_time"].ToString();
        description = row["description"].ToString();
        functionVersion = row["function_version"].ToString();
        // Unlike the ToString calls above, which turn a DBNull column into an empty string,
        // Convert.ToInt64 throws on a DBNull instances_in_service.
        instancesInService = Convert.ToInt64(row["instances_in_service"]);
        lastDeployed = row["last_deployed"].ToString();
        functionStatus = row["function_status"].ToString();
    }
}

// The page's base members under the bare names that this page uses.
public partial class indexModel
{
    /// <summary>
    /// Each read calls the getter again; none of these properties caches its value.
    /// </summary>
    private Microsoft.AspNetCore.Hosting.IWebHostEnvironment _webHostEnvironment => Brasator.Base.PageMembers.get__webHostEnvironment(this);
    private Microsoft.AspNetCore.Http.HttpContext _httpContext => HttpContext;
    private Brasator.Base.UserAccount _userAccount => Brasator.Base.PageMembers.get__userAccount(this);
    private string strConnectionString => Brasator.Base.PageMembers.get_strConnectionString(this);
    private string strSiteDataFolder => Brasator.Base.PageMembers.get_strSiteDataFolder(this);
}
