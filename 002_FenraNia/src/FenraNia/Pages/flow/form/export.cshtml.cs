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

        /// <summary>
        /// Bound from the form_id query value on GET as well; a missing or non-numeric value leaves
        /// it 0.
        /// </summary>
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

        public ActionResult OnGet()
        {
            return null;
        }

        #endregion
    }
}
