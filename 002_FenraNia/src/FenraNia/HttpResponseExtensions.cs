namespace FenraNia
{
    public static class HttpResponseExtensions
    {
        /// <summary>Keeps the text for the page's view, which writes it first (HttpContext.Items["Response.Write"]).</summary>
        public static void Write(this HttpResponse response, string strText) =>
            response.HttpContext.Items["Response.Write"] = response.HttpContext.Items["Response.Write"] + strText;
    }
}
