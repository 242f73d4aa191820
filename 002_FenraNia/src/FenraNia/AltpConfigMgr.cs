namespace FenraNia
{
    /// <summary>Settings kept for the signed-in user by key (table AltpConfig).</summary>
    public static class AltpConfigMgr
    {
        public static void altpSetConfig(string key, string value)
        {
            SqlDb.Execute("REPLACE INTO AltpConfig (UserId, ConfigKey, ConfigValue) VALUES (@0, @1, @2)", Global.strLoginUserId, key, value);
        }

        public static bool altpIsExist(string key)
        {
            return altpGetConfig(key) != null;
        }

        /// <summary>The value kept under key, or null when there is none.</summary>
        public static string altpGetConfig(string key)
        {
            return (string)SqlDb.Scalar("SELECT ConfigValue FROM AltpConfig WHERE UserId = @0 AND ConfigKey = @1", Global.strLoginUserId, key);
        }
    }
}
