/*
 * Runs the given SQL text through SqlDb.Query and returns the resulting table.
 */
using System.Data;
using FenraNia.Code;

namespace FenraNia.Base
{
    public class Access
    {
        public DataTable GetDataTable(string strSql)
        {
            return SqlDb.Query(strSql);
        }
    }
}
