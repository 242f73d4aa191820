namespace FenraNia.Code
{
    public static class ConfigSettings
    {
        /// <summary>The address of the application's root, with a closing "/".</summary>
        public static string ApplicationPath => Global.HttpContextAccessor.HttpContext.Request.PathBase + "/";
    }
}
