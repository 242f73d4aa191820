namespace FenraNia.Code
{
    public static class FileFunction
    {
        /// <summary>The file name's extension, without its dot.</summary>
        public static string FetchFileExtendedName(string strFileName)
        {
            return Path.GetExtension(strFileName).TrimStart('.');
        }
    }
}
