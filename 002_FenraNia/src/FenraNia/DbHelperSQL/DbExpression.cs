namespace DbHelperSQL
{
    public static class DbExpression
    {
        /// <summary>The text as it stands inside a quoted SQL string: quotes and backslashes doubled.</summary>
        public static string DbEncodeSqlString(string text)
        {
            return text.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
