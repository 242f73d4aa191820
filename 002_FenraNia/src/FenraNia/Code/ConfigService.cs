namespace FenraNia.Code
{
    /// <summary>The application's settings (appsettings.json), and the paths that they name under RootPath.</summary>
    public class ConfigService
    {
        public static IConfiguration Configuration;

        /// <summary>The value of a key such as "office:attachment:path", "" when it is not set.</summary>
        public static string GetConfig(string strKey)
        {
            return Configuration[strKey] ?? "";
        }

        /// <summary>The full path of a path relative to RootPath.</summary>
        public string MapPath(string strPath)
        {
            return Global.RootPath + "/" + strPath;
        }
    }
}
