using FenraNia.Code;

namespace FenraNia.Base
{
    public static class PaiUrlHelper
    {
        /// <summary>The root of the stored files, served at "/": RootPath.</summary>
        public static string ContentRoot => Global.RootPath;

        /// <summary>The scheme and host of the current request, such as "http://127.0.0.1:5000".</summary>
        public static string GetHostURL()
        {
            HttpRequest request = Global.HttpContextAccessor.HttpContext.Request;
            return request.Scheme + "://" + request.Host;
        }
    }
}
