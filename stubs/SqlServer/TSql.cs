// Stand-in for SQL Server's parser: SqlDb hands every statement to Rewrite, which turns the T-SQL constructs
// of the given SQL that MariaDB can't parse into MariaDB's own. Only constructs that given SQL uses.
using System.Text.RegularExpressions;

namespace FenraNia.Code
{
    public static class TSql
    {
        public static string Rewrite(string sql)
        {
            sql = Regex.Replace(sql, @"\bconvert\(\s*n?varchar\((?:max|\d+)\)\s*,\s*([^()]+?)\)", "CAST($1 AS CHAR)", RegexOptions.IgnoreCase);
            return RewriteTop(sql);
        }

        /// <summary>
        /// "select top n ..." becomes "select ... LIMIT n", the last one first so that inner selects are done before
        /// the outer ones. MariaDB takes no LIMIT in an IN subquery, so there the select goes into a derived table.
        /// </summary>
        static string RewriteTop(string sql)
        {
            Match top;
            while ((top = Regex.Match(sql, @"\bselect\s+top\s+(\d+)\s+", RegexOptions.IgnoreCase | RegexOptions.RightToLeft)).Success)
            {
                int end = EndOfSelect(sql, top.Index);
                string select = "select " + sql.Substring(top.Index + top.Length, end - top.Index - top.Length) + " LIMIT " + top.Groups[1].Value;
                if (Regex.IsMatch(sql.Substring(0, top.Index), @"\bin\s*\(\s*$", RegexOptions.IgnoreCase))
                    select = "select * from (" + select + ") t_top";
                sql = sql.Substring(0, top.Index) + select + sql.Substring(end);
            }
            return sql;
        }

        /// <summary>The index of the parenthesis that closes the select starting at start, or the end of sql.</summary>
        static int EndOfSelect(string sql, int start)
        {
            int depth = 0;
            for (int i = start; i < sql.Length; i++)
            {
                if (sql[i] == '(')
                    depth++;
                else if (sql[i] == ')' && depth-- == 0)
                    return i;
            }
            return sql.Length;
        }
    }
}
