/*
 * Backs the page that creates a new flow form together with its print settings. OnGet reads the
 * edition and project settings to set the feature flags. It then fills the culture lists and the
 * DOCX and PDF paper-size dropdowns. OnPost copies the bound fields into a WebPaFormInfo, parses
 * the eight custom margins into its attribute dictionary and inserts it through CommonService.
 * OnPost then puts either a localized success text or the exception text into strMessage and
 * re-renders the same page. OnPost does not rebuild the lists or flags that OnGet sets.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using FenraNia.Base.SysAdmin;
using System.Data;
using FenraNia.Code;
using FenraNia.Base;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Resources;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Hosting;
using FenraNia.Base.Enterprise;
using Microsoft.AspNetCore.Authorization;

namespace FenraNia.Pages.flow.form
{
	/// <summary>
	/// A POST without a valid antiforgery token is rejected before OnPost runs, while GET is
	/// unaffected.
	/// </summary>
	[Authorize]
	[ValidateAntiForgeryToken]
	public class newModel : PageModel
	{
		/// <summary>
		/// Supplies the localized "default" label suffix and the save-success message.
		/// </summary>
		private readonly IStringLocalizer<newModel> _stringLocalizer;

		public newModel(IStringLocalizer<newModel> stringLocalizer) => _stringLocalizer = stringLocalizer;

		[BindProperty]
		public string strFormName { get; set; }
		/// <summary>
		/// OnGet overwrites this with false, so a fresh page starts unchecked, and the true default
		/// only remains when a POST carries no value for it.
		/// </summary>
		[BindProperty]
		public bool isLandscapePrint	{ get; set; } = true;
		/// <summary>
		/// These flags are not bound and are set only in OnGet, so on a POST re-render they keep
		/// their default of false.
		/// </summary>
		public bool isSupportAllCulture;
		public bool isEnterpriseEdition;
		public bool isPrintToPdfSupported;
		/// <summary>
		/// Stays false outside the Enterprise edition, because the authority check only runs there.
		/// </summary>
		public bool isOfdPrintEnable;
		/// <summary>
		/// Null on GET; OnPost fills it with the success message or the exception text.
		/// </summary>
		public string strMessage;
		[BindProperty]
		public string strTableBorderColor { get; set; }
		[BindProperty]
		public string strTableBorderListViewColor { get; set; }
		[BindProperty]
		public string strDocxPageSize { get; set; }
		[BindProperty]
		public List<SelectListItem> listDocxPageSize { get; set; }
		[BindProperty]
		public string strDocxMargins { get; set; }
		[BindProperty]
		public string strDocxCustomMarginsTop { get; set; }
		[BindProperty]
		public string strDocxCustomMarginsBottom { get; set; }
		[BindProperty]
		public string strDocxCustomMarginsLeft { get; set; }
		[BindProperty]
		public string strDocxCustomMarginsRight { get; set; }
		/// <summary>
		/// Despite its str prefix this is a bool, and it defaults to true when the POST omits it.
		/// </summary>
		[BindProperty]
		public bool strDocxPageBreak { get; set; } = true;
		[BindProperty]
		public string strPdfMargins { get; set; }
		[BindProperty]
		public string strPdfCustomMarginsTop { get; set; }
		[BindProperty]
		public string strPdfCustomMarginsBottom { get; set; }
		[BindProperty]
		public string strPdfCustomMarginsLeft { get; set; }
		[BindProperty]
		public string strPdfCustomMarginsRight { get; set; }
		[BindProperty]
		public string strPdfPageNumberTemplate { get; set; }
		[BindProperty]
		public string strPdfPageNumberPosition { get; set; }
		[BindProperty]
		public string strPdfDocumentProperty { get; set; }
		[BindProperty]
		public string strPdfPageSize { get; set; }
		[BindProperty]
		public List<SelectListItem> listPdfPageSize { get; set; }
		[BindProperty]
		public string strCulture { get; set; }
		[BindProperty]
		public List<SelectListItem> listCulture { get; set; }
		[BindProperty]
		public string strAnotherCulture { get; set; }
		[BindProperty]
		public List<SelectListItem> listAnotherCulture { get; set; }
		[BindProperty]
		public string strFormRemark { get; set; }

		#region  OnGet
		public void OnGet()
		{
			CDDatabaseAllocation cdDatabaseAllocation = new CDDatabaseAllocation();

			isLandscapePrint = false;
			// The comparison is ordinal and exact, so any value other than "Enterprise", for
			// example "enterprise", counts as a non-enterprise edition.
			isEnterpriseEdition = cdDatabaseAllocation.GetEditionState().Equals("Enterprise");
			if (isEnterpriseEdition)
            {
				// The edition manager is initialized before its authority check is made.
				EditionManagement editionManagement = new EditionManagement();
				editionManagement.Initialize();
				isOfdPrintEnable = editionManagement.CheckAuthority(EditionManagement.FenraNiaFunction.OfdPrint);
			}

			// Settings are initialized before any GetValue call reads them.
			CDProjectSetting cdPrjSetting = new CDProjectSetting();
			cdPrjSetting.Initialize();

			string strDefaultCulture = cdPrjSetting.GetValue("default_culture");
			// Only the exact value "yes" turns on the full culture list; any other value leaves
			// the list limited by the default culture.
			isSupportAllCulture = cdPrjSetting.GetValue("is_cultures_entment").Equals("yes");

			// The first list also depends on the all-cultures flag, while the second list is built
			// from the default culture alone.
			listCulture = FlowLib.HTMLGetCultureList(isSupportAllCulture, strDefaultCulture);
			listAnotherCulture = FlowLib.HTMLGetLocalizationCultureList(strDefaultCulture);

			//Docx紙尺寸清單
			listDocxPageSize = new List<SelectListItem>();
			// Value is the paper code that posts back into strDocxPageSize, and Text is the label
			// shown in the dropdown.
			listDocxPageSize.Add(new SelectListItem() { Value = "A0", Text = "A0 (841mm × 1189mm)" });
			listDocxPageSize.Add(new SelectListItem() { Value = "A1", Text = "A1 (594mm × 841mm)" });
			// In the DOCX list, A2 carries the localized default suffix.
			listDocxPageSize.Add(new SelectListItem() { Value = "A2", Text = "A2 (420mm × 594mm)" + FlowLib.GetLocalizeString(_stringLocalizer, "default") });
			listDocxPageSize.Add(new SelectListItem() { Value = "A3", Text = "A3 (297mm × 420mm)" });
			listDocxPageSize.Add(new SelectListItem() { Value = "A4", Text = "A4 (210mm × 297mm)" });
			listDocxPageSize.Add(new SelectListItem() { Value = "A5", Text = "A5 (148mm × 210mm)" });
			listDocxPageSize.Add(new SelectListItem() { Value = "A6", Text = "A6 (105mm × 148mm)" });
			listDocxPageSize.Add(new SelectListItem() { Value = "B0", Text = "B0 (1000mm × 1414mm)" });
			listDocxPageSize.Add(new SelectListItem() { Value = "B1", Text = "B1 (707mm × 1000mm)" });
			listDocxPageSize.Add(new SelectListItem() { Value = "B2", Text = "B2 (500mm × 707mm)" });
			listDocxPageSize.Add(new SelectListItem() { Value = "B3", Text = "B3 (353mm × 500mm)" });
			listDocxPageSize.Add(new SelectListItem() { Value = "B4", Text = "B4 (250mm × 353mm)" });
			listDocxPageSize.Add(new SelectListItem() { Value = "B5", Text = "B5 (176mm × 250mm)" });
			listDocxPageSize.Add(new SelectListItem() { Value = "B6", Text = "B6 (125mm × 176mm)" });

			//Pdf紙尺寸清單
			listPdfPageSize = new List<SelectListItem>();
			// The PDF list repeats the A and B series and adds the C series and GovLetter, which
			// the DOCX list does not offer.
			listPdfPageSize.Add(new SelectListItem() { Value = "A0", Text = "A0 (841mm × 1189mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "A1", Text = "A1 (594mm × 841mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "A2", Text = "A2 (420mm × 594mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "A3", Text = "A3 (297mm × 420mm)" });
			// In the PDF list, A4 carries the localized default suffix.
			listPdfPageSize.Add(new SelectListItem() { Value = "A4", Text = "A4 (210mm × 297mm)" + FlowLib.GetLocalizeString(_stringLocalizer, "default") });
			listPdfPageSize.Add(new SelectListItem() { Value = "A5", Text = "A5 (148mm × 210mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "A6", Text = "A6 (105mm × 148mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "B0", Text = "B0 (1000mm × 1414mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "B1", Text = "B1 (707mm × 1000mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "B2", Text = "B2 (500mm × 707mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "B3", Text = "B3 (353mm × 500mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "B4", Text = "B4 (250mm × 353mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "B5", Text = "B5 (176mm × 250mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "B6", Text = "B6 (125mm × 176mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "C0", Text = "C0 (917mm × 1297mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "C1", Text = "C1 (648mm × 917mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "C2", Text = "C2 (458mm × 648mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "C3", Text = "C3 (324mm × 458mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "C4", Text = "C4 (229mm × 324mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "C5", Text = "C5 (162mm × 229mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "C6", Text = "C6 (114mm × 162mm)" });
			listPdfPageSize.Add(new SelectListItem() { Value = "GovLetter", Text = "Governmental Letter (203.2mm × 266.7mm)" });

			isPrintToPdfSupported = FlowLib.CheckPrintToPdfSupported();
		}
        #endregion

        #region  OnPost
        /// <summary>
        /// The handler returns nothing, so after a post the same page renders again with strMessage
        /// set.
        /// </summary>
        public void OnPost()
		{
			try
			{
				// The whole object is built before the insert, so a parse failure in any margin
				// stops the save before anything is written.
				WebPaFormInfo FormInfo = new WebPaFormInfo
				{
					_formName = strFormName, _isLandscapePrint = isLandscapePrint, _tableBorderColor = strTableBorderColor,
					_tableBorderListViewColor = strTableBorderListViewColor, _docxPageSize = strDocxPageSize, _docxPageBreak = strDocxPageBreak,
					_pdfMargins = strPdfMargins, _pdfPageSize = strPdfPageSize, _pdfPageNumberTemplate = strPdfPageNumberTemplate,
					_pdfPageNumberPosition = strPdfPageNumberPosition, _pdfDocumentProperty = strPdfDocumentProperty, _culture = strCulture, _formRemark = strFormRemark,
					// int.Parse throws on an empty or non-numeric margin: nothing is stored and the error shows.
					_attributes = new Dictionary<string, object>
					{
						["DocxCustomMarginsTop"] = int.Parse(strDocxCustomMarginsTop), ["DocxCustomMarginsBottom"] = int.Parse(strDocxCustomMarginsBottom),
						["DocxCustomMarginsLeft"] = int.Parse(strDocxCustomMarginsLeft), ["DocxCustomMarginsRight"] = int.Parse(strDocxCustomMarginsRight),
						["PdfCustomMarginsTop"] = int.Parse(strPdfCustomMarginsTop), ["PdfCustomMarginsBottom"] = int.Parse(strPdfCustomMarginsBottom),
						["PdfCustomMarginsLeft"] = int.Parse(strPdfCustomMarginsLeft), ["PdfCustomMarginsRight"] = int.Parse(strPdfCustomMarginsRight)
					}
				};
				// Any exception from the insert skips the success message and is caught below.
				FormInfo.InsertFormInfo(new CommonService());
				strMessage = _stringLocalizer["MsgSaveSuccessed"].Value;
			}
			catch (Exception ex)
			{
				// The raw exception text becomes the page message in place of the success text.
				strMessage = ex.Message;
			}
		}
        #endregion

        #region  將紙張代碼轉換成尺寸說明
        /// <summary>
        /// Compares strFormName with the paper codes and returns the matching size text, or the
        /// value unchanged when nothing matches. For example, "A4" gives "(210mm × 297mm)" and
        /// "Expense" stays "Expense". Matching is exact and case-sensitive, so "a4" also comes back
        /// unchanged.
        /// </summary>
        public string FormatCentimeter()
        {

			string strCentimeter = strFormName;
			if (strCentimeter == "A0") strCentimeter = "(841mm × 1189mm)";
			else if (strCentimeter == "A1") strCentimeter = "(594mm × 841mm)";
			else if (strCentimeter == "A2") strCentimeter = "(420mm × 594mm)";
			else if (strCentimeter == "A3") strCentimeter = "(297mm × 420mm)";
			else if (strCentimeter == "A4") strCentimeter = "(210mm × 297mm)";
			else if (strCentimeter == "A5") strCentimeter = "(148mm × 210mm)";
			else if (strCentimeter == "A6") strCentimeter = "(105mm × 148mm)";
			else if (strCentimeter == "B0") strCentimeter = "(1000mm × 1414mm)";
			else if (strCentimeter == "B1") strCentimeter = "(707mm × 1000mm)";
			else if (strCentimeter == "B2") strCentimeter = "(500mm × 707mm)";
			else if (strCentimeter == "B3") strCentimeter = "(353mm × 500mm)";
			else if (strCentimeter == "B4") strCentimeter = "(250mm × 353mm)";
			else if (strCentimeter == "B5") strCentimeter = "(176mm × 250mm)";
			else if (strCentimeter == "B6") strCentimeter = "(125mm × 176mm)";
			else if (strCentimeter == "C0") strCentimeter = "(917mm × 1297mm)";
			else if (strCentimeter == "C1") strCentimeter = "(648mm × 917mm)";
			else if (strCentimeter == "C2") strCentimeter = "(458mm × 648mm)";
			else if (strCentimeter == "C3") strCentimeter = "(324mm × 458mm)";
			else if (strCentimeter == "C4") strCentimeter = "(229mm × 324mm)";
			else if (strCentimeter == "C5") strCentimeter = "(162mm × 229mm)";
			else if (strCentimeter == "C6") strCentimeter = "(114mm × 162mm)";
			else if (strCentimeter == "GovLetter") strCentimeter = "(203.2mm × 266.7mm)";

			return strCentimeter;
		}
        #endregion

        #region  將數值轉換不包含Value值的名稱（含本地語系）
        /// <summary>
        /// Returns an empty string when the two names compare equal under the current culture, and
        /// otherwise returns the native name in brackets with a leading space. For example,
        /// ("German", "Deutsch") gives " (Deutsch)", while ("English", "English") gives "". A null
        /// name throws.
        /// </summary>
        public string FormatNativeName(string name, string nativeName)
		{
			string strNativeName;

			if (name.CompareTo(nativeName) == 0)
				strNativeName = $"";
			else
				strNativeName = $" ({nativeName})";
			return strNativeName;
		}
        #endregion

    }
}
