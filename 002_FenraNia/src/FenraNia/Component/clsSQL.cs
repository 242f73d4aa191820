namespace FenraNia.Component
{
    /// <summary>A call of a stored procedure: its name and its arguments in order.</summary>
    public class clsSQL
    {
        public string strProcedureName;
        public List<object> ArrParameters = new List<object>();

        /// <summary>The argument list as the call writes it after the name: "@0, @1, ...".</summary>
        public string SQLParameters1()
        {
            return string.Join(", ", ArrParameters.Select((value, i) => "@" + i));
        }
    }
}
