/*
 * Runs wkhtmltopdf once per document. Each object's HTML goes to its own temp file, added as a
 * page with its encoding and image option. The PDF comes back on standard output, and the temp
 * files are deleted whatever happens.
 */
using System.Diagnostics;
using Brasator.WkHtmlToPdf.Contracts;
using Brasator.WkHtmlToPdf.Declaration;

namespace Brasator.WkHtmlToPdf
{
    /// <summary>
    /// Hands the HTML and the settings to the wkhtmltopdf command (Debian's package; it runs without a display)
    /// and returns the PDF that it writes (a resource that fails to load leaves a PDF without it).
    /// </summary>
    public class Converter : IConverter
    {
        public byte[] Convert(HtmlToPdfDocument document)
        {
            ProcessStartInfo start = new ProcessStartInfo("wkhtmltopdf")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.Environment["QT_QPA_PLATFORM"] = "offscreen";
            start.ArgumentList.Add("--quiet");
            start.ArgumentList.Add("--orientation");
            start.ArgumentList.Add(document.GlobalSettings.Orientation.ToString());
            if (!string.IsNullOrEmpty(document.GlobalSettings.DocumentTitle))
            {
                start.ArgumentList.Add("--title");
                start.ArgumentList.Add(document.GlobalSettings.DocumentTitle);
            }
            List<string> files = new List<string>();
            foreach (ObjectSettings settings in document.Objects)
            {
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
                File.WriteAllText(file, settings.HtmlContent);
                files.Add(file);
                start.ArgumentList.Add("page");
                start.ArgumentList.Add(file);
                start.ArgumentList.Add("--encoding");
                // A null encoding falls back to utf-8, and images load only when LoadImages is
                // set.
                start.ArgumentList.Add(settings.WebSettings.DefaultEncoding ?? "utf-8");
                start.ArgumentList.Add(settings.WebSettings.LoadImages ? "--images" : "--no-images");
            }
            // The final "-" makes wkhtmltopdf write the PDF to standard output rather than to a
            // file.
            start.ArgumentList.Add("-");
            try
            {
                using Process process = Process.Start(start);
                process.StandardInput.Close();
                // Standard error is drained in the background while standard output is copied, so
                // neither pipe can fill and stall the process before WaitForExit.
                Task<string> error = process.StandardError.ReadToEndAsync();
                using MemoryStream pdf = new MemoryStream();
                process.StandardOutput.BaseStream.CopyTo(pdf);
                process.WaitForExit();
                // Only empty output counts as failure, reported with the error text; the exit code
                // is not read.
                if (pdf.Length == 0)
                    throw new InvalidOperationException("wkhtmltopdf: " + error.Result);
                return pdf.ToArray();
            }
            finally
            {
                files.ForEach(File.Delete);
            }
        }
    }
}
