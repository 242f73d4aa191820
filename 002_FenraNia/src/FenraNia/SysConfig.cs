namespace FenraNia
{
    /// <summary>The system settings of the CMS pages: section SysConfig of appsettings.json ("attach": the file types that uploads take, "page_size").</summary>
    public static class SysConfig
    {
        public static string GetValue(string strKey)
        {
            return ConfigService.GetConfig("SysConfig:" + strKey);
        }

        public static string GetSetting(string strKey)
        {
            return GetValue(strKey);
        }
    }
}
