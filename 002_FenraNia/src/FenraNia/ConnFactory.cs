using System.Data.Common;

namespace FenraNia
{
    public static class ConnFactory
    {
        /// <summary>An open connection of the one data-access class.</summary>
        public static DbConnection CreateConnection()
        {
            return SqlDb.Open();
        }
    }
}
