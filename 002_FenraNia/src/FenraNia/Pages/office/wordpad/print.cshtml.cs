/*
 * Exports a stored wordpad document as a PDF or a DOCX file. LoadDocument reads the title and the
 * HTML-decoded content from OaWord by id. Both export handlers first ask for a site token built
 * from an AES-encrypted {"id":n} payload and return the page with a message if none comes back.
 * They then wrap the content with the title in a body, rename page-break markers through
 * HtmlPageBreak, and rewrite the markup by ordered string replacements. OnGetPdf renders through
 * the injected converter; OnGetDocx embeds the HTML as an altChunk in a new Word package. Each
 * handler writes its file under Attachments with a name built from the document id and redirects
 * the browser to it.
 */
using System.Data;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using AngleSharp.Io;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.WkHtmlToPdf.Contracts;
using Brasator.WkHtmlToPdf.Declaration;

namespace FenraNia.Pages.office.wordpad;

[Authorize]
public class printModel : PageModel {
    /// <summary>
    /// HTML-to-PDF converter supplied through dependency injection and used only by OnGetPdf.
    /// </summary>
    private readonly Brasator.WkHtmlToPdf.Contracts.IConverter _converter;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IStringLocalizer<printModel> _stringLocalizer;

    private int _userNumber;

    private string _tokenJson;

    private string _encryptedToken;

    public bool isPrintPDF;

    public string strMessage;

    [BindProperty(Name = "id", SupportsGet = true)]
    public int intWordId { get; set; }

    [BindProperty]
    public string strTitle { get; set; }

    [BindProperty]
    public string strWordContent { get; set; }

    public printModel(IHttpClientFactory httpClientFactory, IStringLocalizer<printModel> stringLocalizer,
                      IConverter converter) {
        _stringLocalizer = stringLocalizer;
        _converter = converter;
        _httpClientFactory = httpClientFactory;
    }

    public void OnGet() { this.LoadDocument(); }

    //读取文档（内容以 HTML 编码保存）
    private void LoadDocument() {
        // Both reads are parameterised with the id; a missing row or DBNull becomes "" through
        // Convert.ToString.
        this.strTitle = Convert.ToString(SqlDb.Scalar("SELECT OaSubject FROM OaWord WHERE OaId = @0", this.intWordId));
        // The content is decoded here because the rest of the export works on real markup, not
        // entity-encoded text.
        this.strWordContent = System.Net.WebUtility.HtmlDecode(Convert.ToString(SqlDb.Scalar("SELECT OaContent FROM OaWord WHERE OaId = @0", this.intWordId)));
    }

