using System.Text;

namespace FenraNia.Code
{
    /// <summary>Links to the pages of a list: the address template has "{0}" where the page number goes.</summary>
    public class Pager
    {
        public enum enumType { Page4 }

        public static Pager CreateDefault()
        {
            return new Pager();
        }

        /// <summary>Page4: the first, previous, next and last page links around the current page's number.</summary>
        public string GetPagerHtml(long intPage, long intPageCount, string strUrl, enumType type)
        {
            intPage = Math.Clamp(intPage, 1, Math.Max(intPageCount, 1));
            StringBuilder sb = new StringBuilder();
            Link(sb, 1, "|&lt;", intPage > 1, strUrl);
            Link(sb, intPage - 1, "&lt;", intPage > 1, strUrl);
            sb.Append("<b>" + intPage + "</b> / " + Math.Max(intPageCount, 1) + " ");
            Link(sb, intPage + 1, "&gt;", intPage < intPageCount, strUrl);
            Link(sb, intPageCount, "&gt;|", intPage < intPageCount, strUrl);
            return sb.ToString();
        }

        static void Link(StringBuilder sb, long intPage, string strText, bool isActive, string strUrl)
        {
            sb.Append(isActive ? "<a href=\"" + string.Format(strUrl, intPage) + "\">" + strText + "</a> " : strText + " ");
        }
    }
}
