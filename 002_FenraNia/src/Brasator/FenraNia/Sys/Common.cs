namespace Brasator.FenraNia.Sys
{
    /// <summary>Display helpers of a request.</summary>
    public class Common
    {
        public Common(HttpContext context)
        {
        }

        /// <summary>The CSS class of a file's link: file_ and its extension.</summary>
        public string getViewItemText(string strFileName, int intType)
        {
            return "file_" + Path.GetExtension(strFileName).TrimStart('.').ToLowerInvariant();
        }
    }
}
