using Brasator.WkHtmlToPdf.Declaration;

namespace Brasator.WkHtmlToPdf.Contracts
{
    /// <summary>Turns an HTML document into PDF.</summary>
    public interface IConverter
    {
        /// <summary>The bytes of the PDF.</summary>
        byte[] Convert(HtmlToPdfDocument document);
    }
}
