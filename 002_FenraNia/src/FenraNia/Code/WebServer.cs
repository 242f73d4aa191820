namespace FenraNia.Code
{
    /// <summary>A page's paths as the web server maps them: virtual paths relative to the request, files under RootPath.</summary>
    public class WebServer(HttpRequest request)
    {
        public string VirtualPath(string strPath)
        {
            return new Uri(new Uri("http://localhost" + request.PathBase + request.Path), strPath).AbsolutePath;
        }

        public string MapPath(string strPath)
        {
            return Path.Combine(Global.RootPath, VirtualPath(strPath).TrimStart('/'));
        }
    }
}
