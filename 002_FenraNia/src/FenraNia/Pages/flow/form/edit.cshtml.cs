/*
 * Loads and saves a form's print and export settings: name, landscape flag, table border colours,
 * docx page size, margins and page break, PDF page size, margins, page numbering and document
 * properties, culture and remark. OnGet fills the option lists from FlowTools and the product
 * flags. For a positive form_id it then copies a WebPaFormInfo into the bound properties,
 * zero-padding the custom margins. OnPost reads the posted fields by name, parses the eight
 * margins to integers and writes everything through WebPaFormInfo.UpdateFormInfo. Both handlers
 * turn any exception into strMessage and a log entry instead of an error page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using FenraNia;
using FenraNia.Base;
using FenraNia.Code;

namespace FenraNia.Pages.flow.form
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public partial class editModel : PageModel
    {
        #region 屬性定義

        /// <summary>
        /// Supplies the success message in OnPost and the "Culture" value that FormatCentimeter
        /// checks.
        /// </summary>
        private readonly IStringLocalizer<editModel> _stringLocalizer;

        /// <summary>
        /// Set from the product flag is_support_all_culture; listAnotherCulture is built only when
        /// this is true.
        /// </summary>
        public Boolean isSupportAllCulture;

        public Boolean isEnterpriseEdition;

        /// <summary>
        /// These defaults stay in effect if OnGet fails before the product flags are parsed: PDF
        /// printing is shown as supported and OFD printing as disabled.
        /// </summary>
        public Boolean isPrintToPdfSupported = true;

        public Boolean isOfdPrintEnable = false;

        /// <summary>
        /// Binds as 0 when the request has no form_id; OnGet then loads no form data and OnPost
        /// calls no update.
        /// </summary>
        [BindProperty(Name = "form_id", SupportsGet = true)]
        public Int32 intFormId { get; set; }

        [BindProperty]
        public string strFormName { get; set; }

        [BindProperty]
        public Boolean isLandscapePrint { get; set; }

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
        /// Holds a boolean; OnPost sets it true whenever docx_page_break is present in the post.
        /// </summary>
        [BindProperty]
        public Boolean strDocxPageBreak { get; set; }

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

        /// <summary>
        /// Culture the form had when loaded; it is posted back as old_form_culture so OnPost can
        /// tell whether the culture was changed.
        /// </summary>
        [BindProperty]
        public string strOldFormLanguage { get; set; }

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

        /// <summary>
        /// Holds every form as its id plus name-with-culture text; stays null unless all cultures
        /// are supported and the form list has rows.
        /// </summary>
        [BindProperty]
        public List<SelectListItem> listAnotherCulture { get; set; }

        [BindProperty]
        public string strFormRemark { get; set; }

        /// <summary>
        /// Text shown to the user: either the localized success message or the message of a caught
        /// exception.
        /// </summary>
        public string strMessage;

        #endregion

        #region 建構函式

        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        #endregion

        #region 方法定義

        public void OnGet()
        {
            Dictionary<string, string> htbGetProduct = new Dictionary<string, string>();

            DataTable dtbEFormList = new DataTable();

            try
            {
                FlowTools jsTools = new FlowTools();

                htbGetProduct = jsTools.GetProduct();

                // Boolean.Parse throws on a missing key or a value other than true/false; the
                // catch turns that into strMessage and skips the rest of the loading.
                this.isEnterpriseEdition = Boolean.Parse(htbGetProduct["is_enterprise_ed"]);
                this.isPrintToPdfSupported = Boolean.Parse(htbGetProduct["is_print_to_pdf_ed"]);
                this.isOfdPrintEnable = Boolean.Parse(htbGetProduct["is_ofd_ed"]);

                this.listCulture = jsTools.GetEnumSelectList(typeof(FlowEnum.FormCulture));

                // The first culture option is the default for a new form; an existing form's
                // culture replaces it below.
                this.strCulture = this.listCulture[0].Value;

                this.listPdfPageSize = jsTools.GetEnumSelectList(typeof(FlowEnum.PdfPageSize));

                this.listDocxPageSize = jsTools.GetEnumSelectList(typeof(FlowEnum.DocxPageSize));

                WebPageTools wbpTools = new WebPageTools(_fileProviderFactory);

                this.isSupportAllCulture = wbpTools.DictionaryToBoolean(htbGetProduct, "is_support_all_culture");

                if (this.isSupportAllCulture)
                {
                    dtbEFormList = this._commonService.EFormRepository.GetList();

                    if (dtbEFormList.Rows.Count > 0)
                    {
                        this.listAnotherCulture = new List<SelectListItem>();

                        foreach (DataRow row in dtbEFormList.Rows)
                        {
                            int intAnotherFormId = DataTypeTools.GetInt32(row, "form_id");
                            string strFormCulture = DataTypeTools.GetString(row, "form_culture");
                            string strFormName = DataTypeTools.GetString(row, "form_name");

                            string strText = this.FormatNativeName(strFormName, strFormCulture);

                            this.listAnotherCulture.Add(new SelectListItem() { Value = intAnotherFormId.ToString(), Text = strText });
                        }
                    }
                }

                // Form values are loaded only for a positive id; otherwise only the lists and
                // defaults above are set.
                if (intFormId > 0)
                {
                    WebPaFormInfo FormInfo = new WebPaFormInfo(this._commonService, intFormId);

                    this.strFormName = FormInfo._formName;

                    this.isLandscapePrint = FormInfo._isLandscapePrint;

                    this.strTableBorderColor = FormInfo._tableBorderColor;

                    this.strTableBorderListViewColor = FormInfo._tableBorderListViewColor;

                    this.strDocxPageSize = FormInfo._docxPageSize;

                    // A stored page size that is not among the options falls back to the first
                    // option. With an empty list FirstOrDefault is null, and reading Value throws
                    // into the catch.
                    if (this.listDocxPageSize.Where(m => m.Value == this.strDocxPageSize).Count() == 0)
                        this.strDocxPageSize = this.listDocxPageSize.FirstOrDefault().Value;

                    // The pad width comes from the first page-size option's text: the part after
                    // the first " (" minus five characters, e.g. 9 characters gives width 4. Text
                    // without " (" makes the index-1 lookup throw.
                    int intMarginCount = this.listDocxPageSize[0].Text.Split(" (")[1].Length - 5;

                    // Zero-pads to that width, e.g. "15" with width 4 becomes "0015"; values
                    // already that long stay unchanged.
                    this.strDocxCustomMarginsTop = DataTypeTools.GetString(FormInfo._attributes, "DocxCustomMarginsTop").PadLeft(intMarginCount, '0');

                    this.strDocxCustomMarginsBottom = DataTypeTools.GetString(FormInfo._attributes, "DocxCustomMarginsBottom").PadLeft(intMarginCount, '0');

                    this.strDocxCustomMarginsLeft = DataTypeTools.GetString(FormInfo._attributes, "DocxCustomMarginsLeft").PadLeft(intMarginCount, '0');

                    this.strDocxCustomMarginsRight = DataTypeTools.GetString(FormInfo._attributes, "DocxCustomMarginsRight").PadLeft(intMarginCount, '0');

                    // The docx margin choice is derived by FlowTools.GetSelectMargins from the
                    // four padded values, whereas the PDF choice below is read straight from the
                    // stored form.
                    this.strDocxMargins = jsTools.GetSelectMargins(this.strDocxCustomMarginsTop, this.strDocxCustomMarginsBottom, this.strDocxCustomMarginsLeft, this.strDocxCustomMarginsRight);

                    this.strDocxPageBreak = FormInfo._docxPageBreak;

                    this.strPdfMargins = FormInfo._pdfMargins;

                    // PDF margins are padded to the length of the padded docx top margin, so a
                    // stored docx top value longer than the computed width widens these too.
                    intMarginCount = this.strDocxCustomMarginsTop.Length;

                    this.strPdfCustomMarginsTop = DataTypeTools.GetString(FormInfo._attributes, "PdfCustomMarginsTop").PadLeft(intMarginCount, '0');

                    this.strPdfCustomMarginsBottom = DataTypeTools.GetString(FormInfo._attributes, "PdfCustomMarginsBottom").PadLeft(intMarginCount, '0');

                    this.strPdfCustomMarginsLeft = DataTypeTools.GetString(FormInfo._attributes, "PdfCustomMarginsLeft").PadLeft(intMarginCount, '0');

                    this.strPdfCustomMarginsRight = DataTypeTools.GetString(FormInfo._attributes, "PdfCustomMarginsRight").PadLeft(intMarginCount, '0');

                    this.strPdfPageSize = FormInfo._pdfPageSize;

                    // Same fallback as for the docx page size: an unknown stored value becomes the
                    // first option.
                    if (this.listPdfPageSize.Where(m => m.Value == this.strPdfPageSize).Count() == 0)
                        this.strPdfPageSize = this.listPdfPageSize.FirstOrDefault().Value;

                    this.strPdfPageNumberTemplate = FormInfo._pdfPageNumberTemplate;

                    this.strPdfPageNumberPosition = FormInfo._pdfPageNumberPosition;

                    this.strPdfDocumentProperty = FormInfo._pdfDocumentProperty;

                    // Both culture values start from the same stored culture; after a post they
                    // differ only if the user picked another culture.
                    this.strCulture = FormInfo._culture;

                    this.strOldFormLanguage = FormInfo._culture;

                    this.strFormRemark = FormInfo._formRemark;
                }
            }
            catch (Exception ex)
            {
                this.strMessage = ex.Message;

                Logging jsLogging = new Logging(this._fileProviderFactory);

                jsLogging.CreateLogging(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// 表單存檔
        /// </summary>
        public void OnPost()
        {
            try
            {
                // Values are read by explicit form field names and overwrite whatever model
                // binding put in the properties; a missing field yields null for the string
                // properties.
                this.strFormName = HttpContext.Request.Form["form_name"];
                // Checkbox flags are true whenever the field is posted at all, whatever its value.
                this.isLandscapePrint = HttpContext.Request.Form["landscape_print"].Count > 0;

                this.strTableBorderColor = HttpContext.Request.Form["table_border_color"];
                this.strTableBorderListViewColor = HttpContext.Request.Form["table_border_listview_color"];

                this.strDocxPageSize = HttpContext.Request.Form["docx_page_size"];
                this.strDocxMargins = HttpContext.Request.Form["docx_margins"];
                this.strDocxCustomMarginsTop = HttpContext.Request.Form["docx_custom_margins_top"];
                this.strDocxCustomMarginsBottom = HttpContext.Request.Form["docx_custom_margins_bottom"];
                this.strDocxCustomMarginsLeft = HttpContext.Request.Form["docx_custom_margins_left"];
                this.strDocxCustomMarginsRight = HttpContext.Request.Form["docx_custom_margins_right"];
                this.strDocxPageBreak = HttpContext.Request.Form["docx_page_break"].Count > 0;

                this.strPdfPageSize = HttpContext.Request.Form["pdf_page_size"];
                this.strPdfMargins = HttpContext.Request.Form["pdf_margins"];
                this.strPdfCustomMarginsTop = HttpContext.Request.Form["pdf_custom_margins_top"];
                this.strPdfCustomMarginsBottom = HttpContext.Request.Form["pdf_custom_margins_bottom"];
                this.strPdfCustomMarginsLeft = HttpContext.Request.Form["pdf_custom_margins_left"];
                this.strPdfCustomMarginsRight = HttpContext.Request.Form["pdf_custom_margins_right"];
                this.strPdfPageNumberTemplate = HttpContext.Request.Form["pdf_page_number_template"];
                this.strPdfPageNumberPosition = HttpContext.Request.Form["pdf_page_number_position"];
                this.strPdfDocumentProperty = HttpContext.Request.Form["pdf_document_property"];

                this.strCulture = HttpContext.Request.Form["culture"];
                this.strOldFormLanguage = HttpContext.Request.Form["old_form_culture"];

                this.strFormRemark = HttpContext.Request.Form["form_remark"];

                WebPaFormInfo FormInfo = new WebPaFormInfo();

                FormInfo._formName = strFormName;

                FormInfo._isLandscapePrint = isLandscapePrint;

                FormInfo._tableBorderColor = strTableBorderColor;

                FormInfo._tableBorderListViewColor = strTableBorderListViewColor;

                FormInfo._docxPageSize = strDocxPageSize;

                FormInfo._docxPageBreak = strDocxPageBreak;

                FormInfo._pdfMargins = strPdfMargins;

                FormInfo._pdfPageSize = strPdfPageSize;

                FormInfo._pdfPageNumberTemplate = strPdfPageNumberTemplate;

                FormInfo._pdfPageNumberPosition = strPdfPageNumberPosition;

                FormInfo._pdfDocumentProperty = strPdfDocumentProperty;

                FormInfo._culture = strCulture;

                FormInfo._formRemark = strFormRemark;

                Dictionary<string, object> attributes = new Dictionary<string, object>();

                // int.Parse throws on an empty or non-numeric margin, so one bad value skips the
                // update below and leaves the parse error in strMessage. Parsing also drops the
                // zero padding OnGet added, e.g. "0015" is stored as 15.
                attributes.Add("DocxCustomMarginsTop", int.Parse(strDocxCustomMarginsTop));

                attributes.Add("DocxCustomMarginsBottom", int.Parse(strDocxCustomMarginsBottom));

                attributes.Add("DocxCustomMarginsLeft", int.Parse(strDocxCustomMarginsLeft));

                attributes.Add("DocxCustomMarginsRight", int.Parse(strDocxCustomMarginsRight));

                attributes.Add("PdfCustomMarginsTop", int.Parse(strPdfCustomMarginsTop));

                attributes.Add("PdfCustomMarginsBottom", int.Parse(strPdfCustomMarginsBottom));

                attributes.Add("PdfCustomMarginsLeft", int.Parse(strPdfCustomMarginsLeft));

                attributes.Add("PdfCustomMarginsRight", int.Parse(strPdfCustomMarginsRight));

                FormInfo._attributes = attributes;

                // Only a positive form id reaches UpdateFormInfo; with 0 the method still goes on
                // to the culture check and the success message.
                if (intFormId > 0)
                {
                    FormInfo.UpdateFormInfo(this._commonService, intFormId);
                }

                // Runs after the update, and only when the submitted culture differs from the one
                // the form was loaded with.
                if (strOldFormLanguage != strCulture)
                {
                    this._commonService.AdapterToMsSql();
                }

                // Reached only if every step above succeeded without throwing.
                strMessage = this._stringLocalizer["MsgSaveSuccessed"].Value;
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;

                Logging jsLogging = new Logging(this._fileProviderFactory);

                jsLogging.CreateLogging(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// 格式化 (公分、cm)
        /// </summary>
        /// <returns></returns>
        public string FormatCentimeter()
        {
            // The localized "Culture" value, compared with "en-US", decides which enum member name
            // is formatted.
            string strCulture = this._stringLocalizer["Culture"];
            string[] strArray;

            if (strCulture.Equals("en-US"))
            {
                // For en-US the first declared member name of the options enum is split on
                // underscores; otherwise the name of member 公分 is used.
                strArray = Enum.GetNames(typeof(FlowEnum.PageMarginsCentimeter.options))[0].Split("_");
            }
            else
            {
                strArray = Enum.GetName(typeof(FlowEnum.PageMarginsCentimeter.options), FlowEnum.PageMarginsCentimeter.options.公分).Split("_");
            }

            // Example: a member name "a_b" gives "(a, b)". Parts after the second are dropped, and
            // a name without an underscore makes strArray[1] throw.
            return string.Concat("(", strArray[0], ", ", strArray[1], ")");
        }

        /// <summary>
        /// 格式化
        /// </summary>
        /// <param name="name"></param>
        /// <param name="nativeName"></param>
        /// <returns></returns>
        public string FormatNativeName(string name, string nativeName)
        {
            string strReturn = string.Empty;

            // Identical strings are shown once; otherwise ("Leave", "en-US") gives "Leave
            // (en-US)". The comparison is ordinal and case-sensitive, and a null name throws.
            if (name.Equals(nativeName))
            {
                strReturn = nativeName;
            }
            else
            {
                strReturn = string.Concat(name, " (", nativeName, ")");
            }

            return strReturn;
        }

        #endregion
    }
}
