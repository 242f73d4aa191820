namespace FenraNia.Base
{
    public static class Conversion
    {
        /// <summary>The whole number that text starts with, 0 when none.</summary>
        public static long Val(string strText)
        {
            return long.TryParse(new string((strText ?? "").Trim().TakeWhile(char.IsDigit).ToArray()), out long intValue) ? intValue : 0;
        }

        public static string Str(object value)
        {
            return Convert.ToString(value);
        }
    }
}
