using System.Data;
using MySqlConnector;

namespace FenraNia.Code
{
    /// <summary>
    /// The one data-access class: every facade that the pages call hands on to it.
    /// Plain values in args are bound in order to @0, @1, ...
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
                cmd.Parameters.AddWithValue("@" + i, args[i] ?? DBNull.Value);
            return cmd;
        }

        public static DataTable Query(string sql, params object[] args)
        {
            using MySqlConnection conn = Open();
            return Query(conn, sql, args);
        }

        public static object Scalar(string sql, params object[] args)
        {
            using MySqlConnection conn = Open();
            return Scalar(conn, sql, args);
        }

        public static int Execute(string sql, params object[] args)
        {
            using MySqlConnection conn = Open();
            return Execute(conn, sql, args);
        }

        /// <summary>Query, Scalar and Execute on an open connection of the caller's, inside its transaction.</summary>
        public static DataTable Query(MySqlConnection conn, string sql, params object[] args)
        {
            DataTable table = new DataTable();
            new MySqlDataAdapter(Command(conn, sql, args)).Fill(table);
            return table;
        }

        public static object Scalar(MySqlConnection conn, string sql, params object[] args)
        {
            return Command(conn, sql, args).ExecuteScalar();
        }

        public static int Execute(MySqlConnection conn, string sql, params object[] args)
        {
            return Command(conn, sql, args).ExecuteNonQuery();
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
