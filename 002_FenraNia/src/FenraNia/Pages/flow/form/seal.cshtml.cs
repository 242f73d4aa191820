/*
 * Seals a form on GET by calling FlowAPI.SealOnForm with the form and sort ids from the query
 * string, a configured system user id and the current time. A return value of 1 redirects to the
 * form view. Any other return value, or an exception, becomes a script in strMessage that opens a
 * message box in the parent window once the page loads.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using FenraNia.Base.SysAdmin;
using System.Text.Encodings.Web;
using System.Data;
using FenraNia.Code;
using FenraNia.Base;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;

namespace FenraNia.Pages.flow.form
{
	[Authorize]
	public class sealModel : PageModel
	{
		private readonly IStringLocalizer<sealModel> _stringLocalizer;

		public sealModel(IStringLocalizer<sealModel> stringLocalizer) => _stringLocalizer = stringLocalizer;

		/// <summary>
		/// Both ids are bound from the query string on GET; a form_id that is missing or not
		/// numeric leaves the value 0.
		/// </summary>
		[BindProperty(Name = "form_id", SupportsGet = true)]
		public int intFormId { get; set; }
		[BindProperty(Name = "sort_id", SupportsGet = true)]
		public string strSortId { get; set; }
		public string strMessage;

		#region  OnGet
		public void OnGet()
		{
			try
			{
				CDProjectSetting cdPrjSetting = new CDProjectSetting();
				cdPrjSetting.Initialize();

				// The seal is recorded under the configured system user id, not the signed-in
				// user. A non-numeric setting throws here and falls through to the catch.
				int intUserID = Convert.ToInt32(cdPrjSetting.GetValue("sys_user_id"));
				string strCurrDateTime = FlowLib.GetCurrDateTime();
				FlowAPI flowAPI = new FlowAPI();
				int intReturn = flowAPI.SealOnForm(intFormId, strSortId, intUserID, strCurrDateTime, "seal", "", "");

				if (intReturn == 1)
				{
					// After a successful redirect strMessage stays null, so no script is emitted.
					Response.Redirect($"/main.html?default_page=flow/form/view.html&form_id={intFormId}");
				}
				else
				{
					string strError;
					// Known failure codes map to fixed texts, and any other code that is not 1
					// falls to the generic error.
					switch (intReturn)
					{
						case -1: strError = "error_auth 無使用權限"; break;
						case -2: strError = "error_param 資料傳遞有誤"; break;
						case -3: strError = "error_db 資料庫操作異常"; break;
						default: strError = "error 錯誤"; break;
					}
					strMessage = $@"
<script>
	window.onload = function() {{
		parent.$.messageBox({{
			message: '{strError + FlowLib.GetLocalizeString(_stringLocalizer, "default")}',
			buttons: [
				{{
					label: '確定',
					value: 'OK',
					default: true,
					click: function() {{
						parent.$.messageBox('hide');
					}}
				}}
			]
		}});
	}}
</script>
";
				}
			}
			catch (Exception ex)
			{
				// The exception text is HTML-encoded and then JavaScript-encoded so that it fits
				// inside the single-quoted message string.
				strMessage = $@"
<script>
	window.onload = function() {{
		parent.$.messageBox({{
			message: 'error {FlowLib.GetLocalizeString(_stringLocalizer, "api_failed")}<br />{JavaScriptEncoder.Default.Encode(HtmlEncoder.Default.Encode(ex.Message))}',
			buttons: [
				{{
					label: '確定',
					value: 'OK',
					default: true,
					click: function() {{
						parent.$.messageBox('hide');
					}}
				}}
			]
		}});
	}}
</script>
";
			}
		}
        #endregion

    }
}
