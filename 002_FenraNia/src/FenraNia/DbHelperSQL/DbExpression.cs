namespace DbHelperSQL
{
    public static class DbExpression
    {
        /// <summary>The text as it goes between quotes in SQL: quotes and backslashes doubled.</summary>
        public static string DbEncodeSqlString(string strText)
        {
            return (strText ?? "").Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
