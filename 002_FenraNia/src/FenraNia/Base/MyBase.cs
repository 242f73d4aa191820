using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Base
{
    /// <summary>Helpers of the mobile pages.</summary>
    public static class MyBase
    {
        /// <summary>The links between the mobile workflow pages.</summary>
        public const string FlowMenu = "<a href=\"/mobile/web/flow/list\">To do</a> | <a href=\"/mobile/web/flow/list/query\">Search</a>";

        public static string Trim(string text) => text.Trim();

        /// <summary>The desktop page model whose job a mobile page runs, on the same request.</summary>
        public static T Desktop<T>(PageModel page) where T : PageModel
        {
            T model = ActivatorUtilities.CreateInstance<T>(page.HttpContext.RequestServices);
            model.PageContext = page.PageContext;
            return model;
        }
    }
}
