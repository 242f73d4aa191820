using System.Globalization;

namespace FenraNia.Code
{
    /// <summary>Site parameters: the client's culture.</summary>
    public static class SysPara
    {
        public static ParaClient GetClientPara()
        {
            return new ParaClient { strDefaultCulture = CultureInfo.CurrentUICulture.Name };
        }

        /// <summary>The office setting strName, "" when it is not set.</summary>
        public static string GetOfficeConfigParaElement(string strName)
        {
            return Convert.ToString(SqlDb.Scalar("SELECT value FROM office_config WHERE name = @0", strName));
        }

        public static void SetOfficeConfigParaElement(string strName, string strValue)
        {
            SqlDb.Execute("REPLACE INTO office_config (name, value) VALUES (@0, @1)", strName, strValue);
        }
    }
}
