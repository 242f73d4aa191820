namespace FenraNia.Code
{
    /// <summary>The site data that Global.GetData gives.</summary>
    public enum StdData
    {
        /// <summary>The name of the database.</summary>
        var_db_schema
    }
}
