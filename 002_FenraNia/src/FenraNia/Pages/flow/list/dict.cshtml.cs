/*
 * Returns the first page of up to 16 common wordings for the category given by "dict_code", as
 * JSON text in strJsonText.
 */
using FenraNia.Data;
using FenraNia.Grant;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Pages.flow.list;

/// <summary>
/// 常用词模块，返回json
/// </summary>
[Authorize]
public class dictModel : PageModel
{
    [BindProperty(Name = "dict_code", SupportsGet = true)]
    public string strDictCode { get; set; } = null!;

    public string strJsonText = null!;

    public void OnGet()
    {
        // 获取当前分类所有词条
        var dv = TFlowWording.GetWordings(strDictCode, pageSize: 16, pageNum: 1);
        strJsonText = TJsonGrant.DataViewToJson(dv);
    }
}
