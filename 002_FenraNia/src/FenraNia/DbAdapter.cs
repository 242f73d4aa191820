using System.Data.Common;

namespace FenraNia
{
    /// <summary>Fills a DataSet from a command of ConnFactory's connection.</summary>
    public class DbAdapter : DbDataAdapter
    {
        public DbAdapter(DbCommand cmd)
        {
            SelectCommand = cmd;
        }
    }
}
