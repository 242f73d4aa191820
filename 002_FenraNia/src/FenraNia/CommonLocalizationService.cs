using System.Globalization;
using FenraNia.Web;

namespace FenraNia
{
    /// <summary>The culture of the pages and the formats in which they show and read dates on the client.</summary>
    public class CommonLocalizationService
    {
        public class ClientDisplayFormat
        {
            public string MomentShortDatePattern { get; set; }
        }

        /// <summary>The culture of the pages' texts; the invariant culture counts as en-US, the language they are written in.</summary>
        public string CurrentCulture => CultureInfo.CurrentUICulture.Name == "" ? "en-US" : CultureInfo.CurrentUICulture.Name;

        /// <summary>The invariant culture's formats (dates as MM/DD/YYYY), which the pages parse.</summary>
        public ClientDisplayFormat GetClientDisplayFormat()
        {
            return new ClientDisplayFormat { MomentShortDatePattern = WFElement.MomentShortDatePattern("") };
        }
    }
}
