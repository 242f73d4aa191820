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
    }
}
