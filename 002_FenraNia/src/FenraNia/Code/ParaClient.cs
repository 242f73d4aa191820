/*
 * Holds per-client settings; only the default culture here.
 */
namespace FenraNia.Code
{
    /// <summary>The client's settings.</summary>
    public class ParaClient
    {
        public string strDefaultCulture { get; set; }
    }
}
