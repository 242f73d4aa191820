/*
 * Accepts a feedback comment posted for a run, with the run id bound from "id", and requires a
 * valid antiforgery token. Store sanitizes the text and inserts it into flow_run_feedback under
 * the signed-in user. HtmlSanitizer adds extra tags and attributes to the Ganss.Xss defaults,
 * sanitizes the input, then normalizes align quoting and typographic quotes.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using System.Text.RegularExpressions;
using Ganss.Xss;

namespace FenraNia.Pages.flow.list;

[ValidateAntiForgeryToken]
[Authorize]
public class postModel : PageModel
{
    private readonly IStringLocalizer<postModel> _stringLocalizer;

    public postModel(IStringLocalizer<postModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    #region 接收数据
    [BindProperty(Name = "id", SupportsGet = true)]
    public long longRunId { get; set; }
    #endregion

    #region 声明

    private long intBeginUser;
    private string strResponseScript;
    #endregion

    public string strResponse { get; set; } = String.Empty;

    public void OnPost()
    {
        // The form value strContent is converted to a string and passed to Store.
        Store(Request.Form["strContent"]);
    }

    /// <summary>Keeps the comment, made safe, as the signed-in user's on the run (the mobile run page's too).</summary>
    public void Store(string strContent)
    {
        strResponse = HtmlSanitizer(strContent);
        // The values bind in order to @0, @1 and @2. strResponse keeps the sanitized text after
        // the insert.
        SqlDb.Execute("INSERT INTO flow_run_feedback (RUN_ID, USER_ID, CONTENT) VALUES (@0, @1, @2)", longRunId, Global.strLoginUserId, strResponse);
    }

    #region HtmlSanitizer 转译html特殊字符
    public string HtmlSanitizer(string input)
    {
        var sanitizer = new Ganss.Xss.HtmlSanitizer();

        var allowedTags = new[] {
                                    "a",
                                    "abbr",
                                    "acronym",
                                    "area",
                                    "blockquote",
                                    "br",
                                    "img",
                                    "pre",
                                    "code",
                                    "font",
                                    "hr",
                                    "li",
                                    "em",
                                    "strong",
                                    "i",
                                    "center",
                                    "u",
                                    "style",
                                    "span",
                                    "div"
                                };
        // Tags are added to the library's default set rather than replacing it; attributes below
        // are added the same way.
        foreach (var tag in allowedTags)
        {
            sanitizer.AllowedTags.Add(tag);
        }

        var allowedAttributes = new[] {
                "class",
                "style",
                "color",
                "size",
                "title",
                "href",
                "src",
                "target",
                "align",
                "data-file-guid",
                     "data-attachment-name",
                     "data-attachment-id",
                    "data-flow-attachment"
                };

        foreach (var attribute in allowedAttributes)
        {
            sanitizer.AllowedAttributes.Add(attribute);
        }

        // sanitize the html
        input = sanitizer.Sanitize(input);


        // Example: align=center becomes align="center", and align="left" is left unchanged. The
        // match ignores case.
        input = Regex.Replace(input, "align=(\"?(left|right|top|bottom|middle|center|justify)\"?)", "align=\"$2\"", RegexOptions.IgnoreCase);

        // Curly apostrophes and primes become ', and curly double quotes become ", after
        // sanitizing.
        input = input.Replace("’", "'").Replace("′", "'");
        input = input.Replace("“", "\"").Replace("”", "\"");

        return input;
    }
    #endregion
}
