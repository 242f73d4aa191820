/*
 * These tests drive the word pad pages over HTTP and read the OaWord table through SqlDb to
 * confirm what each handler stored. AddDocument posts to the AddDocument handler the way the
 * page's script does, with the token from /office/wordpad. It expects the JSON answer "0" and
 * returns the newest OaId for the subject. Content is stored HTML-encoded, so assertions on
 * OaContent compare encoded text while print pages show it decoded. Export reads the redirect an
 * export handler answers with, checks that the named file exists under Attachments, and downloads
 * it so the PDF and DOCX tests can inspect the bytes.
 */
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class WordpadTests(WebFactory web)
    {
        /// <summary>Saves a document through the word pad's form, as its script posts it; returns its id.</summary>
        static async Task<long> AddDocument(HttpClient client, string strSubject, string strContent = "<p>Text</p>")
        {
            // The handler is named in the query string, and the antiforgery token comes from the
            // /office/wordpad page rather than from the handler address.
            HttpResponseMessage response = await WebFactory.PostForm(client, "/office/wordpad?handler=AddDocument", new() { ["strWordSubject"] = strSubject, ["strWordContent"] = strContent }, "/office/wordpad");
            // The body is a JSON string, so the digit comes wrapped in quotes.
            Assert.Equal("\"0\"", await response.Content.ReadAsStringAsync());
            // MAX(OaId) returns the newest document with this subject.
            return Convert.ToInt64(SqlDb.Scalar("SELECT MAX(OaId) FROM OaWord WHERE OaSubject = @0", strSubject));
        }

        /// <summary>
        /// Count lets the delete and clone tests compare how many rows share a subject before and
        /// after.
        /// </summary>
        static long Count(string strSubject) => Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM OaWord WHERE OaSubject = @0", strSubject));

        /// <summary>The bytes of the file that an export handler writes and sends the browser to.</summary>
        static async Task<byte[]> Export(HttpClient client, string strUrl, string strFile)
        {
            HttpResponseMessage response = await client.GetAsync(strUrl);
            // The response itself carries the Location header, so the client does not follow the
            // redirect. The target must be /Attachments/ followed by the expected file name.
            Assert.Equal("/Attachments/" + strFile, response.Headers.Location.OriginalString);
            Assert.True(File.Exists(Path.Combine(WebFactory.RootPath, "Attachments", strFile)));
            // The file is then fetched at that address, so its bytes come back through the site,
            // not from disk.
            return await client.GetByteArrayAsync(response.Headers.Location);
        }

        [Fact]
        public async Task IndexListsTenDocumentsAPageBySubject()
        {
            HttpClient user = await web.SignIn("user", "user123");
            // The documents are added from 11 down to 1, so the list order cannot come from the
            // order they were made in. Two-digit numbers make subject order match number order.
            for (int i = 11; i >= 1; i--)
                await AddDocument(user, "Paged " + i.ToString("00"));
            string html = await user.GetStringAsync("/office/wordpad?search=Paged");
            // All 11 matches are counted, but only ten appear on a page. "Paged 01" comes before
            // "Paged 10", and "Paged 11" falls to the next page.
            Assert.Contains("11 documents", html);
            Assert.True(html.IndexOf("Paged 01") < html.IndexOf("Paged 10"));
            Assert.DoesNotContain("Paged 11", html);
        }

        [Fact]
        public async Task ASearchListsOnlyItsSubjectsAndAnEmptyOneBringsItBack()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            await AddDocument(admin, "Searched apple");
            await AddDocument(admin, "Searched pear");
            string html = await admin.GetStringAsync("/office/wordpad?search=apple");
            Assert.Contains("Searched apple", html);
            Assert.DoesNotContain("Searched pear", html);
            // An empty search redirects to the last search this client made, here "apple".
            HttpResponseMessage response = await admin.GetAsync("/office/wordpad?search=");
            Assert.Equal("/office/wordpad?search=apple", response.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task SelectDocumentAnswersThePickersRows()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long id = await AddDocument(user, "Picked document");
            // The handler answers with a JSON string that itself holds a JSON array, so the text
            // is deserialized once and then parsed.
            string strJson = System.Text.Json.JsonSerializer.Deserialize<string>(await user.GetStringAsync("/office/wordpad?handler=SelectDocument"));
            Assert.Contains(System.Text.Json.JsonDocument.Parse(strJson).RootElement.EnumerateArray(), row => row.GetProperty("OaId").GetInt64() == id && row.GetProperty("OaSubject").GetString() == "Picked document");
        }

        [Fact]
        public async Task AddDocumentKeepsTheSubjectAndTheEncodedContent()
        {
            long id = await AddDocument(await web.SignIn("user", "user123"), "Written document", "<p>Body & more</p>");
            // Both the tags and the "&" are stored as HTML entities.
            Assert.Equal("&lt;p&gt;Body &amp; more&lt;/p&gt;", SqlDb.Scalar("SELECT OaContent FROM OaWord WHERE OaId = @0", id));
        }

        [Fact]
        public async Task UpdateDocumentSavesTheChanges()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            long id = await AddDocument(admin, "Draft document");
            // The update names the document by intWordId and replaces both subject and content.
            // The new content is stored encoded like new documents.
            await WebFactory.PostForm(admin, "/office/wordpad?handler=UpdateDocument", new() { ["intWordId"] = id.ToString(), ["strWordSubject"] = "Final document", ["strWordContent"] = "<p>Final</p>" }, "/office/wordpad");
            Assert.Equal("Final document", SqlDb.Scalar("SELECT OaSubject FROM OaWord WHERE OaId = @0", id));
            Assert.Equal("&lt;p&gt;Final&lt;/p&gt;", SqlDb.Scalar("SELECT OaContent FROM OaWord WHERE OaId = @0", id));
        }

        [Fact]
        public async Task DeleteDocumentRemovesItAndLeavesTheOthers()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long id = await AddDocument(user, "Deleted document");
            await AddDocument(user, "Kept document");
            // SendForm starts from the search page and sends the action with wordid and
            // handler=DeleteDocument. The response is the word pad page again.
            HttpResponseMessage response = await WebFactory.SendForm(user, "/office/wordpad?search=Deleted document", "wordid=" + id + "&amp;handler=DeleteDocument", new());
            Assert.Contains("<h1>Word pad</h1>", await response.Content.ReadAsStringAsync());
            // Only the named document is removed, and the other one stays.
            Assert.Equal(0, Count("Deleted document"));
            Assert.Equal(1, Count("Kept document"));
        }

        [Fact]
        public async Task AGetOfTheDeleteAddressKeepsTheDocument()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long id = await AddDocument(user, "Document kept on a GET");
            // A GET of the delete handler address must leave the document.
            await user.GetStringAsync("/office/wordpad?handler=DeleteDocument&wordid=" + id);
            Assert.Equal(1, Count("Document kept on a GET"));
        }

        [Fact]
        public async Task CloneDocumentSavesASecondDocumentWithTheSameSubjectAndContent()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            long id = await AddDocument(admin, "Copied document", "<p>Copied body</p>");
            string url = "/office/wordpad?handler=CloneDocument&wordid=" + id;
            // A GET of the clone address makes no copy, so the count stays at one.
            await admin.GetStringAsync(url);
            Assert.Equal(1, Count("Copied document"));
            // The post that the list's Copy button makes, its token in the header.
            string html = await admin.GetStringAsync("/office/wordpad");
            Assert.Contains("fetch(\"/office/wordpad?handler=CloneDocument&wordid=\" + id, { method: \"POST\", headers: { RequestVerificationToken: ", html);
            // The token goes in the RequestVerificationToken header, as the page's fetch call
            // sends it, with no form body.
            HttpRequestMessage request = new(HttpMethod.Post, url) { Headers = { { "RequestVerificationToken", WebFactory.Token(html) } } };
            Assert.Equal("\"New document was cloned and saved success!!\"", await (await admin.SendAsync(request)).Content.ReadAsStringAsync());
            // Both rows share the subject and the encoded content, so the clone copied both
            // exactly.
            Assert.Equal(2L, SqlDb.Scalar("SELECT COUNT(*) FROM OaWord WHERE OaSubject = 'Copied document' AND OaContent = '&lt;p&gt;Copied body&lt;/p&gt;'"));
        }

        [Fact]
        public async Task ListRedirectsToTheWordPad()
        {
            // The list address redirects to the word pad, and its pager value is not kept in the
            // Location.
            HttpResponseMessage response = await (await web.SignIn("user", "user123")).GetAsync("/office/wordpad/list?pager=2");
            Assert.Equal("/office/wordpad", response.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task QueryFindsBySubject()
        {
            HttpClient user = await web.SignIn("user", "user123");
            await AddDocument(user, "Queried report");
            await AddDocument(user, "Other paper");
            // The query page filters by subject text, so "Other paper" must not appear.
            string html = await (await WebFactory.PostForm(user, "/office/wordpad/query", new() { ["strWordSubject"] = "Queried" })).Content.ReadAsStringAsync();
            Assert.Contains("Queried report", html);
            Assert.DoesNotContain("Other paper", html);
        }

        [Fact]
        public async Task PrintShowsTheDocumentDecoded()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            long id = await AddDocument(admin, "Printed document", "<p>Printed <b>body</b></p>");
            // The print page shows the subject as a heading and decodes the stored content back to
            // HTML.
            string html = await admin.GetStringAsync("/office/wordpad/print?id=" + id);
            Assert.Contains("<h1>Printed document</h1>", html);
            Assert.Contains("<p>Printed <b>body</b></p>", html);
        }

        [Fact]
        public async Task PdfMakesEachPageBreakMarkANewPage()
        {
            HttpClient user = await web.SignIn("user", "user123");
            // The content mixes Chinese text with one WORD_PageBreak div, so the PDF should have
            // two pages.
            long id = await AddDocument(user, "Two pages", "<p>First 第一页</p><div class=\"WORD_PageBreak\"></div><p>Second</p>");
            byte[] pdf = await Export(user, "/office/wordpad/print?handler=Pdf&id=" + id, id + "_print.pdf");
            // Latin1 maps every byte to one character, so the regex can scan the raw PDF bytes.
            // The \b keeps "/Type /Pages" from counting as a page.
            Assert.Equal(2, Regex.Matches(System.Text.Encoding.Latin1.GetString(pdf), @"/Type\s*/Page\b").Count);
        }

        [Fact]
        public async Task DocxOpensWithItsAltChunkHoldingTheTitle()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            long id = await AddDocument(admin, "Exported title", "<p>Exported body</p>");
            // The DOCX export is read from memory, opened read-only.
            byte[] docx = await Export(admin, "/office/wordpad/print?handler=Docx&id=" + id, id + "_html.docx");
            using WordprocessingDocument document = WordprocessingDocument.Open(new MemoryStream(docx), false);
            MainDocumentPart main = document.MainDocumentPart;
            // The body must hold exactly one altChunk element. Its Id finds the part that holds
            // the imported HTML, and that HTML must contain the title.
            AltChunk chunk = main.Document.Body.Elements<AltChunk>().Single();
            using StreamReader html = new StreamReader(main.GetPartById(chunk.Id).GetStream());
            Assert.Contains("Exported title", html.ReadToEnd());
        }
    }
}
