namespace FenraNia.Base
{
    public static class PaiVariable
    {
        public static class VarCnf
        {
            /// <summary>The customer's name, the setting "CompanyName".</summary>
            public static string CompanyName => WebCore.OaGetConfig("CompanyName");
        }
    }
}
