namespace FenraNia.Code
{
    public static class WebFlow
    {
        /// <summary>The request's page address, ready for a query string to be added to it.</summary>
        public static string ExtractUrl(HttpRequest request)
        {
            return request.PathBase + request.Path + "?";
        }
    }
}
