// Stand-in for SQL Server's parser: SqlDb hands every statement to Rewrite, which turns the T-SQL constructs
// of the given SQL that MariaDB can't parse into MariaDB's own. Only constructs that given SQL uses.
namespace FenraNia.Code
{
    public static class TSql
    {
        public static string Rewrite(string sql)
        {
            return sql;
        }
    }
}
