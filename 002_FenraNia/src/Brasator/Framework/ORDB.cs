namespace Brasator.Framework
{
    /// <summary>Scalar queries; args are bound in order to @0, @1, ...</summary>
    public static class ORDB
    {
        public static long ExecuteScalarForLong(string sql, params object[] args)
        {
            return Convert.ToInt64(SqlDb.Scalar(sql, args));
        }

        public static string ExecuteScalarForString(string sql, params object[] args)
        {
            return Convert.ToString(SqlDb.Scalar(sql, args));
        }
    }
}
