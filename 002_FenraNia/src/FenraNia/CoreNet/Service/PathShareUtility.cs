namespace CoreNet.Service
{
    /// <summary>Stored files are kept under the writable web root, RootPath.</summary>
    public static class PathShareUtility
    {
        public static string Map(string path)
        {
            return Path.Combine(Global.RootPath, path);
        }
    }
}
