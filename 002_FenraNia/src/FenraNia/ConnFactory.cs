using System.Data;
using System.Data.Common;

namespace FenraNia
{
    public static class ConnFactory
    {
        /// <summary>An open connection of the one data-access class; closing it ends, without keeping, a transaction left open (AppHelper.BeginTransaction).</summary>
        public static DbConnection CreateConnection()
        {
            DbConnection conn = SqlDb.Open();
            conn.StateChange += (_, e) =>
            {
                if (e.CurrentState == ConnectionState.Closed)
                    SqlDb.EndTransaction(false);
            };
            return conn;
        }
    }
}
