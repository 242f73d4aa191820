/*
 * Small file helpers: write bytes or UTF-8 text to a path whose folders are made on demand, delete
 * a file if present, and load an HTML string into an Open XML alternative-format import part.
 */
using System.Text;
using DocumentFormat.OpenXml.Packaging;

namespace FenraNia.Code
{
    public static class FileHelper
    {
        /// <summary>Writes the file, making its folder first.</summary>
        public static void WriteFile(string path, byte[] bytes)
        {
            // Makes any missing folders and leaves existing ones alone.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        public static void WriteFile(string path, string text)
        {
            // Encoding.UTF8.GetBytes adds no byte-order mark.
            WriteFile(path, Encoding.UTF8.GetBytes(text));
        }

        public static void DeleteIfExists(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>Fills the part with the HTML, as UTF-8.</summary>
        public static void FeedHtml(AlternativeFormatImportPart part, string html)
        {
            using MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(html));
            part.FeedData(stream);
        }
    }
}
