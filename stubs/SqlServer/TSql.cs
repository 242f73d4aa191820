// Stand-in for SQL Server's parser: SqlDb hands every statement to Rewrite, which turns the T-SQL constructs
// of the given SQL that MariaDB can't parse into MariaDB's own. Only constructs that given SQL uses.
using System.Text.RegularExpressions;

namespace FenraNia.Code
{
    public static class TSql
    {
        public static string Rewrite(string sql)
        {
            // Convert(x,AnsiString): x as text
            return Regex.Replace(sql, @"\bconvert\(([^(),]+),\s*AnsiString\s*\)", "CONVERT($1, CHAR)", RegexOptions.IgnoreCase);
        }
    }
}