    public ActionResult OnGetPdf() {
        // The token payload is a small JSON object: document 12 gives {"id":12}.
        this._tokenJson = "{\"id\":" + this.intWordId.ToString() + "}";
        this._encryptedToken = new Brasator.Utility.SecurityHelper().AesEncrypt(this._tokenJson); //先AES加密
        string isToken = new Brasator.Utility.ToolHelper().GetSiteToken(this._encryptedToken); //生成token
        // A null or empty token ends the export: Page() re-renders with the localized message, and
        // no file is written.
        if(isToken == null || isToken == "") {
            this.strMessage = _stringLocalizer["message033"];

            return this.Page();
        }
        this.LoadDocument();
        var rootDirectory = PaiUrlHelper.ContentRoot; //部分内容 
        var uri = PaiUrlHelper.GetHostURL(); //部分样式文件路径
        var htmlCode = "<html><head>";
        htmlCode += "<body lang=\"EN-US\" style='font-size:10.5pt;font-family:SimSun;margin-top:0px;margin-bottom:0px;margin-left:0px;margin-right:0px'>";
        htmlCode += @"<div style ='text-align:center;font-size:15px;font-weight:bold;padding-bottom:10px'>" +
                    this.strTitle + "</div>";
        //处理分页
        var strEditorValue = this.strWordContent;
        // Markers carrying an HtmlPageBreak attribute are renamed to WORD_PageBreak so the
        // replacements below match them.
        strEditorValue = this.HtmlPageBreak(strEditorValue);
        htmlCode += strEditorValue;
        htmlCode += "</body>";
        // String.Replace here is ordinal and case-sensitive, so the meta tag and the
        // .WORD_PageBreak style are inserted only where an uppercase <HEAD> occurs.
        htmlCode = htmlCode.Replace(
            "<HEAD>",
            "<META http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"><HEAD><style type=\"text/css\">.WORD_PageBreak {page-break-after:always;}</style>");

        // One configured company name gets block-level breaks with a non-breaking-space paragraph;
        // every other name gets plain empty break paragraphs.
        switch(PaiVariable.VarCnf.CompanyName) {
        case "演示客户集团":
            // Every occurrence of the class name gets an inline style by closing the class
            // attribute early: class="WORD_PageBreak" becomes class="WORD_PageBreak"
            // style="clear:both;display:block;page-break-after:always;".
            htmlCode = htmlCode.Replace(
                "WORD_PageBreak",
                "WORD_PageBreak\" style=\"clear:both;display:block;page-break-after:always;");
            htmlCode = htmlCode.Replace(
                "<div>&nbsp;</div><div class=\"WORD_PageBreak\"></div>",
                "<p class=\"WORD_PageBreak\" style=\"page-break-after:always\"><span style=\"font-size:10pt\">&nbsp;</span></p>");
            break;
        default:
            // A blank div followed by an empty break div collapses into a single paragraph with
            // page-break-after:always, so the blank line does not become an extra empty page.
            htmlCode = htmlCode.Replace(
                "<div>&nbsp;</div><div class=\"WORD_PageBreak\"></div>",
                "<p class=\"WORD_PageBreak\" style=\"page-break-after:always\"></p>");
            break;
        }

        // Break divs and bare break paragraphs left over from the switch get the same inline
        // page-break-after:always style.
        htmlCode = htmlCode.Replace("<div class=\"WORD_PageBreak\"></div>",
                                    "<p class=\"WORD_PageBreak\" style=\"page-break-after:always\"></p>");
        htmlCode = htmlCode.Replace("<p class=\"WORD_PageBreak\"></p>",
                                    "<p class=\"WORD_PageBreak\" style=\"page-break-after:always\"></p>");
        // The converter is given the HTML as a string, so root-relative references are made
        // absolute with the host URL; for example, url(/Attachments/a.png) becomes
        // url(<host>/Attachments/a.png).
        htmlCode = htmlCode.Replace("(/Attachments/", "(" + uri + "/Attachments/");
        htmlCode = htmlCode.Replace("&(\"/MyContent/", "&(\"" + uri + "/MyContent/");
        htmlCode = htmlCode.Replace("=\"/MyContent/", "=\"" + uri + "/MyContent/");
        htmlCode = htmlCode.Replace("url('/MyContent/", "url('" + uri + "/MyContent/");
        htmlCode = htmlCode.Replace("/Ueditor/net/Ueditor/Controller.ashx", uri + "/Ueditor/net/Ueditor/Controller.ashx");
        // Empty script anchors are removed, and text inputs are rewritten as disabled with an
        // empty value attribute.
        htmlCode = htmlCode.Replace("<a href=\"javascript:void(0);\"></a>", "");
        htmlCode = htmlCode.Replace("<input type=\"text\"", "<input disabled=\"disabled\" value=\"\" type =\"text\"");

        // The output path is fixed per document, so document 12 always writes
        // Attachments/12_print.pdf under the content root and replaces the previous export.
        var pdfFileName = rootDirectory + "/Attachments/" + this.intWordId + "_print.pdf";
        // Portrait page, the document title as the PDF title, UTF-8 decoding and image loading,
        // which the absolute URLs above depend on.
        var doc = new HtmlToPdfDocument {
                                            GlobalSettings = { Orientation = Orientation.Portrait, DocumentTitle = this.strTitle },
                                            Objects = {
                                                          new ObjectSettings {
                                                                                 HtmlContent = htmlCode,
                                                                                 WebSettings =
            { DefaultEncoding = "utf-8",
              LoadImages = true
            }
                                                                             }
                                                      }
                                        };
        // The conversion runs synchronously and returns the whole PDF as a byte array.
        var bytes = this._converter.Convert(doc);
        FileHelper.WriteFile(pdfFileName, bytes);
        // The redirect path mirrors the file path written above, relative to the content root.
        return new RedirectResult("/Attachments/" + this.intWordId + "_print.pdf");
    }

