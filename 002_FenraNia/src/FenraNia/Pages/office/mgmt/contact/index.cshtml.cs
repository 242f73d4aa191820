/*
 * Management view of the address book with no logic of its own. Every handler builds the office
 * contact page model through Book(), copies this page's context and bound values into it, and
 * returns that model's result. The antiforgery check on this class covers its POST handlers, and
 * posted form values bind to this page first before being handed on. Each call builds a fresh
 * model, so no state is kept between requests or handlers.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.FenraNia.Office;
using System.Collections.Generic;

namespace FenraNia.Pages.office.mgmt.contact
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class indexModel : PageModel
    {
        /// <summary>
        /// Passed straight on to the office contact model's constructor in Book().
        /// </summary>
        private readonly CommonLocalizationService _localization;
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(CommonLocalizationService localization, IStringLocalizer<indexModel> stringLocalizer)
        {
            _localization = localization;
            _stringLocalizer = stringLocalizer;
        }

        #region 屬性  

        /// <summary>
        /// Without SupportsGet these are bound only on POST requests: the OnGet handlers read their keys from
        /// the query.
        /// </summary>
        [BindProperty]
        public long intContactId { get; set; }

        [BindProperty]
        public int intGroupId { get; set; }

        [BindProperty]
        public string? strGroupName { get; set; }

        [BindProperty]
        public string? strContactName { get; set; }

        /// <summary>
        /// Not copied into the model built by Book(), unlike the other bound values.
        /// </summary>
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
            // Takes the date pattern from the address book model, so both pages format dates the
            // same way.
            return Book().MomentShortDatePattern();
        }

        /// <summary>
        /// The address book page on this page's request and values: this page's handlers hand on to it, the
        /// script sending is_public=true for the public book.
        /// </summary>
        private FenraNia.Pages.office.contact.indexModel Book()
        {
            // The localizer for the other page comes from the request's service provider, since
            // this page is only injected with its own. Sharing PageContext gives the built model
            // this request's HttpContext, query and session.
            return new FenraNia.Pages.office.contact.indexModel(_localization,
                HttpContext.RequestServices.GetRequiredService<IStringLocalizer<FenraNia.Pages.office.contact.indexModel>>())
            {
                PageContext = PageContext,
                intContactId = intContactId,
                intGroupId = intGroupId,
                strGroupName = strGroupName,
                strContactName = strContactName,
                intContactGroupId = intContactGroupId,
                intSex = intSex,
                strBirthday = strBirthday,
                strCompanyName = strCompanyName,
                strJobTitle = strJobTitle,
                strDepartment = strDepartment,
                strMobilePhone = strMobilePhone,
                strLandline = strLandline,
                strEmail = strEmail,
                strAddress = strAddress,
                strNotes = strNotes
            };
        }

        #endregion

        #region 事件

        /// <summary>
        /// 取得支援組織連絡人
        /// </summary>
        public ActionResult OnGetSelectContact()
        {
            // Returns the address book model's result as it is.
            return Book().OnGetSelectContact();
        }

        /// <summary>
        /// 新增
        /// </summary>
        public ActionResult OnPostAddContact()
        {
            // The POST handlers depend on the values copied in Book(), since the form binds to
            // this page and not to the address book model.
            return Book().OnPostAddContact();
        }

        /// <summary>
        /// 編輯
        /// </summary>
        public ActionResult OnPostUpdateContact()
        {
            // Same hand-off as OnPostAddContact, with the bound contact values copied across.
            return Book().OnPostUpdateContact();
        }

        /// <summary>
        /// 刪除
        /// </summary>
        public ActionResult OnPostDeleteContact()
        {
            // Same hand-off; the model built by Book() gets this request's form values.
            return Book().OnPostDeleteContact();
        }

        /// <summary>
        /// 新增種類
        /// </summary>
        public ActionResult OnPostAddGroup()
        {
            // Group handlers hand on the same way, with the group fields copied in Book().
            return Book().OnPostAddGroup();
        }

        /// <summary>
        /// 編輯種類
        /// </summary>
        public ActionResult OnPostUpdateGroup()
        {
            // Same hand-off as OnPostAddGroup.
            return Book().OnPostUpdateGroup();
        }

        /// <summary>
        /// 刪除種類
        /// </summary>
        public ActionResult OnPostDeleteGroup()
        {
            // Same hand-off as OnPostAddGroup.
            return Book().OnPostDeleteGroup();
        }

        /// <summary>
        /// 種類分類
        /// </summary>
        public ActionResult OnGetSelectGroupTag()
        {
            // GET hand-off that returns the address book model's result unchanged.
            return Book().OnGetSelectGroupTag();
        }

        /// <summary>
        /// 連絡人連絡種類
        /// </summary>
        public ActionResult OnGetSelectContactGroup()
        {
            // GET hand-off like OnGetSelectGroupTag.
            return Book().OnGetSelectContactGroup();
        }

        #endregion
    }
}
