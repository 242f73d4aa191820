/*
 * Returns a form's stored definition as a downloadable XML file for a signed-in user. The XML text
 * from EFormRepository.GetXml gets a UTF-8 declaration prepended and is sent as form_{id}.xml;
 * when the repository returns null, the response is 404.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

using System;

using FenraNia;
using FenraNia.Base;
using FenraNia.Code;

namespace FenraNia.Pages.flow.form
{
    [Authorize]
    public class exportModel : PageModel
    {
        #region 屬性定義

        private readonly IStringLocalizer<exportModel> _stringLocalizer;

        [BindProperty(Name = "form_id", SupportsGet = true)]
        public Int32 intFormId { get; set; }

        #endregion

        #region 建構函式

        public exportModel(IStringLocalizer<exportModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        #endregion

        #region 方法定義

        /// <summary>The form's stored definition as an XML download.</summary>
        public ActionResult OnGet()
        {
            // A missing form_id binds as 0, which is passed to GetXml like any other id.
            string strXml = new CommonService().EFormRepository.GetXml(intFormId);

            if (strXml == null)
                return NotFound();

            strXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "\n" + strXml;

            // Encoding.UTF8.GetBytes writes no byte order mark, so the file starts directly with
            // the declaration text.
            return File(System.Text.Encoding.UTF8.GetBytes(strXml), "application/xml", $"form_{intFormId}.xml");
        }

        #endregion
    }
}
