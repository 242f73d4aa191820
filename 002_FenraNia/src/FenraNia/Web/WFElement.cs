using System.Globalization;

namespace FenraNia.Web
{
    public static class WFElement
    {
        /// <summary>The culture's short date pattern in the form of the client's date library (MM/DD/YYYY).</summary>
        public static string MomentShortDatePattern(string strCultureName)
        {
            return CultureInfo.GetCultureInfo(strCultureName).DateTimeFormat.ShortDatePattern.ToUpperInvariant();
        }
    }
}
