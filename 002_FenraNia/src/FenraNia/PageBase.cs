namespace FenraNia
{
    public static class PageBase
    {
        /// <summary>The URL folder of user photos.</summary>
        public static string FaceURL = "/images/face";
    }
}
