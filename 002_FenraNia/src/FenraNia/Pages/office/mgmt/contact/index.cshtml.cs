using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.FenraNia.Office;
using System.Collections.Generic;

namespace FenraNia.Pages.office.mgmt.contact
{
    /// <summary>
    /// The attribute covers every handler below, so each JSON call must carry the antiforgery
    /// token.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class indexModel : PageModel
    {
        private readonly CommonLocalizationService _localization;
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(CommonLocalizationService localization, IStringLocalizer<indexModel> stringLocalizer)
        {
            _localization = localization;
            _stringLocalizer = stringLocalizer;
        }

        #region 屬性  

        /// <summary>
        /// Without SupportsGet these are bound only on POST requests, so in the OnGet handlers
        /// below they keep defaults such as 0 or null.
        /// </summary>
        [BindProperty]
        public long intContactId { get; set; }

        [BindProperty]
        public int intGroupId { get; set; }

        [BindProperty]
        public string? strGroupName { get; set; }

        [BindProperty]
        public string? strContactName { get; set; }

        [BindProperty]
        public List<SelectListItem>? listContactGroupId { get; set; }

        [BindProperty]
        public int intContactGroupId { get; set; }

        [BindProperty]
        public int intSex { get; set; }

        [BindProperty]
        public string? strBirthday { get; set; }

        [BindProperty]
        public string? strCompanyName { get; set; }

        [BindProperty]
        public string? strJobTitle { get; set; }

        [BindProperty]
        public string? strDepartment { get; set; }

        [BindProperty]
        public string? strMobilePhone { get; set; }

        [BindProperty]
        public string? strLandline { get; set; }

        [BindProperty]
        public string? strEmail { get; set; }

        [BindProperty]
        public string? strAddress { get; set; }

        [BindProperty]
        public string? strNotes { get; set; }

        #endregion

        #region 方法

        /// <summary>
        /// 取得本頁連結
        /// </summary>
        public void OnGet()
        {
        }

        /// <summary>
        ///  通訊錄日期格式
        /// </summary>
        public string MomentShortDatePattern()
        {
            return string.Empty;
        }

        #endregion

        #region 事件

        /// <summary>
        /// 取得支援組織連絡人
        /// </summary>
        public ActionResult OnGetSelectContact()
        {
            // Reached by GET with handler=SelectContact. Renaming an OnGet or OnPost method
            // changes the handler name the page script must send.
            string strstrResult = string.Empty;
            // A string passed to JsonResult is serialized as a JSON string, so the caller receives
            // a quoted value, not an object.
            return new JsonResult(strstrResult);
        }

        /// <summary>
        /// 新增
        /// </summary>
        public ActionResult OnPostAddContact()
        {
            string strstrResult = string.Empty;
            return new JsonResult(strstrResult);
        }

        /// <summary>
        /// 編輯
        /// </summary>
        public ActionResult OnPostUpdateContact()
        {
            string strstrResult = string.Empty;
            return new JsonResult(strstrResult);
        }

        /// <summary>
        /// 刪除
        /// </summary>
        public ActionResult OnGetDeleteContact()
        {
            // This runs on GET, so intContactId and the other bound properties are not filled from
            // the request here.
            string strstrResult = string.Empty;
            return new JsonResult(strstrResult);
        }

        /// <summary>
        /// 新增種類
        /// </summary>
        public ActionResult OnPostAddGroup()
        {
            string strstrResult = string.Empty;
            return new JsonResult(strstrResult);
        }

        /// <summary>
        /// 編輯種類
        /// </summary>
        public ActionResult OnPostUpdateGroup()
        {
            string strstrResult = string.Empty;
            return new JsonResult(strstrResult);
        }

        /// <summary>
        /// 刪除種類
        /// </summary>
        public ActionResult OnGetDeleteGroup()
        {
            // As with contact delete, intGroupId is not bound on this GET handler.
            string strstrResult = string.Empty;
            return new JsonResult(strstrResult);
        }

        /// <summary>
        /// 種類分類
        /// </summary>
        public ActionResult OnGetSelectGroupTag()
        {
            string strstrResult = string.Empty;
            return new JsonResult(strstrResult);
        }

        /// <summary>
        /// 連絡人連絡種類
        /// </summary>
        public ActionResult OnGetSelectContactGroup()
        {
            string strstrResult = string.Empty;
            return new JsonResult(strstrResult);
        }

        #endregion
    }
}
