using FenraNia.Code;

namespace FenraNia.Base
{
    public static class PaiUrlHelper
    {
        /// <summary>The root of the stored files, served at "/": RootPath.</summary>
        public static string ContentRoot => Global.RootPath;
    }
}
