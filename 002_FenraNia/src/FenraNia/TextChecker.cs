using System.Text.RegularExpressions;
using Ganss.Xss;

namespace FenraNia
{
    /// <summary>
    /// Cleans text from a form: tags are removed from plain text and sanitized in HTML, and the text is cut to
    /// its longest length. Empty text gives strDefault.
    /// </summary>
    public class TextChecker
    {
        public string CheckText(string strText, bool isHtml, int intMaxLength, string strDefault)
        {
            if (string.IsNullOrWhiteSpace(strText))
                return strDefault;
            strText = isHtml ? new HtmlSanitizer().Sanitize(strText.Trim()) : Regex.Replace(strText.Trim(), "<[^>]*>", "");
            return strText.Length > intMaxLength ? strText.Substring(0, intMaxLength) : strText;
        }
    }
}
