using System.Globalization;

namespace FenraNia
{
    public class CommonLocalizationService
    {
        /// <summary>The culture of the pages' texts; the invariant culture counts as en-US, the language they are written in.</summary>
        public string CurrentCulture => CultureInfo.CurrentUICulture.Name == "" ? "en-US" : CultureInfo.CurrentUICulture.Name;
    }
}
