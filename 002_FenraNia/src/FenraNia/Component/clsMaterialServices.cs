using System.Data;

namespace FenraNia.Component
{
    /// <summary>The material classes that pages are opened for (db/gallery.sql).</summary>
    public class clsMaterialServices
    {
        public DataTable GetMaterialClass(string strMaterialCode, string strMaterialClass)
        {
            return SqlDb.Query("SELECT * FROM materialClass WHERE MaterialCode = @0 AND MaterialClass = @1", strMaterialCode, strMaterialClass);
        }
    }
}
