/*
 * These tests drive the news pages over HTTP and check both the HTML and the stored rows. Each
 * test first creates an item as the administrator through CreateNews, using the management form.
 * It then signs in as the administrator or as the ordinary user and checks what the list, query,
 * read and management pages return. SqlDb queries confirm what reached the news, news_viewers and
 * news_comments tables. Preview rebuilds the path of the static page that reading an item writes,
 * so a test can inspect or overwrite that file between requests.
 */
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    /// <summary>
    /// Every class in the "web" collection receives the same kind of WebFactory through its primary
    /// constructor. xUnit never runs tests of one collection in parallel, so these tests do not
    /// touch the shared database and files at the same time.
    /// </summary>
    [Collection("web")]
    public class NewsTests(WebFactory web)
    {
        /// <summary>Creates an item through office/mgmt/news/new, signed in as the administrator.</summary>
        async Task<long> CreateNews(string strSubject, string strType = "1", string strReaders = "", string strFile = null)
        {
            // A fresh sign-in on every call means a test can create items before or after signing
            // in as someone else.
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The new-item page is fetched first because its HTML carries the antiforgery token
            // and the strTempGuid value, and the post must send both back.
            string html = await admin.GetStringAsync("/office/mgmt/news/new");
            // ToUser carries the reader type, which defaults to "1". ToId carries the readers in
            // brackets, for example "[1]" in the department test. The body is always "<p>Body of "
            // plus the subject, and the read tests look for that text.
            MultipartFormDataContent form = new MultipartFormDataContent
            {
                { new StringContent(WebFactory.Token(html)), "__RequestVerificationToken" },
                { new StringContent(strSubject), "strSubject" },
                { new StringContent("<p>Body of " + strSubject + "</p>"), "strNewsContent" },
                { new StringContent(strType), "ToUser" },
                { new StringContent(strReaders), "ToId" },
                { new StringContent(TempGuid(html)), "strTempGuid" }
            };
            // The file goes in as a part named "files" with the given file name. Its text
            // "attached text" is what ManageNewKeepsTheItemAndItsAttachment reads back from disk.
            if (strFile != null)
                form.Add(new StringContent("attached text"), "files", strFile);
            // The helper fails right here unless the page reports success, so a refused post never
            // hands an Id to the calling test.
            Assert.Contains("Add news successfully.", await (await admin.PostAsync("/office/mgmt/news/new", form)).Content.ReadAsStringAsync());
            // MAX(Id) picks the newest row with this subject, so the item just made is returned
            // even if earlier runs left rows with the same subject. Convert turns the object that
            // Scalar returns into a long.
            return Convert.ToInt64(SqlDb.Scalar("SELECT MAX(Id) FROM news WHERE Subject = @0", strSubject));
        }

        /// <summary>
        /// This returns the first run of word characters in the strTempGuid value attribute. If the
        /// page has no such field, Regex.Match fails and Groups[1].Value gives an empty string.
        /// </summary>
        static string TempGuid(string html) => Regex.Match(html, "name=\"strTempGuid\" value=\"(\\w+)\"").Groups[1].Value;

        /// <summary>
        /// The file name is the id passed through Global.Encrypt with "sys", plus ".htm", under
        /// preview/news. It must match the name the site writes on a read, or the preview
        /// assertions look at the wrong file.
        /// </summary>
        static string Preview(long id) => Path.Combine(WebFactory.RootPath, "preview/news", Global.Encrypt(id.ToString(), "sys") + ".htm");

        [Fact]
        public async Task NewsListsThisMonthsItems()
        {
            await CreateNews("Listed item");
            // The item was created with the default reader type "1", and the ordinary user still
            // finds it on this month's list.
            Assert.Contains("Listed item", await (await web.SignIn("user", "user123")).GetStringAsync("/office/news"));
        }

        [Fact]
        public async Task NewsQueryFindsBySubjectAndDate()
        {
            await CreateNews("Searched item");
            HttpClient user = await web.SignIn("user", "user123");
            // The begin date is today and the end date is empty, so the range is open at its end
            // and includes the item just created.
            string html = await (await WebFactory.PostForm(user, "/office/news/query", new() { ["query"] = "Searched", ["beginTime"] = DateTime.Now.ToString("yyyy-MM-dd"), ["endTime"] = "" })).Content.ReadAsStringAsync();
            Assert.Contains("Searched item", html);
        }

        [Fact]
        public async Task NewsReadCountsTheHitRecordsTheViewerAndWritesThePreview()
        {
            // The attachment is added so that the read page also has to list the file name.
            long id = await CreateNews("Read item", strFile: "notes.txt");
            string html = await (await web.SignIn("user", "user123")).GetStringAsync("/office/news/read?id=" + id);
            Assert.Contains("Body of Read item", html);
            // "Views: 1" holds because this is the first read of a newly created item.
            Assert.Contains("Views: 1", html);
            Assert.Contains("notes.txt", html);
            // The reader is recorded in news_viewers under the ordinary user's id, which is "2" in
            // this seeded data.
            Assert.Equal("2", SqlDb.Scalar("SELECT UserId FROM news_viewers WHERE NewsId = @0", id));
            // The first read must have written the preview file, and that file contains the
            // subject.
            Assert.Contains("Read item", File.ReadAllText(Preview(id)));
        }

        [Fact]
        public async Task NewsReadPostStoresTheComment()
        {
            long id = await CreateNews("Commented item");
            HttpClient user = await web.SignIn("user", "user123");
            string html = await (await WebFactory.PostForm(user, "/office/news/read?id=" + id, new() { ["strContent"] = "First comment" })).Content.ReadAsStringAsync();
            Assert.Contains("First comment", html);
            // Scalar returns a long here, so the expected value is written as 0L.
            Assert.Equal(0L, SqlDb.Scalar("SELECT CommentId FROM news_comments WHERE NewsId = @0 AND UserId = '2'", id));
        }

        [Fact]
        public async Task ASecondReadCountsASecondHitWithoutRewritingThePreview()
        {
            long id = await CreateNews("Twice read item");
            HttpClient user = await web.SignIn("user", "user123");
            await user.GetStringAsync("/office/news/read?id=" + id);
            // The preview is overwritten after the first read. If the second read wrote it again,
            // the "kept preview" text would be gone.
            File.WriteAllText(Preview(id), "kept preview");
            // A post with no fields to the read page still counts as a view, which raises the
            // count to 2.
            string html = await (await WebFactory.PostForm(user, "/office/news/read?id=" + id, new())).Content.ReadAsStringAsync();
            Assert.Contains("Views: 2", html);
            Assert.Equal("kept preview", File.ReadAllText(Preview(id)));
            // The next GET shows the overwritten text, so the read page serves the saved preview
            // rather than rebuilding it.
            Assert.Contains("kept preview", await user.GetStringAsync("/office/news/read?id=" + id));
        }

        [Fact]
        public async Task DepartmentNewsIsListedOnlyToItsReaders()
        {
            // Department items with readers "[1]" are left out of the ordinary user's list, while
            // the administrator's list still shows them.
            await CreateNews("Administration only", ((int)News.enumNewsReaders.Department).ToString(), "[1]");
            Assert.DoesNotContain("Administration only", await (await web.SignIn("user", "user123")).GetStringAsync("/office/news"));
            Assert.Contains("Administration only", await (await web.SignIn("admin", "admin123")).GetStringAsync("/office/news"));
        }

        [Fact]
        public async Task AnEmptySubjectSearchListsAllInTheRange()
        {
            await CreateNews("Range item one");
            await CreateNews("Range item two");
            HttpClient user = await web.SignIn("user", "user123");
            // An empty query with only a begin date of today must return every item made today,
            // including both of these.
            string html = await (await WebFactory.PostForm(user, "/office/news/query", new() { ["query"] = "", ["beginTime"] = DateTime.Now.ToString("yyyy-MM-dd"), ["endTime"] = "" })).Content.ReadAsStringAsync();
            Assert.Contains("Range item one", html);
            Assert.Contains("Range item two", html);
        }

        [Fact]
        public async Task ManageIndexListsAllNews()
        {
            // This item names readers "[9]", which neither seeded account is shown to match. The
            // management index must list it anyway.
            await CreateNews("Hidden from users", ((int)News.enumNewsReaders.Department).ToString(), "[9]");
            Assert.Contains("Hidden from users", await (await web.SignIn("admin", "admin123")).GetStringAsync("/office/mgmt/news/index"));
        }

        [Fact]
        public async Task ManageQueryFindsBySubject()
        {
            await CreateNews("Managed search item");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // Both dates are empty here, so only the subject text narrows the search.
            string html = await (await WebFactory.PostForm(admin, "/office/mgmt/news/query", new() { ["strSubject"] = "Managed search", ["strBeginTime"] = "", ["strEndTime"] = "" })).Content.ReadAsStringAsync();
            Assert.Contains("Managed search item", html);
        }

        [Fact]
        public async Task ManageNewKeepsTheItemAndItsAttachment()
        {
            long id = await CreateNews("New item", strFile: "plan.txt");
            // The Attachment column holds the name of the folder under upload/attachment where the
            // posted file was saved.
            string strGuid = SqlDb.Scalar("SELECT Attachment FROM news WHERE Id = @0", id).ToString();
            Assert.Equal("attached text", File.ReadAllText(Path.Combine(WebFactory.RootPath, "upload/attachment", strGuid, "plan.txt")));
            // PublishId records "1", the administrator account that posted the item in CreateNews.
            Assert.Equal("1", SqlDb.Scalar("SELECT PublishId FROM news WHERE Id = @0", id));
        }

        [Fact]
        public async Task ManageEditLoadsThenSavesTheItem()
        {
            long id = await CreateNews("Edited item");
            HttpClient admin = await web.SignIn("admin", "admin123");
            string html = await admin.GetStringAsync("/office/mgmt/news/edit?id=" + id);
            Assert.Contains("value=\"Edited item\"", html);
            // The edit post switches the type to "2" and the readers to "[2]". It also reuses the
            // strTempGuid read from the edit page.
            HttpResponseMessage response = await WebFactory.PostForm(admin, "/office/mgmt/news/edit?id=" + id, new() { ["strSubject"] = "Edited item, saved", ["strNewsContent"] = "<p>New body</p>", ["ToUser"] = "2", ["ToId"] = "[2]", ["strTempGuid"] = TempGuid(html) });
            Assert.Contains("Save news successfully.", await response.Content.ReadAsStringAsync());
            // The query filters on Type = 2 and Readers = '[2]', so getting the new subject back
            // proves that all three fields were saved.
            Assert.Equal("Edited item, saved", SqlDb.Scalar("SELECT Subject FROM news WHERE Id = @0 AND Type = 2 AND Readers = '[2]'", id));
        }

        [Fact]
        public async Task ManageReadShowsTheItemAndStoresAComment()
        {
            long id = await CreateNews("Managed read item");
            HttpClient admin = await web.SignIn("admin", "admin123");
            Assert.Contains("Body of Managed read item", await admin.GetStringAsync("/office/mgmt/news/read?id=" + id));
            string html = await (await WebFactory.PostForm(admin, "/office/mgmt/news/read?id=" + id, new() { ["strContent"] = "Managed comment" })).Content.ReadAsStringAsync();
            Assert.Contains("Managed comment", html);
            // The count proves that exactly one comment row was stored for this item.
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM news_comments WHERE NewsId = @0", id));
        }

        [Fact]
        public async Task UploadImageKeepsTheFileAndAnswersItsUrl()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            // Three bytes with an image/png content type are enough, because the test checks only
            // that the same bytes are stored and served back.
            ByteArrayContent image = new ByteArrayContent(new byte[] { 1, 2, 3 });
            image.Headers.ContentType = new MediaTypeHeaderValue("image/png");
            HttpResponseMessage response = await admin.PostAsync("/office/mgmt/news/upload_image", new MultipartFormDataContent { { image, "upload", "pic.png" } });
            // The upload answers with JSON whose "url" property is the address of the kept file.
            // Fetching that address must return the original bytes.
            string strUrl = System.Text.Json.JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("url").GetString();
            Assert.Equal(new byte[] { 1, 2, 3 }, await admin.GetByteArrayAsync(strUrl));
        }

        [Fact]
        public async Task ManageDeleteRemovesTheItem()
        {
            long id = await CreateNews("Deleted item");
            // The delete goes through WebFactory.SendForm from the index page with the
            // "delete?id=" action. The next test shows that a plain GET removes nothing.
            HttpResponseMessage response = await WebFactory.SendForm(await web.SignIn("admin", "admin123"), "/office/mgmt/news/index", "delete?id=" + id + "&amp;", new());
            Assert.Contains("The news is deleted.", await response.Content.ReadAsStringAsync());
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM news WHERE Id = @0", id));
        }

        [Fact]
        public async Task AGetOfManageDeleteKeepsTheItem()
        {
            long id = await CreateNews("Kept item");
            // A GET of the delete address must neither show the deleted message nor remove the
            // row.
            Assert.DoesNotContain("The news is deleted.", await (await web.SignIn("admin", "admin123")).GetStringAsync("/office/mgmt/news/delete?id=" + id));
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM news WHERE Id = @0", id));
        }
    }
}
