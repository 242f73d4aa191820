using System.Text;
using System.Text.RegularExpressions;

// Stand-in for SQL Server's parser: SqlDb hands every statement to Rewrite, which turns the T-SQL constructs
// of the given SQL that MariaDB can't parse into MariaDB's own. Only constructs that given SQL uses.
namespace FenraNia.Code
{
    public static class TSql
    {
        /// <summary>
        /// The table-valued functions, each as the derived table it stands for; {0}, {1}, ... are its arguments as
        /// written in the call. HelpA000026(box, function, where, read state, -): the signed-in user's reports of a box
        /// (0 received, 1 sent) that have the function and match the where text; read state 0 all, 1 read, 2 unread.
        /// </summary>
        static readonly Dictionary<string, string> Functions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["HelpA000026"] = "(SELECT COUNT(*) OVER () AS TotalCount, F.* FROM HelpA000026 F WHERE OKStateCount = '{0}' AND OKFunction = '{1}' {2} AND ({3} = 0 OR OKReadFlag = 2 - {3}))"
        };

        public static string Rewrite(string sql)
        {
            return string.Join(";", Split(sql, ';').Select(Statement));
        }

        static string Statement(string sql)
        {
            // name @0, @1: a batch of one procedure call without EXEC, as T-SQL runs it
            Match procedure = Regex.Match(sql, @"^\s*(?:EXEC(?:UTE)?\s+)?(\w+)\s+(@\w+(?:\s*,\s*@\w+)*)\s*$", RegexOptions.IgnoreCase);
            if (procedure.Success && !Regex.IsMatch(procedure.Groups[1].Value, "^(SELECT|SET|DO|CALL)$", RegexOptions.IgnoreCase))
                return "CALL " + procedure.Groups[1].Value + "(" + procedure.Groups[2].Value + ")";
            sql = Regex.Replace(sql, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bisnull\(", "IFNULL(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bconvert\(\s*n?varchar\((?:\d+|max)\)\s*,\s*([^()]+?)\)", "CAST($1 AS CHAR)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bcast\(([^()]+?)\s+as\s+n?varchar\)", "CAST($1 AS CHAR)", RegexOptions.IgnoreCase);
            // Convert(x,AnsiString): x as text
            sql = Regex.Replace(sql, @"\bconvert\(([^(),]+),\s*AnsiString\s*\)", "CONVERT($1, CHAR)", RegexOptions.IgnoreCase);
            // SELECT ROW_NUMBER() OVER(...) AS n,* : the star must come first
            sql = Regex.Replace(sql, @"\bselect\s+(ROW_NUMBER\(\)\s*OVER\s*\((?:[^()]|\([^()]*\))*\)\s+AS\s+\w+)\s*,\s*\*", "SELECT *, $1", RegexOptions.IgnoreCase);
            sql = RewriteTop(sql);
            // UPDATE t SET ... FROM tables WHERE ... : MariaDB names the tables after UPDATE (not a FROM inside a function,
            // such as TRIM's, nor a subquery's after the WHERE)
            Match update = Regex.Match(sql, @"^\s*update\s+(\w+)\s+set\s+((?:(?!\bwhere\b).)+?)\s*\bfrom\s+(.+?)\s+where\s+(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (update.Success && update.Groups[2].Value.Count(c => c == '(') == update.Groups[2].Value.Count(c => c == ')'))
            {
                string tables = update.Groups[3].Value;
                if (!Regex.IsMatch(tables, @"\b" + update.Groups[1].Value + @"\b"))
                    tables = update.Groups[1].Value + ", " + tables;
                sql = "UPDATE " + tables + " SET " + string.Join(", ", Split(update.Groups[2].Value, ',').Select(Concat)) + " WHERE " + update.Groups[4].Value;
            }
            // UPDATE t SET ... WHERE ...: the same joins of text
            else if ((update = Regex.Match(sql, @"^(\s*update\s+\w+\s+set\s+)(.+?)(\s+where\s+.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
                sql = update.Groups[1].Value + string.Join(",", Split(update.Groups[2].Value, ',').Select(Concat)) + update.Groups[3].Value;
            foreach (KeyValuePair<string, string> function in Functions)
            {
                Match call = Regex.Match(sql, @"\b" + function.Key + @"\s*\(", RegexOptions.IgnoreCase);
                if (!call.Success)
                    continue;
                int end = call.Index + call.Length + Split(sql.Substring(call.Index + call.Length), ')')[0].Length;
                string[] args = Split(sql.Substring(call.Index + call.Length, end - call.Index - call.Length), ',').Select(arg => arg.Trim()).ToArray();
                sql = sql.Substring(0, call.Index) + string.Format(function.Value, args) + " " + function.Key + sql.Substring(end + 1);
            }
            return sql;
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
                string select = "SELECT " + sql.Substring(top.Index + top.Length, end - top.Index - top.Length).TrimEnd() + " LIMIT " + top.Groups[1].Value;
                if (Regex.IsMatch(sql.Substring(0, top.Index), @"\bin\s*\(\s*$", RegexOptions.IgnoreCase))
                    select = "SELECT * FROM (" + select + ") t_top";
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

        /// <summary>col = a + 'text' + b: text joined with + becomes CONCAT(a, 'text', b).</summary>
        static string Concat(string assignment)
        {
            int equals = assignment.IndexOf('=');
            string[] parts = Split(assignment.Substring(equals + 1), '+');
            if (parts.Length < 2 || !parts.Any(part => Regex.IsMatch(part, @"^\s*N?'")))
                return assignment;
            return assignment.Substring(0, equals + 1) + " CONCAT(" + string.Join(",", parts) + ")";
        }

        /// <summary>Splits at each separator outside quotes and parentheses; the text after the last one is kept too.</summary>
        static string[] Split(string text, char separator)
        {
            List<string> parts = new List<string>();
            StringBuilder part = new StringBuilder();
            bool quoted = false;
            int depth = 0;
            foreach (char c in text)
            {
                if (c == '\'')
                    quoted = !quoted;
                else if (!quoted && c == '(')
                    depth++;
                else if (!quoted && c == ')' && depth > 0)
                    depth--;
                else if (!quoted && depth == 0 && c == separator)
                {
                    parts.Add(part.ToString());
                    part.Clear();
                    continue;
                }
                part.Append(c);
            }
            parts.Add(part.ToString());
            return parts.ToArray();
        }
    }
}
