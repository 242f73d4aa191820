using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace FenraNia.Code
{
    /// <summary>
    /// The one data-access class: every facade that the pages call hands on to it.
    /// Plain values in args are bound in order to @0, @1, ...; a DbParameter in args is bound by its own name.
    /// Statements join the transaction that BeginTransaction opened in this flow of work, until EndTransaction.
    /// </summary>
    public static class SqlDb
    {
        public static string ConnectionString;
        static readonly AsyncLocal<MySqlTransaction> transaction = new AsyncLocal<MySqlTransaction>();

        public static MySqlConnection Open()
        {
            // Open runs keep the zero date as their end time: it is read as DateTime.MinValue.
            MySqlConnection conn = new MySqlConnection(new MySqlConnectionStringBuilder(ConnectionString) { AllowUserVariables = true, ConvertZeroDateTime = true }.ConnectionString);
            conn.Open();
            return conn;
        }

        public static void BeginTransaction()
        {
            transaction.Value = Open().BeginTransaction();
        }

        /// <summary>Ends the open transaction, keeping its changes or not; nothing when there is none.</summary>
        public static void EndTransaction(bool commit)
        {
            MySqlTransaction open = transaction.Value;
            transaction.Value = null;
            if (open == null)
                return;
            MySqlConnection conn = open.Connection;
            if (commit)
                open.Commit();
            conn.Dispose();
        }

        static T Run<T>(string sql, object[] args, Func<MySqlCommand, T> run)
        {
            MySqlTransaction open = transaction.Value;
            using MySqlConnection own = open == null ? Open() : null;
            MySqlCommand cmd = new MySqlCommand(TSql.Rewrite(sql), open?.Connection ?? own, open);
            for (int i = 0; i < args.Length; i++)
                if (args[i] is DbParameter parameter)
                    cmd.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
                else
                    cmd.Parameters.AddWithValue("@" + i, args[i] ?? DBNull.Value);
            return run(cmd);
        }

        public static DataTable Query(string sql, params object[] args)
        {
            return Run(sql, args, cmd =>
            {
                DataTable table = new DataTable();
                new MySqlDataAdapter(cmd).Fill(table);
                return table;
            });
        }

        /// <summary>The rows as lists of column values, which go to JSON (a DataTable can't).</summary>
        public static List<Dictionary<string, object>> Rows(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(row => table.Columns.Cast<DataColumn>()
                .ToDictionary(col => col.ColumnName, col => row[col] is DBNull ? null : row[col])).ToList();
        }

        public static object Scalar(string sql, params object[] args)
        {
            return Run(sql, args, cmd => cmd.ExecuteScalar());
        }

        public static int Execute(string sql, params object[] args)
        {
            return Run(sql, args, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>
        /// Runs the statements in one transaction. current_IDENT in a statement stands for the id of the INSERT
        /// before it.
        /// </summary>
        public static void ExecuteTransaction(IEnumerable<(string sql, object[] args)> statements)
        {
            BeginTransaction();
            bool done = false;
            try
            {
                long id = 0;
                foreach ((string sql, object[] args) in statements)
                {
                    long inserted = Run(sql.Replace("current_IDENT", "@current_IDENT"), [.. args, new MySqlParameter("@current_IDENT", id)], cmd =>
                    {
                        cmd.ExecuteNonQuery();
                        return cmd.LastInsertedId;
                    });
                    if (sql.TrimStart().StartsWith("INSERT", StringComparison.OrdinalIgnoreCase))
                        id = inserted;
                }
                done = true;
            }
            finally
            {
                EndTransaction(done);
            }
        }

        /// <summary>
        /// Creates the database that the connection string names and, when it has no tables, runs
        /// the db/*.sql files in name order.
        /// </summary>
        public static void CreateDatabase(string folder)
        {
            MySqlConnectionStringBuilder server = new MySqlConnectionStringBuilder(ConnectionString);
            string database = server.Database;
            server.Database = "";
            using (MySqlConnection conn = new MySqlConnection(server.ConnectionString))
            {
                conn.Open();
                new MySqlCommand("CREATE DATABASE IF NOT EXISTS `" + database + "`", conn).ExecuteNonQuery();
            }
            if (Convert.ToInt64(Scalar("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = DATABASE()")) > 0)
                return;
            using MySqlConnection db = Open();
            foreach (string file in Directory.GetFiles(folder, "*.sql").Order(StringComparer.Ordinal))
                new MySqlCommand(File.ReadAllText(file), db).ExecuteNonQuery();
        }
    }
}
