using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace FenraNia.Code
{
    /// <summary>
    /// The one data-access class: every facade that the pages call hands on to it.
    /// Plain values in args are bound in order to @0, @1, ...; a DbParameter in args is bound by its own name.
    /// </summary>
    public static class SqlDb
    {
        public static string ConnectionString;

        public static MySqlConnection Open()
        {
            MySqlConnection conn = new MySqlConnection(ConnectionString);
            conn.Open();
            return conn;
        }

        static MySqlCommand Command(MySqlConnection conn, string sql, object[] args)
        {
            MySqlCommand cmd = new MySqlCommand(TSql.Rewrite(sql), conn);
            for (int i = 0; i < args.Length; i++)
                if (args[i] is DbParameter p)
                    cmd.Parameters.AddWithValue(p.ParameterName, p.Value ?? DBNull.Value);
                else
                    cmd.Parameters.AddWithValue("@" + i, args[i] ?? DBNull.Value);
            return cmd;
        }

        public static DataTable Query(string sql, params object[] args)
        {
            using MySqlConnection conn = Open();
            DataTable table = new DataTable();
            new MySqlDataAdapter(Command(conn, sql, args)).Fill(table);
            return table;
        }

        /// <summary>The rows as lists of column values, which go to JSON (a DataTable can't).</summary>
        public static List<Dictionary<string, object>> Rows(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(row => table.Columns.Cast<DataColumn>()
                .ToDictionary(col => col.ColumnName, col => row[col] is DBNull ? null : row[col])).ToList();
        }

        public static object Scalar(string sql, params object[] args)
        {
            using MySqlConnection conn = Open();
            return Command(conn, sql, args).ExecuteScalar();
        }

        public static int Execute(string sql, params object[] args)
        {
            using MySqlConnection conn = Open();
            return Command(conn, sql, args).ExecuteNonQuery();
        }

        /// <summary>
        /// Runs the statements in one transaction. current_IDENT in a statement stands for the id of the INSERT
        /// before it.
        /// </summary>
        public static void ExecuteTransaction(IEnumerable<(string sql, object[] args)> statements)
        {
            using MySqlConnection conn = Open();
            using MySqlTransaction transaction = conn.BeginTransaction();
            long id = 0;
            foreach ((string sql, object[] args) in statements)
            {
                MySqlCommand cmd = Command(conn, sql.Replace("current_IDENT", "@current_IDENT"), args);
                cmd.Transaction = transaction;
                cmd.Parameters.AddWithValue("@current_IDENT", id);
                cmd.ExecuteNonQuery();
                if (sql.TrimStart().StartsWith("INSERT", StringComparison.OrdinalIgnoreCase))
                    id = cmd.LastInsertedId;
            }
            transaction.Commit();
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
            foreach (string file in Directory.GetFiles(folder, "*.sql").Order())
                new MySqlCommand(File.ReadAllText(file), db).ExecuteNonQuery();
        }
    }
}
