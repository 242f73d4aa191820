namespace FenraNia.Component
{
    /// <summary>Cleans text that a form gives before it is stored or put in a URL.</summary>
    public static class clsSysSecurity
    {
        public static string CleanString(string strText)
        {
            return (strText ?? "").Trim();
        }

        public static string ShrinkString(string strText, int intLength)
        {
            return strText.Length > intLength ? strText.Substring(0, intLength) : strText;
        }

        /// <summary>The text as a LIKE pattern matches it literally.</summary>
        public static string EscapeSqlLike(string strText)
        {
            return strText.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
        }

        /// <summary>Each line break as one "\r".</summary>
        public static string BreakLine2R(string strText)
        {
            return strText.Replace("\r\n", "\r").Replace("\n", "\r");
        }
    }
}
