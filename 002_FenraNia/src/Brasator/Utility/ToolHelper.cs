namespace Brasator.Utility
{
    public class ToolHelper
    {
        /// <summary>The site's token for text (its keyed hash, Global.Encrypt under "site"), or "" for no text.</summary>
        public string GetSiteToken(string text)
        {
            return string.IsNullOrEmpty(text) ? "" : Global.Encrypt(text, "site");
        }
    }
}
