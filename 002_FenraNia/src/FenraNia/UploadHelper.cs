namespace FenraNia
{
    public static class UploadHelper
    {
        /// <summary>The largest file in bytes that an upload of the listed types takes: the app:office:attachment size settings.</summary>
        public static long GetMaxFileSize(string strTypes)
        {
            return new AppSettings().intMaxFileSizeKB * 1024;
        }
    }
}