    //输出Docx
    public ActionResult OnGetDocx() {
        this._tokenJson = "{\"id\":" + this.intWordId.ToString() + "}";
        this._encryptedToken = new Brasator.Utility.SecurityHelper().AesEncrypt(this._tokenJson); //先AES加密
        string isToken = new Brasator.Utility.ToolHelper().GetSiteToken(this._encryptedToken); //生成token
        if(isToken == null || isToken == "") {
            this.strMessage = _stringLocalizer["message033"];

            return this.Page();
        }
        this.LoadDocument();
        var rootDirectory = PaiUrlHelper.ContentRoot; //部分内容 
        var uri = PaiUrlHelper.GetHostURL(); //部分样式文件路径
        var htmlCode = "<html><head>";
        htmlCode +=
            "<body lang=\"EN-US\" style='font-size:10.5pt;font-family:SimSun;margin-top:0px;margin-bottom:0px;margin-left:0px;margin-right:0px'>";
        htmlCode += @"<div style ='text-align:center;font-size:15px;font-weight:bold;padding-bottom:10px'>" +
                    this.strTitle + "</div>";
        var strEditorValue = this.strWordContent;
        //处理分页
        strEditorValue = this.HtmlPageBreak(strEditorValue);
        htmlCode += strEditorValue;
        htmlCode += "</body>";
        // Empty break paragraphs in the exact forms below are turned into <br
        // class="WORD_PageBreak"> for the Word output.
        htmlCode = htmlCode.Replace("<p class=\"WORD_PageBreak\"></p>", "<br class=\"WORD_PageBreak\">");
        htmlCode =
            htmlCode.Replace(
                "<p class='WORD_PageBreak' style='page-break-after:always; padding: 0px; margin: 0px'><span style=\"font-size:10.5pt;white-space:pre-wrap;\"></span></p>",
                "<br class=\"WORD_PageBreak\">");
        htmlCode =
            htmlCode.Replace(
                "<p style=\"page-break-after; padding: 0px; margin: 0px\" class=\"WORD_PageBreak\"><span style=\"font-size:10.5pt;white-space:pre-wrap;\"></span></p>",
                "<br class=\"WORD_PageBreak\">");
        // Spans that only hold a non-breaking space are reduced to a bare &nbsp;, with both
        // attribute orders handled.
        htmlCode = htmlCode.Replace("<span wry_nbsp_hook=\"\" id=\"wry_nbsp_hook\">&nbsp;</span>", "&nbsp;");
        htmlCode = htmlCode.Replace("<span id=\"wry_nbsp_hook\" wry_nbsp_hook=\"\">&nbsp;</span>", "&nbsp;");
        htmlCode = htmlCode.Replace("(/Attachments/", "(" + uri + "/Attachments/");
        htmlCode = htmlCode.Replace("&(\"/MyContent/", "&(\"" + uri + "/MyContent/");
        htmlCode = htmlCode.Replace("=\"/MyContent/", "=\"" + uri + "/MyContent/");
        htmlCode = htmlCode.Replace("url('/MyContent/", "url('" + uri + "/MyContent/");
        htmlCode = htmlCode.Replace("/Ueditor/net/Ueditor/Controller.ashx", uri + "/Ueditor/net/Ueditor/Controller.ashx");
        htmlCode = htmlCode.Replace("<a href=\"javascript:void(0);\"></a>", "");
        htmlCode = htmlCode.Replace("<input type=\"text\"", "<input disabled=\"disabled\" value=\"\" type =\"text\"");

        // These comparisons ignore case; an empty paragraph holding only <br> in any of these
        // three style orders becomes a single <br />.
        htmlCode = htmlCode.Replace("<p style=\"padding: 0px; margin: 0px;\"><br></p>", "<br />",
                                    StringComparison.CurrentCultureIgnoreCase);
        htmlCode = htmlCode.Replace("<p style=\"padding: 0px; margin: 0px; white-space: pre-wrap;\"><br></p>", "<br />",
                                    StringComparison.CurrentCultureIgnoreCase);
        htmlCode = htmlCode.Replace("<p style=\"white-space: pre-wrap; padding: 0px; margin: 0px;\"><br></p>", "<br />",
                                    StringComparison.CurrentCultureIgnoreCase);
        // A plain pre is declared ahead of pre-wrap, so a reader that ignores pre-wrap still keeps
        // whitespace, while one that supports it uses pre-wrap.
        htmlCode = htmlCode.Replace("white-space:pre-wrap;", "white-space:pre;white-space:pre-wrap;");
        // These patterns already contain the doubled white-space text written by the line above,
        // so they must stay after it. Each one removes a red label paragraph.
        htmlCode =
            htmlCode.Replace(
                "<p<span style=\"font-size:10.5pt;color:#FF0000;white-space:pre;white-space:pre-wrap;\">脚注内容：</span></p>",
                "");
        htmlCode =
            htmlCode.Replace(
                "<p<span style=\"font-size:10.5pt;color:#FF0000;white-space:pre;white-space:pre-wrap;\">批注内容：</span></p>",
                "");
        // White circled markers one to seven at the start of a blockquote become red and
        // bracketed; any marker beyond the seventh is left as it is.
        htmlCode = htmlCode.Replace("<blockquote><p><span style=\"font-size: 9pt;color:White;\">①</span>",
                                    "<blockquote><p><span style=\"font-size: 9pt;color:red;\">[①]</span>");
        htmlCode = htmlCode.Replace("<blockquote><p><span style=\"font-size: 9pt;color:White;\">②</span>",
                                    "<blockquote><p><span style=\"font-size: 9pt;color:red;\">[②]</span>");
        htmlCode = htmlCode.Replace("<blockquote><p><span style=\"font-size: 9pt;color:White;\">③</span>",
                                    "<blockquote><p><span style=\"font-size: 9pt;color:red;\">[③]</span>");
        htmlCode = htmlCode.Replace("<blockquote><p><span style=\"font-size: 9pt;color:White;\">④</span>",
                                    "<blockquote><p><span style=\"font-size: 9pt;color:red;\">[④]</span>");
        htmlCode = htmlCode.Replace("<blockquote><p><span style=\"font-size: 9pt;color:White;\">⑤</span>",
                                    "<blockquote><p><span style=\"font-size: 9pt;color:red;\">[⑤]</span>");
        htmlCode = htmlCode.Replace("<blockquote><p><span style=\"font-size: 9pt;color:White;\">⑥</span>",
                                    "<blockquote><p><span style=\"font-size: 9pt;color:red;\">[⑥]</span>");
        htmlCode = htmlCode.Replace("<blockquote><p><span style=\"font-size: 9pt;color:White;\">⑦</span>",
                                    "<blockquote><p><span style=\"font-size: 9pt;color:red;\">[⑦]</span>");

        var glo = new Global();
        var siteData = new
                  {
                      strSchemaDatabase = glo.GetData(StdData.var_db_schema),
                      strUserNumber = this._userNumber.ToString()
                  };
        // A fixed name per document: id 12 gives Attachments/12_html.docx, which is overwritten on
        // each export.
        var docxFileName = rootDirectory + "/Attachments/" + this.intWordId + "_html.docx";
        //删除文件
        FileHelper.WriteFile(docxFileName, "");
        // The package is built in memory and its bytes are read only after the using block ends,
        // because WordprocessingDocument finishes writing the package when it is disposed.
        MemoryStream ms = new();
        using(var wordDocument = WordprocessingDocument.Create(
                  ms, DocumentFormat.OpenXml.WordprocessingDocumentType.Document)) {
            // Add a main document part. 
            var mainPart = wordDocument.AddMainDocumentPart();
            mainPart.Document = new DocumentFormat.OpenXml.Wordprocessing.Document(new Body());

            // A next-page section type is appended to the body before the altChunk.
            var section = new SectionProperties();
            section.Append(new SectionType { Val = SectionMarkValues.NextPage });
            mainPart.Document.Body.Append(section);

            // The HTML goes into an alternative-format import part; Word converts that content
            // into document text when it opens the file.
            AlternativeFormatImportPart formatPart =
                mainPart.AddAlternativeFormatImportPart(AlternativeFormatImportPartType.Html);
            FileHelper.FeedHtml(formatPart, htmlCode);
            // The relationship id ties the altChunk element in the body to the HTML part.
            string altPartId = mainPart.GetIdOfPart(formatPart);
            AltChunk altChunk = new() { Id = altPartId };
            mainPart.Document.Body.Append(altChunk);

            mainPart.Document.Save();
        }

        var bytes = ms.ToArray();
        // Replaces the empty file written earlier with the finished package.
        System.IO.File.WriteAllBytes(docxFileName, bytes);
        return new RedirectResult("/Attachments/" + this.intWordId + "_html.docx");
    }

