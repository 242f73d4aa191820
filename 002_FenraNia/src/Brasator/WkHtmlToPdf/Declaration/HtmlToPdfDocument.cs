/*
 * Describes a PDF job for Converter. The global settings become the orientation and title options,
 * and each ObjectSettings becomes one page from its HtmlContent.
 */
namespace Brasator.WkHtmlToPdf.Declaration
{
    /// <summary>
    /// Converter passes the name, Portrait or Landscape, as the --orientation value.
    /// </summary>
    public enum Orientation { Portrait, Landscape }

    /// <summary>A PDF made of the HTML of its objects, one after the other.</summary>
    public class HtmlToPdfDocument
    {
        public GlobalSettings GlobalSettings { get; } = new GlobalSettings();
        public List<ObjectSettings> Objects { get; } = new List<ObjectSettings>();
    }

    public class GlobalSettings
    {
        public Orientation Orientation { get; set; }
        public string DocumentTitle { get; set; }
    }

    public class ObjectSettings
    {
        public string HtmlContent { get; set; }
        public WebSettings WebSettings { get; } = new WebSettings();
    }

    public class WebSettings
    {
        public string DefaultEncoding { get; set; }
        public bool LoadImages { get; set; }
    }
}
