using System.Globalization;
using FenraNia.Web;
using Microsoft.AspNetCore.Mvc.Rendering;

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

        /// <summary>The cultures that a page's content can be edited in: the current one.</summary>
        public List<SelectListItem> GetCultureOptions()
        {
            return new List<SelectListItem> { new SelectListItem(CultureInfo.CurrentUICulture.NativeName, CurrentCulture, true) };
        }

        /// <summary>The invariant culture's formats (dates as MM/DD/YYYY), which the pages parse.</summary>
        public ClientDisplayFormat GetClientDisplayFormat()
        {
            return new ClientDisplayFormat { MomentShortDatePattern = WFElement.MomentShortDatePattern("") };
        }
    }
}
