using FenraNia.Web;

namespace FenraNia
{
    /// <summary>The formats in which the pages show and read dates on the client.</summary>
    public class CommonLocalizationService
    {
        public class ClientDisplayFormat
        {
            public string MomentShortDatePattern { get; set; }
        }

        /// <summary>The invariant culture's formats (dates as MM/DD/YYYY), which the pages parse.</summary>
        public ClientDisplayFormat GetClientDisplayFormat()
        {
            return new ClientDisplayFormat { MomentShortDatePattern = WFElement.MomentShortDatePattern("") };
        }
    }
}
