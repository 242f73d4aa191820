/*
 * Exercises the CMS gallery, where a post of category 5 is an album whose pictures are uploaded
 * with it. It covers the member pages under /office/cms/gallery and the management pages under
 * /office/mgmt/cms/gallery. PostMultipart is the shared way to submit a page's form: it loads the
 * page, takes its antiforgery token and hidden fields, adds the caller's fields and files, and
 * posts everything as multipart. CreateAlbum uses it to make an album as the administrator. FileId
 * and FilePath then find each picture's attachment row and its stored file, named by that row's
 * id, "_M" and the extension. Tests check the pages, the cmsPost, cmsAttachment and cmsComment
 * tables, and the files on disk.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class CmsGalleryTests(WebFactory web)
    {
        /// <summary>
        /// Base path of the management pages, to which sub-pages and query strings are appended.
        /// </summary>
        const string Mgmt = "/office/mgmt/cms/gallery";
        /// <summary>
        /// The edit URL fixes the page, material code and material class, and ends with "id=" so
        /// the album id can be appended directly.
        /// </summary>
        const string Edit = Mgmt + "/edit?pager=1&strMaterialCode=cms&strMaterialClass=gallery&id=";

        static string Field(string html, string strName) => Regex.Match(html, "name=\"" + strName + "\" value=\"([^\"]*)\"").Groups[1].Value;

        /// <summary>
        /// A stored picture is named by its attachment id, "_M" and the original extension; for
        /// example, attachment 42 with png gives 42_M.png.
        /// </summary>
        static string FilePath(long intFileId, string strExt) => Path.Combine(WebFactory.RootPath, "upload/attachment/cms", intFileId + "_M." + strExt);

        /// <summary>
        /// The Attachments column keeps the original name with a "cms/" prefix, so the lookup adds
        /// that prefix to the given name.
        /// </summary>
        static long FileId(long id, string strName) => Convert.ToInt64(SqlDb.Scalar("SELECT CmsAttachmentId FROM cmsAttachment WHERE CmsPostId = @0 AND Attachments = @1", id, "cms/" + strName));

        /// <summary>Posts the page's form with its antiforgery token, its hidden fields, the fields given and the files (name, text).</summary>
        static async Task<string> PostMultipart(HttpClient client, string url, Dictionary<string, string> fields, params (string name, string text)[] files)
        {
            // The page is fetched first so that its token and hidden values come from the same
            // signed-in session as the post.
            string html = await client.GetStringAsync(url);
            MultipartFormDataContent form = new MultipartFormDataContent { { new StringContent(WebFactory.Token(html)), "__RequestVerificationToken" } };
            // Hidden inputs are added with TryAdd, so a field the caller passed keeps the caller's
            // value. The caller's dictionary is filled in place, and hidden values are
            // HTML-decoded because the page encodes them.
            foreach (Match hidden in Regex.Matches(html, "type=\"hidden\" name=\"(\\w+)\" value=\"([^\"]*)\""))
                fields.TryAdd(hidden.Groups[1].Value, WebUtility.HtmlDecode(hidden.Groups[2].Value));
            foreach (KeyValuePair<string, string> field in fields)
                form.Add(new StringContent(field.Value), field.Key);
            // Every file goes under the same "files" part name, with the given name as its file
            // name and its text as UTF-8 bytes.
            foreach ((string name, string text) in files)
                form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(text)), "files", name);
            return await (await client.PostAsync(url, form)).Content.ReadAsStringAsync();
        }

        /// <summary>Creates an album with its pictures through office/mgmt/cms/gallery/new as the administrator.</summary>
        async Task<long> CreateAlbum(string strTitle, params (string name, string text)[] files)
        {
            // ToId 2 addresses the album to the ordinary user, and "1" stands for true in the
            // published and comment flags.
            string html = await PostMultipart(await web.SignIn("admin", "admin123"), Mgmt + "/new", new()
            {
                ["ToId"] = "2", ["strPostTitle"] = strTitle, ["strPostContent"] = "<p>About " + strTitle + "</p>", ["isPublished"] = "1", ["isAllowComment"] = "1"
            }, files);
            // The answer page must carry the creation message, or the album wasn't stored.
            Assert.Contains("cms_gallery_create_success", html);
            // CategoryId 5 limits the lookup to albums, and MAX takes the newest album with this
            // title.
            return Convert.ToInt64(SqlDb.Scalar("SELECT MAX(CmsPostId) FROM cmsPost WHERE Subject = @0 AND CategoryId = 5", strTitle));
        }

        /// <summary>
        /// Each album has a CmsGuid, which the slideshow URLs must carry along with the id.
        /// </summary>
        static string Guid(long id) => SqlDb.Scalar("SELECT CmsGuid FROM cmsPost WHERE CmsPostId = @0", id).ToString();

        async Task<HttpClient> Member() => await web.SignIn("user", "user123");

        [Fact]
        public async Task IndexShowsTheAlbumsWithTheirFirstPicture()
        {
            // The text file comes second and isn't a picture, so the index must show first.png as
            // the thumbnail, 70 pixels wide.
            long id = await CreateAlbum("Listed album", ("first.png", "first picture"), ("notes.txt", "not a picture"));
            string html = await (await Member()).GetStringAsync("/office/cms/gallery?pager=1");
            Assert.Contains("/upload/attachment/cms/" + FileId(id, "first.png") + "_M.png\" width=\"70\"", html);
            Assert.Contains("Listed album</a> <b>New</b>", html);
        }

        [Fact]
        public async Task QueryFindsAlbumsByTitleWithinTheDays()
        {
            await CreateAlbum("Searched album");
            HttpClient member = await Member();
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // A range of today alone includes the album just created, while a range in the past
            // excludes it.
            Assert.Contains("Searched album", await (await WebFactory.PostForm(member, "/office/cms/gallery/query", new() { ["strPostTitle"] = "Searched", ["strBeginTime"] = today, ["strEndTime"] = today })).Content.ReadAsStringAsync());
            Assert.DoesNotContain("Searched album", await (await WebFactory.PostForm(member, "/office/cms/gallery/query", new() { ["strPostTitle"] = "Searched", ["strBeginTime"] = "2020-01-01", ["strEndTime"] = "2020-01-31" })).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ReadCountsTheViewAndShowsTheFiles()
        {
            long id = await CreateAlbum("Read album", ("read.png", "picture"));
            string html = await (await Member()).GetStringAsync("/office/cms/gallery/read?id=" + id);
            Assert.Contains("About Read album", html);
            Assert.Contains("Views: 1", html);
            // The file link shows the original name as its text while pointing to the stored name
            // built from the attachment id.
            Assert.Contains("<a href='/upload/attachment/cms/" + FileId(id, "read.png") + "_M.png'>read.png</a>", html);
            Assert.Contains("post_data_not_found", await (await Member()).GetStringAsync("/office/cms/gallery/read?id=0"));
        }

        [Fact]
        public async Task ReadPostStoresTheComment()
        {
            long id = await CreateAlbum("Commented album");
            Assert.Contains("A comment of the member", await (await WebFactory.PostForm(await Member(), "/office/cms/gallery/read?id=" + id, new() { ["strContent"] = "A comment of the member" })).Content.ReadAsStringAsync());
            Assert.Equal("2", SqlDb.Scalar("SELECT UserId FROM cmsComment WHERE CmsPostId = @0", id));
        }

        [Fact]
        public async Task SlideshowShowsTheAlbumsPictures()
        {
            // The slideshow must show the jpg and gif files and leave out the text file.
            long id = await CreateAlbum("Shown album", ("one.jpg", "1"), ("two.gif", "2"), ("text.txt", "3"));
            string html = await (await Member()).GetStringAsync("/office/cms/gallery/slideshow?id=" + id + "&guid=" + Guid(id));
            Assert.Contains("<h1>Shown album</h1>", html);
            Assert.Contains("/upload/attachment/cms/" + FileId(id, "one.jpg") + "_M.jpg", html);
            Assert.Contains("/upload/attachment/cms/" + FileId(id, "two.gif") + "_M.gif", html);
            Assert.DoesNotContain("_M.txt", html);
        }

        [Fact]
        public async Task AUserInNoGroupIsSentToDenied()
        {
            long id = await CreateAlbum("Hidden album");
            // An extra account is written straight into users, and the finally block deletes it so
            // that no later test sees it.
            SqlDb.Execute("INSERT INTO users (UserId, Account, Password, Name, DepartmentId, RoleId, IsAdmin, DomainName) VALUES ('90', 'outsider', SHA2('out123', 256), 'Outsider', '2', '2', 0, 'fenrania')");
            try
            {
                HttpClient outsider = await web.SignIn("outsider", "out123");
                HttpResponseMessage response = await outsider.GetAsync("/office/cms/gallery/read?id=" + id);
                // Reading an album, opening the gallery and opening the new-album page all
                // redirect this account to /denied, and the redirect body must not contain the
                // album text.
                Assert.Equal("/denied", response.Headers.Location.ToString());
                Assert.DoesNotContain("About Hidden album", await response.Content.ReadAsStringAsync());
                Assert.Equal("/denied", (await outsider.GetAsync("/office/cms/gallery")).Headers.Location.ToString());
                Assert.Equal("/denied", (await outsider.GetAsync(Mgmt + "/new")).Headers.Location.ToString());
            }
            finally
            {
                SqlDb.Execute("DELETE FROM users WHERE UserId = '90'");
            }
        }

        [Fact]
        public async Task ManageIndexShowsEachAlbumWithAThumbnailThatGetPictureServes()
        {
            long id = await CreateAlbum("Managed album", ("cover.png", "managed picture"));
            long next = await CreateAlbum("Next managed album", ("next.png", "next picture"));
            HttpClient admin = await web.SignIn("admin", "admin123");
            string html = await admin.GetStringAsync(Mgmt + "?pager=1");
            foreach ((long album, string strPicture) in new[] { (id, "managed picture"), (next, "next picture") })
            {
                // The pattern finds the thumbnail whose table row links to this album's read page.
                // It skips the absolute scheme and host and captures the /get_picture path with
                // its query. HtmlDecode turns the page's &amp; back into &, and fetching that path
                // must return the album's picture text.
                string url = Regex.Match(html, "<img src=\"http://[^/]+(/get_picture[^\"]+)\" [^>]+></td>\\s*<td><a href=\"/office/mgmt/cms/gallery/read\\?id=" + album + "\"").Groups[1].Value;
                Assert.Equal(strPicture, await admin.GetStringAsync(WebUtility.HtmlDecode(url)));
            }
        }

        [Fact]
        public async Task ManageIndexLinksEachPage()
        {
            // Five rows are inserted straight into cmsPost as albums. Together with the albums
            // from other tests, they give the index pages on both sides of page 2.
            for (int i = 1; i <= 5; i++)
                SqlDb.Execute("INSERT INTO cmsPost (CmsChannelId, CategoryId, Subject, isPublished, AllowComment, CreateTime) VALUES (5, 5, @0, 1, 1, NOW())", "Paged album " + i);
            string html = await (await web.SignIn("admin", "admin123")).GetStringAsync(Mgmt + "?pager=2");
            // From page 2, the pager must link both the page before and the page after.
            Assert.Contains("href=\"/office/mgmt/cms/gallery/?pager=1\">1</a>", html);
            Assert.Contains("href=\"/office/mgmt/cms/gallery/?pager=3\">3</a>", html);
        }

        [Fact]
        public async Task HomePictureMakesTheCoverTheThumbnailOfTheIndex()
        {
            long id = await CreateAlbum("Album with a cover", ("a.png", "first"), ("b.png", "chosen cover"));
            HttpClient admin = await web.SignIn("admin", "admin123");
            long intCover = FileId(id, "b.png");
            // The handler takes the album id, the chosen attachment id and the category in the
            // query string.
            string url = Mgmt + "/edit?handler=HomePicture&intGroupId=" + id + "&intHomePicture=" + intCover + "&intCategoryId=5";
            await admin.GetAsync(url);
            // The GET alone doesn't set HomePicture; the count is compared as the string "0"
            // because the scalar is converted with ToString.
            Assert.Equal("0", SqlDb.Scalar("SELECT COUNT(*) FROM cmsPost WHERE CmsPostId = @0 AND HomePicture = @1", id, intCover).ToString());
            // Posting the form answers the JSON string OK, quotes included.
            Assert.Equal("\"OK\"", await (await WebFactory.PostForm(admin, url, new(), Edit + id)).Content.ReadAsStringAsync());
            string html = await admin.GetStringAsync(Mgmt + "?pager=1");
            // With a cover set, the thumbnail link encodes the picture as the complement of the
            // low 31 bits of the cover id minus the album id. For cover 12 in album 5, 12 - 5 = 7
            // and ~7 = -8, so the link reads id=-8&amp;album=5. The member gallery page then shows
            // the cover file itself.
            Assert.Contains("/get_picture?action=attachment&amp;value=small&amp;id=" + ~((intCover - id) & 0x7FFFFFFF) + "&amp;album=" + id + "\"", html);
            Assert.Contains("/upload/attachment/cms/" + intCover + "_M.png", await (await Member()).GetStringAsync("/office/cms/gallery"));
        }

        [Fact]
        public async Task ManageQueryFindsTheAlbumsByTitle()
        {
            await CreateAlbum("Managed search album");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The title search matches part of the subject, and empty time bounds don't narrow it.
            Assert.Contains("Managed search album</a>", await (await WebFactory.PostForm(admin, Mgmt + "/query", new() { ["strPostTitle"] = "search album", ["strBeginTime"] = "", ["strEndTime"] = "" })).Content.ReadAsStringAsync());
            // The underscore must match itself, not any single character, so "search_album" finds
            // nothing. The time fields are left out entirely here.
            Assert.Contains("post_data_not_found", await (await WebFactory.PostForm(admin, Mgmt + "/query", new() { ["strPostTitle"] = "search_album" })).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task NewStoresTheAlbumWithItsFiles()
        {
            long id = await CreateAlbum("New album", ("new.png", "new picture"));
            // The creator is the administrator, user 1, and the album sits in channel 5,
            // published, with comments allowed.
            Assert.Equal("1", SqlDb.Scalar("SELECT CreateUserId FROM cmsPost WHERE CmsPostId = @0 AND CmsChannelId = 5 AND isPublished = 1 AND AllowComment = 1", id));
            // The picture's text must be found at the path built from its attachment id and
            // extension.
            Assert.Equal("new picture", File.ReadAllText(FilePath(FileId(id, "new.png"), "png")));
        }

        [Fact]
        public async Task EditLoadsThenSavesTheAlbumAndListsTheFileUploadedWithIt()
        {
            long id = await CreateAlbum("Edited album");
            HttpClient admin = await web.SignIn("admin", "admin123");
            Assert.Contains("value=\"Edited album\"", await admin.GetStringAsync(Edit + id));
            // The body goes in strPostContentRichtext. isAllowComment is left out, and the query
            // below expects the save to store AllowComment = 0.
            string html = await PostMultipart(admin, Edit + id, new() { ["strPostTitle"] = "Edited album, saved", ["strPostContentRichtext"] = "<p>New text</p>", ["isPublished"] = "1" }, ("added.png", "added"));
            Assert.Contains("page_project_news_article_edit_success", html);
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsPost WHERE CmsPostId = @0 AND Subject = 'Edited album, saved' AND Content = '<p>New text</p>' AND AllowComment = 0", id));
            // The edit page then lists the file uploaded with the save under its original name.
            Assert.Contains(">added.png</a>", await admin.GetStringAsync(Edit + id));
            // Asking for a material class other than gallery makes the edit page answer the fixed
            // text checked here instead of the album.
            Assert.Contains("讀取文章內容失敗", await admin.GetStringAsync(Mgmt + "/edit?id=" + id + "&strMaterialCode=cms&strMaterialClass=none"));
        }

        [Fact]
        public async Task EditDeleteFileRemovesTheFileAndItsRow()
        {
            long id = await CreateAlbum("Album losing a file", ("gone.png", "gone"));
            long intFile = FileId(id, "gone.png");
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The UserId parameter carries the attachment id. The GET leaves the file alone; only
            // the form post below deletes the file and its row.
            await admin.GetAsync(Mgmt + "/edit?handler=DeleteFile&UserId=" + intFile);
            Assert.True(File.Exists(FilePath(intFile, "png")));
            await WebFactory.PostForm(admin, Mgmt + "/edit?handler=DeleteFile&UserId=" + intFile, new(), Edit + id);
            Assert.False(File.Exists(FilePath(intFile, "png")));
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsAttachment WHERE CmsPostId = @0", id));
        }

        [Fact]
        public async Task DeleteRemovesTheAlbumWithItsCommentsAndFiles()
        {
            long id = await CreateAlbum("Deleted album", ("deleted.png", "x"));
            long intFile = FileId(id, "deleted.png");
            HttpClient admin = await web.SignIn("admin", "admin123");
            await WebFactory.PostForm(admin, "/office/cms/gallery/read?id=" + id, new() { ["strContent"] = "Comment to go" });
            string url = Mgmt + "/delete?id=" + id + "&pager=1";
            await admin.GetAsync(url);
            // An ordinary member's post to the delete page is redirected to /denied, and the album
            // survives.
            Assert.Equal("/denied", (await WebFactory.PostForm(await Member(), url, new(), Mgmt)).Headers.Location.ToString());
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsPost WHERE CmsPostId = @0", id));
            // The administrator's post reports the deletion. The summed counts then prove the
            // post, its comments and its attachment rows are gone, and the file check covers the
            // stored picture.
            Assert.Contains("The album is deleted.", await (await WebFactory.PostForm(admin, url, new(), Mgmt)).Content.ReadAsStringAsync());
            Assert.Equal(0L, SqlDb.Scalar("SELECT (SELECT COUNT(*) FROM cmsPost WHERE CmsPostId = @0) + (SELECT COUNT(*) FROM cmsComment WHERE CmsPostId = @0) + (SELECT COUNT(*) FROM cmsAttachment WHERE CmsPostId = @0)", id));
            Assert.False(File.Exists(FilePath(intFile, "png")));
        }

        [Fact]
        public async Task ManageReadCountsTheViewAndListsFilesAndComments()
        {
            long id = await CreateAlbum("Managed read album", ("listed.png", "x"));
            await WebFactory.PostForm(await Member(), "/office/cms/gallery/read?id=" + id, new() { ["strContent"] = "Seen by the manager" });
            string html = await (await web.SignIn("admin", "admin123")).GetStringAsync(Mgmt + "/read?id=" + id);
            // The page must show three views after the member's comment on the read page and this
            // read by the administrator.
            Assert.Contains("Views: 3", html);
            Assert.Contains(">listed.png</a>", html);
            Assert.Contains("Seen by the manager", html);
        }

        [Fact]
        public async Task ManageReadAddsAndDeletesAComment()
        {
            long id = await CreateAlbum("Album with comments");
            HttpClient admin = await web.SignIn("admin", "admin123");
            string url = Mgmt + "/read?id=" + id;
            // action=addComment in the query string makes the post store the comment. The newline
            // in the text comes back as an encoded carriage return between the two lines.
            Assert.Contains("Line one&#xD;line two", await (await WebFactory.SendForm(admin, url, "action=addComment", new() { ["strContent"] = "Line one\nline two" })).Content.ReadAsStringAsync());
            // The same field without that action stores nothing, so the count below stays 1.
            await WebFactory.PostForm(admin, url, new() { ["strContent"] = "Not added without the action" });
            object intComment = SqlDb.Scalar("SELECT CmsCommentId FROM cmsComment WHERE CmsPostId = @0", id);
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsComment WHERE CmsPostId = @0", id));
            // A GET to DeleteReply leaves the comment, and only the form post with that handler
            // deletes it.
            await admin.GetAsync(url + "&handler=DeleteReply&postid=" + id + "&commentid=" + intComment);
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsComment WHERE CmsPostId = @0", id));
            Assert.Contains("The comment is deleted.", await (await WebFactory.SendForm(admin, url, "handler=DeleteReply", new())).Content.ReadAsStringAsync());
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM cmsComment WHERE CmsPostId = @0", id));
        }

        [Fact]
        public async Task ManageSlideshowShowsTheAlbumsPictures()
        {
            long id = await CreateAlbum("Managed slideshow", ("slide.png", "x"));
            string html = await (await web.SignIn("admin", "admin123")).GetStringAsync(Mgmt + "/slideshow?id=" + id + "&guid=" + Guid(id));
            Assert.Contains("<h1>Managed slideshow</h1>", html);
            Assert.Contains("/upload/attachment/cms/" + FileId(id, "slide.png") + "_M.png", html);
        }

        [Fact]
        public async Task UploadImageKeepsThePictureForTheNextAlbum()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The upload carries a guid and the file but no temp type. The returned url is checked
            // against the next album created, whose attachment the picture is expected to become,
            // stored under its attachment id with "_M".
            MultipartFormDataContent form = new MultipartFormDataContent { { new StringContent("guid"), "strTempGuid" }, { new ByteArrayContent(Encoding.UTF8.GetBytes("text picture")), "upload", "text.png" } };
            string url = JsonDocument.Parse(await (await admin.PostAsync(Mgmt + "/upload_image", form)).Content.ReadAsStringAsync()).RootElement.GetProperty("url").GetString();
            Assert.Equal("text picture", File.ReadAllText(WebFactory.RootPath + url));
            long id = await CreateAlbum("Album with the text picture");
            Assert.StartsWith("/upload/attachment/cms/" + FileId(id, "text.png") + "_M.png", url);
        }
    }
}
