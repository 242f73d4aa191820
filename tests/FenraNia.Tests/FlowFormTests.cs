/*
 * Exercises the flow form pages: the category list, creating and editing a form row, preview and
 * seal through the flow API, XML export, and attachment download and image serving from the local
 * store, S3 and Azure Blob. It also covers image upload and the control dialogs. Most tests sign
 * in as the administrator, insert a form row directly with NewForm and then compare page HTML with
 * the form table. SignInWithFlowApi builds a second host whose FlowApiUrl points at itself and
 * whose default HttpClient runs through the in-memory test server, so pages that call the API are
 * answered by the same program. Attachment writes a file and a matching form_attachment row, which
 * the download and images addresses then read.
 */
using System.Net;
using Amazon.S3;
using Amazon.S3.Model;
using Azure.Storage.Blobs;
using Microsoft.Extensions.Configuration;
using FenraNia.Code;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class FlowFormTests(WebFactory web)
    {
        static object Value(string strSql, params object[] args) => SqlDb.Scalar(strSql, args);

        /// <summary>
        /// Inserts a form row with fixed HTML and returns its new id from LAST_INSERT_ID in the
        /// same command. intSort sets FORM_SORT, the field the sort_id filter matches.
        /// </summary>
        static int NewForm(string strName, int intSort = 0) =>
            Convert.ToInt32(Value("INSERT INTO form (FORM_NAME, FORM_SORT, FORM_HTML) VALUES (@0, @1, '<p>html</p>'); SELECT LAST_INSERT_ID()", strName, intSort));

        /// <summary>The eight custom margins (DOCX and PDF, four sides), each named by name(kind, side).</summary>
        static Dictionary<string, string> Margins(Func<string, string, string> name, string strValue) =>
            (from kind in new[] { "Docx", "Pdf" } from side in new[] { "Top", "Bottom", "Left", "Right" } select name(kind, side)).ToDictionary(key => key, _ => strValue);

        /// <summary>Signs in as the administrator, with a file of the local store and its attachment row.</summary>
        async Task<HttpClient> Attachment(string strId, string strContent)
        {
            Directory.CreateDirectory(Path.Combine(WebFactory.RootPath, "upload/form/1/2"));
            // The file is named after the attachment id plus the extension that the row below
            // records.
            File.WriteAllText(Path.Combine(WebFactory.RootPath, "upload/form/1/2", strId + ".png"), strContent);
            SqlDb.Execute("INSERT INTO form_attachment (id, form_id, flow_id, process_id, file_extension) VALUES (@0, 1, 1, 2, 'png')", strId);
            return await web.SignIn("admin", "admin123");
        }

        [Fact]
        public async Task IndexShowsTheFormsOfTheCategoryWithTheirFlows()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            NewForm("Form of another category", 99);
            string html = await admin.GetStringAsync("/flow/form?sort_id=1");
            // Each row shows the form name, its culture and the flow that uses it, here the leave
            // form in category 1.
            Assert.Contains("<td>Leave form</td><td>en_US</td><td>Leave request", html);
            Assert.DoesNotContain("Form of another category", html);
            // Without sort_id, every category is listed.
            Assert.Contains("Form of another category", await admin.GetStringAsync("/flow/form"));
        }

        [Fact]
        public async Task NewStoresTheForm()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The new page names its inputs str{kind}CustomMargins{side}, such as
            // strPdfCustomMarginsRight.
            Dictionary<string, string> fields = Margins((kind, side) => $"str{kind}CustomMargins{side}", "20");
            fields["strFormName"] = "Expense claim";
            fields["strCulture"] = "zh_TW";
            fields["strDocxPageSize"] = "A3";
            HttpResponseMessage response = await WebFactory.PostForm(admin, "/flow/form/new", fields);
            Assert.Contains("MsgSaveSuccessed", await response.Content.ReadAsStringAsync());
            Assert.Equal("zh_TW A3", Value("SELECT CONCAT(FORM_CULTURE, ' ', DOCX_PAGE_SIZE) FROM form WHERE FORM_NAME = 'Expense claim'"));
            // Margins are stored as numbers inside the FORM_ATTRIBUTES JSON, so "20" is saved as
            // 20.
            Assert.Contains("\"PdfCustomMarginsRight\":20", (string)Value("SELECT FORM_ATTRIBUTES FROM form WHERE FORM_NAME = 'Expense claim'"));
        }

        [Fact]
        public async Task EditLoadsAndSavesTheSettings()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            int id = NewForm("Form to edit");
            string url = "/flow/form/edit?form_id=" + id;
            Assert.Contains("name=\"form_name\" value=\"Form to edit\"", await admin.GetStringAsync(url));
            // The edit page uses lower-case snake names instead, and "0030" tests how a padded
            // value comes back.
            Dictionary<string, string> fields = Margins((kind, side) => $"{kind}_custom_margins_{side}".ToLower(), "0030");
            fields["form_name"] = "Form edited";
            fields["culture"] = "ja_JP";
            // old_form_culture carries the form's previous culture, en_US for rows that NewForm
            // creates.
            fields["old_form_culture"] = "en_US";
            fields["pdf_page_size"] = "B5";
            Assert.Contains("MsgSaveSuccessed", await (await WebFactory.PostForm(admin, url, fields)).Content.ReadAsStringAsync());
            Assert.Equal("Form edited ja_JP B5", Value("SELECT CONCAT(FORM_NAME, ' ', FORM_CULTURE, ' ', PDF_PAGE_SIZE) FROM form WHERE FORM_ID = @0", id));
            // The stored margins come back padded to the width of the page-size texts.
            Assert.Contains("name=\"docx_custom_margins_top\" value=\"0030\"", await admin.GetStringAsync(url));
        }

        [Fact]
        public async Task EditWithANonNumericMarginSavesNothingAndShowsTheError()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            int id = NewForm("Form kept");
            Dictionary<string, string> fields = Margins((kind, side) => $"{kind}_custom_margins_{side}".ToLower(), "10");
            fields["form_name"] = "Form changed";
            // One non-numeric margin makes the whole save fail with the parse message, and the
            // name change is not stored.
            fields["pdf_custom_margins_left"] = "ten";
            string html = await (await WebFactory.PostForm(admin, "/flow/form/edit?form_id=" + id, fields)).Content.ReadAsStringAsync();
            Assert.Contains("was not in a correct format", html);
            Assert.Equal("Form kept", Value("SELECT FORM_NAME FROM form WHERE FORM_ID = @0", id));
        }

        /// <summary>Signs in as the administrator to the program whose FlowApiUrl is the program itself.</summary>
        internal static async Task<HttpClient> SignInWithFlowApi(WebFactory web)
        {
            // api starts as null because the handler factory below refers to it; that delegate
            // runs only when a client's handler is built, and api is set by then.
            WebApplicationFactory<Program> api = null;
            api = web.WithWebHostBuilder(builder =>
            {
                builder.UseSetting("FlowApiUrl", "http://localhost/FenraNia/FlowAPI/");
                // The default HttpClient runs through the test server's in-memory handler, so
                // calls to the API stay inside this process.
                builder.ConfigureServices(services => services.AddHttpClient(Options.DefaultName).ConfigurePrimaryHttpMessageHandler(() => api.Server.CreateHandler()));
            });
            return await WebFactory.SignIn(api, "admin", "admin123");
        }

        [Fact]
        public async Task ViewShowsTheFormFromTheFlowApi()
        {
            HttpClient admin = await SignInWithFlowApi(web);
            string html = await admin.GetStringAsync("/flow/form/view?form_id=" + NewForm("Preview form"));
            Assert.Contains("<h1>Preview form</h1>", html);
            Assert.Contains("<p>html</p>", html);
            // The view shows the form name, its stored HTML and its culture in the page script.
            Assert.Contains("var c = \"en_US\";", html);
            // A form that the API can't give: the error goes to the message page.
            HttpResponseMessage response = await admin.GetAsync("/flow/form/view?form_id=0");
            // The failed view redirects, its relative Location is resolved against the view
            // address, and the message page shows the encoded api_failed text.
            Assert.Contains("api_failed&lt;br /&gt;", await admin.GetStringAsync(new Uri(new Uri("http://localhost/flow/form/view"), response.Headers.Location)));
        }

        [Fact]
        public async Task ExportAnswersTheFormDefinition()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            HttpResponseMessage response = await admin.GetAsync("/flow/form/export?form_id=" + NewForm("Exported form"));
            // The file name carries the new form's id, which is the highest FORM_ID.
            Assert.Equal("form_" + Value("SELECT MAX(FORM_ID) FROM form") + ".xml", response.Content.Headers.ContentDisposition.FileName);
            Assert.Contains("<FORM_NAME>Exported form</FORM_NAME>", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task DownloadSendsTheStoredFileAndRefusesABadId()
        {
            HttpClient admin = await Attachment("dl1", "stored file");
            HttpResponseMessage response = await admin.GetAsync("/flow/form/download?attach_id=dl1");
            Assert.Equal("dl1.png", response.Content.Headers.ContentDisposition.FileName);
            Assert.Equal("stored file", await response.Content.ReadAsStringAsync());
            // An id that encodes ../ is refused with 400 and nothing is read.
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.GetAsync("/flow/form/download?attach_id=..%2Fdl1")).StatusCode);
        }

        [Fact]
        public async Task ImagesAnswersTheImageAndNothingOutsideItsFolder()
        {
            HttpClient admin = await Attachment("img1", "image bytes");
            HttpResponseMessage response = await admin.GetAsync("/flow/form/images?id=img1");
            Assert.Equal("image/png", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("image bytes", await response.Content.ReadAsStringAsync());
            // An id that climbs with ../ segments to the same stored file gets none of its
            // content.
            Assert.DoesNotContain("image bytes", await admin.GetStringAsync("/flow/form/images?id=..%2F..%2Fupload%2Fform%2F1%2F2%2Fimg1.png"));
        }

        /// <summary>Needs scripts/stores: S3 on moto_server (its endpoint from AWS_ENDPOINT_URL_S3), Azure Blob on Azurite.</summary>
        [Fact]
        public async Task ImagesFetchesFromTheS3AndBlobStores()
        {
            // Sets the local S3 endpoint when the environment has none, and keeps any value
            // already there.
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3") ?? "http://127.0.0.1:5090");
            using (AmazonS3Client s3 = new AmazonS3Client("fenrania", "fenrania", Amazon.RegionEndpoint.USEast1))
            {
                await s3.PutBucketAsync("fenrania");
                // The object key puts 1/1/2 before the file name, the same layout as the blob
                // below, and the images address reads from it.
                await s3.PutObjectAsync(new PutObjectRequest { BucketName = "fenrania", Key = "1/1/2/s3img.png", ContentBody = "from S3" });
            }
            IConfiguration config = web.Services.GetRequiredService<IConfiguration>();
            // The container uses the program's own configured connection string, so the test and
            // the program see the same store.
            BlobContainerClient container = new BlobServiceClient(config["AppSetting:StorageConnectionString"]).GetBlobContainerClient("fenrania");
            await container.CreateIfNotExistsAsync();
            await container.GetBlobClient("1/1/2/blobimg.png").UploadAsync(BinaryData.FromString("from the blob"), true);
            // Each pass adds an attachment row, signs in to a host whose StorageKind selects that
            // store and expects the store's content back.
            foreach ((string strKind, string strId, string strContent) in new[] { ("AWS_S3", "s3img", "from S3"), ("Azure_Blob", "blobimg", "from the blob") })
            {
                SqlDb.Execute("INSERT INTO form_attachment (id, form_id, flow_id, process_id, file_extension) VALUES (@0, 1, 1, 2, 'png')", strId);
                HttpClient admin = await WebFactory.SignIn(web.WithWebHostBuilder(builder => builder.UseSetting("AppSetting:StorageKind", strKind)), "admin", "admin123");
                Assert.Equal(strContent, await admin.GetStringAsync("/flow/form/images?id=" + strId));
            }
        }

        [Fact]
        public async Task UploadImageStoresTheFileAndASecondOfOneNameAsName_1()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            // Each call posts the same file name in the upload field.
            async Task<string> Upload() => await (await admin.PostAsync("/flow/form/upload_image",
                new MultipartFormDataContent { { new ByteArrayContent("picture"u8.ToArray()), "upload", "same.png" } })).Content.ReadAsStringAsync();
            Assert.StartsWith("['info'] = 'success';", await Upload());
            // The second answer carries the _1 suffix in escaped form, because same.png already
            // exists.
            Assert.Contains("\\u005F\\u0031", await Upload());
            string folder = Path.Combine(WebFactory.RootPath, "FenraNia/FlowAPI/form/control/image/upload");
            Assert.Equal("picture", File.ReadAllText(Path.Combine(folder, "same_1.png")));
            // The first file is served as static content under the same path.
            Assert.Equal("picture", await admin.GetStringAsync("/FenraNia/FlowAPI/form/control/image/upload/same.png"));
        }

        [Fact]
        public async Task UploadImageKeepsNoFileThatIsNoImage()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            HttpResponseMessage response = await admin.PostAsync("/flow/form/upload_image",
                new MultipartFormDataContent { { new ByteArrayContent("notes"u8.ToArray()), "upload", "notes.html" } });
            // A non-image extension is refused with image_upload_failed, and no file is written.
            Assert.Equal("image_upload_failed", await response.Content.ReadAsStringAsync());
            Assert.False(File.Exists(Path.Combine(WebFactory.RootPath, "FenraNia/FlowAPI/form/control/image/upload/notes.html")));
        }

        [Fact]
        public async Task SealRecordsTheAdministratorsSealShowsTheFormAndRefusesTheUser()
        {
            HttpClient admin = await SignInWithFlowApi(web);
            HttpClient user = await web.SignIn("user", "user123");
            int id = NewForm("Sealed form");
            HttpResponseMessage response = await admin.GetAsync($"/flow/form/seal?form_id={id}&sort_id=1");
            // Sealing redirects to the form's view, which shows the form.
            Assert.Contains("<h1>Sealed form</h1>", await admin.GetStringAsync(response.Headers.Location.OriginalString));
            // The seal row records user 1 and category 1.
            Assert.Equal("1 1", Value("SELECT CONCAT(user_id, ' ', sort_id) FROM form_seal WHERE form_id = @0", id));
            Assert.Contains("error_auth", await user.GetStringAsync($"/flow/form/seal?form_id={id}&sort_id=1"));
            // The user is refused, and no second seal row is added.
            Assert.Equal(1L, Value("SELECT COUNT(*) FROM form_seal WHERE form_id = @0", id));
        }

        [Fact]
        public async Task ControlDialogsOpen()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            // Each control dialog must render with the control's name as its heading.
            foreach (string control in new[] { "attachment", "calc", "checkbox", "esign", "image", "listview" })
                Assert.Contains("<h1>" + control + "</h1>", await admin.GetStringAsync("/flow/form/controls/" + control));
        }
    }
}
