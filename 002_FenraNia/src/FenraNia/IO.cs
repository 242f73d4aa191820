namespace FenraNia
{
    public static class IO
    {
        /// <summary>The text of the file, or "" when there is none.</summary>
        public static string ReadFile(string strPath)
        {
            return File.Exists(strPath) ? File.ReadAllText(strPath) : "";
        }
    }
}