    /// <summary>
    /// Parses the markup only to test whether any element carries a DocxPageBreak attribute. If one
    /// does, every occurrence of that text in the string is renamed, not only the attributes;
    /// otherwise the input is returned unchanged.
    /// </summary>
    public string DocxPageBreak(string htmlCode) {
        var config = Configuration.Default;
        // .Result blocks the request thread until the in-memory document has been parsed.
        var document = BrowsingContext.New(config).OpenAsync(req => req.Content(htmlCode)).Result;
        if(document.All.Any(m => m.HasAttribute("DocxPageBreak"))) {
            htmlCode = htmlCode.Replace("DocxPageBreak", "WORD_PageBreak");
        }

        return htmlCode;
    }

    /// <summary>
    /// Same check as DocxPageBreak for the HtmlPageBreak attribute; OnGetPdf and OnGetDocx both run
    /// their content through this method before rewriting it.
    /// </summary>
    public string HtmlPageBreak(string htmlCode) {
        var config = Configuration.Default;
        var document = BrowsingContext.New(config).OpenAsync(req => req.Content(htmlCode)).Result;
        if(document.All.Any(m => m.HasAttribute("HtmlPageBreak"))) {
            htmlCode = htmlCode.Replace("HtmlPageBreak", "WORD_PageBreak");
        }

        return htmlCode;
    }
}
