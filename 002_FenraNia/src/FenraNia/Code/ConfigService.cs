namespace FenraNia.Code
{
    /// <summary>The application's settings (appsettings.json).</summary>
    public class ConfigService
    {
        public static IConfiguration Configuration;

        /// <summary>The value of a key such as "app:office:attachment:count", "" when it is not set.</summary>
        public static string GetConfig(string strKey)
        {
            return Configuration[strKey] ?? "";
        }
    }
}
