/*
 * Reformats a fourteen-digit timestamp; surrounding spaces are trimmed, and any other form makes
 * ParseExact throw FormatException.
 */
using System.Globalization;

namespace FenraNia.Base
{
    public static class AesCipher
    {
        /// <summary>yyyyMMddHHmmss as "yyyy-MM-dd HH:mm:ss".</summary>
        public static string FormatDateTime(string strDateTime)
        {
            return DateTime.ParseExact(strDateTime.Trim(), "yyyyMMddHHmmss", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
