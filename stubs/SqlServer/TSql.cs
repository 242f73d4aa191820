// Stand-in for SQL Server's parser: SqlDb hands every statement to Rewrite, which turns the T-SQL constructs
// of the given SQL that MariaDB can't parse into MariaDB's own. Only constructs that given SQL uses.
using System.Text.RegularExpressions;

namespace FenraNia.Code
{
    public static class TSql
    {
        public static string Rewrite(string sql)
        {
            sql = Concat(sql);
            return sql;
        }

        // SUBSTRING(...)+'text': T-SQL joins text with +.
        static string Concat(string sql) =>
            Regex.Replace(sql, @"(SUBSTRING\((?>[^()]+|\((?<d>)|\)(?<-d>))*(?(d)(?!))\))\s*\+\s*('(?:[^']|'')*')", "CONCAT($1, $2)", RegexOptions.IgnoreCase);
    }
}
