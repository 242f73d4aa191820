/*
 * Tests the appearance settings pages and the anonymous /open endpoints that serve stored images,
 * styles and scripts and take hand signatures. Settings are checked both in the re-rendered page
 * and in system_config rows. StoreFile seeds stored files by pairing a document_file_parameter row
 * of module 325 with a file under sources/1/325. SignToken seeds signing links as run 41 plus a
 * token with an expiry. The image, css, js and signing requests go through an anonymous client, so
 * they are served without signing in.
 */
using System.Net;
using System.Text.Json;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class AppearanceTests(WebFactory web)
    {
        /// <summary>
        /// A short fixed byte array used as image content; tests compare served bytes against it
        /// exactly.
        /// </summary>
        static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };

        /// <summary>Saves the appearance form as the administrator, with a wallpaper when one is given; answers the page.</summary>
        async Task<string> SaveAppearance(HttpClient admin, string strLoginTitle, byte[] wallpaper = null)
        {
            // The antiforgery token is read from a fresh GET of the page; the wallpaper, when
            // given, is sent as the file part fileLoginWallpaper named wall.png.
            MultipartFormDataContent form = new MultipartFormDataContent
            {
                { new StringContent(WebFactory.Token(await admin.GetStringAsync("/system/appearance"))), "__RequestVerificationToken" },
                { new StringContent(strLoginTitle), "strLoginTitle" },
                { new StringContent("ICP-1"), "strIcpNumber" }
            };
            if (wallpaper != null)
                form.Add(new ByteArrayContent(wallpaper), "fileLoginWallpaper", "wall.png");
            return await (await admin.PostAsync("/system/appearance", form)).Content.ReadAsStringAsync();
        }

        /// <summary>
        /// The LOGINWALLPAPER value holds the wallpaper's file id after five leading characters,
        /// which are cut off; Substring throws on a value shorter than five, so this is called only
        /// while a wallpaper is set.
        /// </summary>
        static string WallpaperId() => SqlDb.Scalar("SELECT var_value FROM system_config WHERE var_name = 'LOGINWALLPAPER'").ToString().Substring(5);

        static async Task<string> DeleteWallpaper(HttpClient admin)
        {
            // The handler answers JSON whose oper property is success or error.
            HttpResponseMessage response = await WebFactory.PostForm(admin, "/system/appearance?handler=DeleteWallpaper", new(), "/system/appearance");
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("oper").GetString();
        }

        /// <summary>A file record of module 325 in folder "kept", with text as the file name's content.</summary>
        static long StoreFile(string strName, string text)
        {
            // The row's file_path is kept and its file_name is empty; LAST_INSERT_ID gives the id
            // that the file may be named after.
            long id = Convert.ToInt64(SqlDb.Scalar("INSERT INTO document_file_parameter (module_id, file_path, file_name) VALUES ('325', 'kept', ''); SELECT LAST_INSERT_ID()"));
            string strFolder = Path.Combine(WebFactory.RootPath, "sources/1/325/kept");
            Directory.CreateDirectory(strFolder);
            // {id} in strName becomes the new id, so {id}.png with id 17 is written as
            // sources/1/325/kept/17.png.
            File.WriteAllText(Path.Combine(strFolder, strName.Replace("{id}", id.ToString())), text);
            return id;
        }

        static void SignToken(string token, int minutes)
        {
            // REPLACE lets every call reuse run 41, named Purchase run, without a duplicate-key
            // failure.
            SqlDb.Execute("REPLACE INTO flow_run (RUN_ID, RUN_NAME) VALUES (41, 'Purchase run')");
            // The token expires the given minutes from now by the database clock; a negative count
            // makes it already expired.
            SqlDb.Execute("INSERT INTO esign_token (token, run_id, expire_time) VALUES (@0, 41, NOW() + INTERVAL @1 MINUTE)", token, minutes);
        }

        [Fact]
        public async Task AppearanceSavesTheSettingsAndKeepsTheWallpaperAsAServedImage()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            string html = await SaveAppearance(admin, "Welcome to FenraNia", Png);
            Assert.Contains("value=\"Welcome to FenraNia\"", html);
            Assert.Equal("ICP-1", SqlDb.Scalar("SELECT var_value FROM system_config WHERE var_name = 'ICPNUMBER'"));
            // The page links the wallpaper through /open/images with its file id, and an anonymous
            // client gets back the exact bytes uploaded.
            Assert.Contains("/open/images?id=" + WallpaperId(), html);
            Assert.Equal(Png, await web.Anonymous().GetByteArrayAsync("/open/images?id=" + WallpaperId()));
        }

        [Fact]
        public async Task AnUnsetSettingShowsItsDefaultAndASavedOneReplacesIt()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            SqlDb.Execute("DELETE FROM system_config WHERE var_name = 'LOGINTITLE'");
            // With the LOGINTITLE row deleted, the field shows the default ad102 until a save
            // replaces it.
            Assert.Contains("name=\"strLoginTitle\" value=\"ad102\"", await admin.GetStringAsync("/system/appearance"));
            await SaveAppearance(admin, "Branded title");
            Assert.Contains("name=\"strLoginTitle\" value=\"Branded title\"", await admin.GetStringAsync("/system/appearance"));
        }

        [Fact]
        public async Task DeleteWallpaperRemovesTheStoredFileAndBothRows()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            await SaveAppearance(admin, "Title", Png);
            string id = WallpaperId();
            Assert.Equal("success", await DeleteWallpaper(admin));
            // Deleting removes the file under sources/1/325/wallpaper and both database rows for
            // its id, and empties the LOGINWALLPAPER value while keeping its row.
            Assert.False(File.Exists(Path.Combine(WebFactory.RootPath, "sources/1/325/wallpaper", id + ".png")));
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM document_file_parameter WHERE document_file_id = @0", id));
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM document_file_attachment WHERE document_file_attachment_id = @0", id));
            Assert.Equal("", SqlDb.Scalar("SELECT var_value FROM system_config WHERE var_name = 'LOGINWALLPAPER'"));
        }

        [Fact]
        public async Task DeleteWallpaperAnswersErrorWhenNoneIsSet()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            SqlDb.Execute("DELETE FROM system_config WHERE var_name = 'LOGINWALLPAPER'");
            // With no LOGINWALLPAPER row, the handler answers error.
            Assert.Equal("error", await DeleteWallpaper(admin));
        }

        [Fact]
        public async Task OtherSavesTheLayoutAndShowsIt()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            HttpResponseMessage response = await WebFactory.PostForm(admin, "/system/appearance/other", new() { ["strHomeLayout"] = "right", ["isTopbarAbout"] = "false", ["strMenuWidth"] = "240", ["strOnlineNumber"] = "8", ["strDeptListWidth"] = "300", ["strHeight"] = "600", ["strWidth"] = "900" });
            string html = await response.Content.ReadAsStringAsync();
            Assert.Contains("The settings are saved.", html);
            // The answered page shows the saved layout as the checked choice.
            Assert.Contains("value=\"right\" checked", html);
            Assert.Contains("name=\"strMenuWidth\" value=\"240\"", await admin.GetStringAsync("/system/appearance/other"));
            // isTopbarAbout false is stored as False, the text form of a .NET bool.
            Assert.Equal("False", SqlDb.Scalar("SELECT var_value FROM system_config WHERE var_name = 'TOPBARABOUT'"));
        }

        [Fact]
        public async Task ImagesAnswersNotFoundForABadIdOrAMissingFile()
        {
            HttpClient guest = web.Anonymous();
            // An id that is not a number gives 404.
            Assert.Equal(HttpStatusCode.NotFound, (await guest.GetAsync("/open/images?id=abc")).StatusCode);
            long id = StoreFile("{id}.png", "image");
            // The row remains but its file is gone, which also gives 404.
            File.Delete(Path.Combine(WebFactory.RootPath, "sources/1/325/kept", id + ".png"));
            Assert.Equal(HttpStatusCode.NotFound, (await guest.GetAsync("/open/images?id=" + id)).StatusCode);
        }

        [Fact]
        public async Task ImagesServesAFileWhoseStoredPathNamesItBySignAndId()
        {
            long id = Convert.ToInt64(SqlDb.Scalar("INSERT INTO document_file_parameter (module_id, file_path, file_name) VALUES ('325', 'signs/{sign}.png', 'sign.png'); SELECT LAST_INSERT_ID()"));
            // The image is written both at signs/<id>.png, the stored path with {sign} replaced by
            // the id, and at the filestorage_path of the attachment row with the same id, so the
            // request succeeds by either route.
            foreach (string strFile in new[] { "signs/" + id + ".png", SqlDb.Scalar("SELECT filestorage_path FROM document_file_attachment WHERE document_file_attachment_id = @0", id).ToString() })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(WebFactory.RootPath, strFile)));
                File.WriteAllBytes(Path.Combine(WebFactory.RootPath, strFile), Png);
            }
            Assert.Equal(Png, await web.Anonymous().GetByteArrayAsync("/open/images?id=" + id));
        }

        [Fact]
        public async Task CssServesTheStoredStyles()
        {
            HttpClient guest = web.Anonymous();
            long id = StoreFile("{id}.css", "body { color: navy; }");
            HttpResponseMessage response = await guest.GetAsync("/open/css?id=" + id);
            // The stored .css file comes back with the text/css media type.
            Assert.Equal("text/css", response.Content.Headers.ContentType.MediaType);
            // Compared after Trim, so whitespace around the served text is not checked.
            Assert.Equal("body { color: navy; }", (await response.Content.ReadAsStringAsync()).Trim());
        }

        [Fact]
        public async Task JsServesTheStoredScriptByIdAndName()
        {
            HttpClient guest = web.Anonymous();
            long id = StoreFile("form.js", "let kept = 1;");
            // With name=form, the script is looked up as form.js in the record's kept folder.
            Assert.Equal("let kept = 1;", (await guest.GetStringAsync("/open/js?id=" + id + "&name=form")).Trim());
        }

        [Fact]
        public async Task ESignShowsTheRunAndKeepsTheSignature()
        {
            HttpClient guest = web.Anonymous();
            SignToken("live-token", 10);
            string html = await guest.GetStringAsync("/open/e?token=live-token");
            Assert.Contains("Purchase run", html);
            // The page names the run and links to its mobile view with run id 41.
            Assert.Contains("/mobile/web/flow/list/get?id=41", html);
            HttpResponseMessage response = await WebFactory.PostForm(guest, "/open/e?token=live-token", new() { ["strHandSignData"] = "data:image/png;base64,AAAA" });
            Assert.Contains("The signature is kept.", await response.Content.ReadAsStringAsync());
            // The posted data URL is stored unchanged as the token's signature.
            Assert.Equal("data:image/png;base64,AAAA", SqlDb.Scalar("SELECT signature FROM esign_token WHERE token = 'live-token'"));
        }

        [Fact]
        public async Task ASpentOrExpiredTokenShowsTheMessageAndStoresNothing()
        {
            HttpClient guest = web.Anonymous();
            SignToken("spent-token", 10);
            // Setting a signature marks the token spent, and expired-token gets an expiry one
            // minute in the past.
            SqlDb.Execute("UPDATE esign_token SET signature = 'first' WHERE token = 'spent-token'");
            SignToken("expired-token", -1);
            SignToken("form-token", 10);
            // The antiforgery token is taken from a valid link's page and reused for both refused
            // posts.
            string html = await guest.GetStringAsync("/open/e?token=form-token");
            foreach (string token in new[] { "spent-token", "expired-token" })
            {
                HttpResponseMessage response = await guest.PostAsync("/open/e?token=" + token, new FormUrlEncodedContent(new Dictionary<string, string> { ["__RequestVerificationToken"] = WebFactory.Token(html), ["strHandSignData"] = "second" }));
                Assert.Contains("This signing link is unknown, used or expired.", await response.Content.ReadAsStringAsync());
            }
            // Neither refused post stored its signature.
            Assert.Equal(0L, SqlDb.Scalar("SELECT COUNT(*) FROM esign_token WHERE signature = 'second'"));
        }
    }
}
