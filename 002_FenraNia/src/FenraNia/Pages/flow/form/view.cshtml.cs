/*
 * Shows a stored form on GET. It posts form_id as multipart data to the "form/view" endpoint under
 * FlowApiUrl and reads FlowOffice.Controller from the JSON reply. From that it exposes the form
 * name, the form HTML and a culture script for the view. The async HTTP calls are blocked on
 * synchronously. Any failure, such as a network error, a missing JSON property or a non-string
 * value, redirects to the message page with api_failed and the escaped exception text.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Collections.Frozen;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Net.Http.Json;
using FenraNia.Code;
using FenraNia.Base;
using Microsoft.AspNetCore.Authorization;

namespace FenraNia.Pages.flow.form
{
	[Authorize]
	public class viewModel : PageModel
	{
		private readonly IHttpClientFactory _httpClientFactory;

		[BindProperty(Name = "form_id", SupportsGet = true)]
		public int intFormId { get; set; }
		public string strFormName { get; set; }
		public string strFormHtml;

		public string strCssHtml;

		#region  建構式
		public viewModel(IHttpClientFactory httpClientFactory)
		{
			_httpClientFactory = httpClientFactory;
		}
        #endregion

        #region  OnGet
        public void OnGet()
		{
			try
			{
				var httpClient = _httpClientFactory.CreateClient();
				// The configured URL is joined by plain concatenation, so it has to end with '/'
				// for "form/view" to form a separate path segment.
				var uri = new Uri(ConfigService.GetConfig("FlowApiUrl") + "form/view");
				MultipartFormDataContent multipartFormDataContent;
				multipartFormDataContent = new MultipartFormDataContent {
					{ new StringContent(intFormId.ToString()), "form_id" },
				};
				HttpResponseMessage httpResponseMessage;
				// The status code is not checked; an error reply that is not the expected JSON
				// fails while it is parsed or read below.
				httpResponseMessage = httpClient.PostAsync(uri, multipartFormDataContent).GetAwaiter().GetResult();
				HttpContent httpContent = httpResponseMessage.Content;

				string strResult = httpContent.ReadAsStringAsync().GetAwaiter().GetResult();

				// The document is disposed when the method ends, after the strings have been read
				// out of it.
				using var jsonDocument = System.Text.Json.JsonDocument.Parse(strResult);
				JsonElement rootElement = jsonDocument.RootElement;
				strFormName = rootElement.GetProperty("FlowOffice").GetProperty("Controller").GetProperty("StoreItem").GetProperty("FormName").GetString();
				strFormHtml = rootElement.GetProperty("FlowOffice").GetProperty("Controller").GetProperty("HTMLView").GetProperty("FormView").GetString();
				strCssHtml = TagFormCulture(rootElement.GetProperty("FlowOffice").GetProperty("Controller").GetProperty("StoreItem").GetProperty("Language").GetString());
			}
			catch (Exception ex)
			{
				// Only the exception text is escaped; the page layer decides how the redirect
				// target shows it.
				Response.Redirect($"../../main.html?default_page=message.html&display=message&type=view_dialog&form_id={intFormId}&alert_message=api_failed<br />{Uri.EscapeDataString(ex.Message)}");
			}
		}
        #endregion

        #region  TagFormCulture
        /// <summary>
        /// JsonSerializer turns the language into a quoted JavaScript literal, with null becoming
        /// null, and escapes quotes and HTML-sensitive characters. For example, "zh-TW" produces
        /// var c = "zh-TW". The script calls window.__flowFormSetCulture only when the value is
        /// truthy and that function exists.
        /// </summary>
        private string TagFormCulture(string formLanguage)
        {
			return $@"<script>
(function() {{
  var c = {JsonSerializer.Serialize(formLanguage)};
  if (c && typeof window.__flowFormSetCulture === 'function') {{
    window.__flowFormSetCulture(c);
  }}
}})();
</script>";
        }
        #endregion

    }
}
