namespace DbHelperSQL
{
    public static class DbExpression
    {
        /// <summary>The text as it goes between quotes in SQL.</summary>
        public static string DbEncodeSqlString(string strText)
        {
            return (strText ?? "").Replace("'", "''");
        }
    }
}
