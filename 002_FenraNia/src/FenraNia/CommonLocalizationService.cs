using System.Globalization;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace FenraNia
{
    /// <summary>The cultures that a page's content can be edited in: the current one.</summary>
    public class CommonLocalizationService
    {
        public List<SelectListItem> GetCultureOptions()
        {
            return new List<SelectListItem> { new SelectListItem(CultureInfo.CurrentUICulture.NativeName, CultureInfo.CurrentUICulture.Name, true) };
        }
    }
}
