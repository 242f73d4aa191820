namespace FenraNia
{
    public static class FileHelper
    {
        public static void DeleteIfExists(string strPath)
        {
            if (File.Exists(strPath))
                File.Delete(strPath);
        }
    }

    public static class HttpResponseExtensions
    {
        /// <summary>Keeps the text for the page's view, which writes it first (HttpContext.Items["Response.Write"]).</summary>
        public static void Write(this HttpResponse response, string strText) =>
            response.HttpContext.Items["Response.Write"] = response.HttpContext.Items["Response.Write"] + strText;
    }
}
