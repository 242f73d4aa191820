/*
 * Drives the flow list pages end to end through signed-in HTTP clients against the live database,
 * and checks both the returned text and the rows an action leaves behind. Each test seeds its own
 * run with NewRun, which writes a flow_run row and one flow_run_process row per step straight
 * through SqlDb, so no two tests share a run id. Most actions are tried twice: a GET that must
 * change nothing, then a POST carrying an anti-forgery token lifted from a page, after which Value
 * queries confirm the effect. Attachment tests also inspect the files under the upload folder, and
 * the Js tests build the guid that locates a stored file themselves.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Amazon.S3;
using Amazon.S3.Model;
using Azure.Storage.Blobs;
using FenraNia.Code;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FenraNia.Tests
{
    /// <summary>
    /// Joining the "web" collection makes xUnit run these tests one at a time together with the
    /// collection's other classes, and pass each the shared WebFactory through the primary
    /// constructor. This matters because the tests change process-wide state such as the default
    /// thread culture and environment variables.
    /// </summary>
    [Collection("web")]
    public class FlowListTests(WebFactory web)
    {
        /// <summary>
        /// END_TIME given to runs that are still open; runs seeded as finished get DateTime.Now
        /// instead.
        /// </summary>
        const string Open = "0000-00-00 00:00:00";

        /// <summary>A run of the seeded flow begun by the ordinary user, with its steps (number, user, OP_FLAG, PRCS_FLAG).</summary>
        internal static long NewRun(int intRunFlag, object endTime, int? deleteFlag, params (int prcs, string user, int op, int flag)[] steps)
        {
            // The run's PRCS_ID is steps.Length, so with steps numbered from 1 it points at the
            // last step. RUN_NAME starts empty because the name needs the id, which exists only
            // after the insert. A null deleteFlag leaves DELETE_FLAG NULL. For example, NewRun(1,
            // Open, null, (1, "2", 1, 1)) gives an open run at step 1 with one step held by user
            // "2".
            long id = Convert.ToInt64(SqlDb.Scalar("INSERT INTO flow_run (RUN_NAME, FLOW_ID, BEGIN_USER, BEGIN_TIME, END_TIME, PRCS_ID, PRCS_FLAG, DELETE_FLAG)" +
                " VALUES ('', 1, '2', NOW(), @0, @1, @2, @3); SELECT LAST_INSERT_ID()", endTime, steps.Length, intRunFlag, deleteFlag));
            SqlDb.Execute("UPDATE flow_run SET RUN_NAME = CONCAT('Run ', RUN_ID) WHERE RUN_ID = @0", id);
            // @1 fills both PRCS_ID and FLOW_PRCS, so step n always sits on flow node n; every
            // step takes the run's deleteFlag.
            foreach (var step in steps)
                SqlDb.Execute("INSERT INTO flow_run_process (RUN_ID, PRCS_ID, FLOW_ID, FLOW_PRCS, USER_ID, OP_FLAG, PRCS_FLAG, DELETE_FLAG) VALUES (@0, @1, 1, @1, @2, @3, @4, @5)",
                    id, step.prcs, step.user, step.op, step.flag, deleteFlag);
            return id;
        }

        /// <summary>
        /// Returns the raw boxed scalar. The expected literals carry the type each column comes
        /// back as (1L for COUNT, 3 for PRCS_FLAG, "1" for ids), because boxed values of different
        /// types never compare equal.
        /// </summary>
        static object Value(string strSql, params object[] args) => SqlDb.Scalar(strSql, args);

        /// <summary>
        /// Signs in one after the other: the ordinary user, who is user "2" in the listings, and
        /// the administrator, user "1".
        /// </summary>
        async Task<(HttpClient user, HttpClient admin)> SignInBoth() => (await web.SignIn("user", "user123"), await web.SignIn("admin", "admin123"));

        async Task<long> Upload(HttpClient client, long runId, string strName)
        {
            // The GET on the same URL yields the token for the multipart post; item_id is always 1
            // here.
            string url = "/flow/list/upload/attachment?id=" + runId + "&item_id=1";
            MultipartFormDataContent form = new MultipartFormDataContent
            {
                { new StringContent(WebFactory.Token(await client.GetStringAsync(url))), "__RequestVerificationToken" },
                { new StringContent("attached text"), "uploadFiles", strName }
            };
            // The answer is the new attachment ids, each followed by a comma. With one file, "17,"
            // trims to "17". Only one file is sent, so a single id always parses.
            string ids = await (await client.PostAsync(url, form)).Content.ReadAsStringAsync();
            return long.Parse(ids.TrimEnd(','));
        }

        /// <summary>The post of a run's action, with the token of the user's list.</summary>
        static async Task<string> Click(HttpClient client, string url) => await (await WebFactory.PostForm(client, url, new(), "/flow/list/my")).Content.ReadAsStringAsync();

        /// <summary>
        /// Stored files are named "&lt;attachId&gt;_&lt;original name&gt;" under upload/flow of the
        /// web root.
        /// </summary>
        static string FlowFile(string strName) => Path.Combine(WebFactory.RootPath, "upload/flow", strName);

        [Fact]
        public async Task ToDoListAnswersTheRowsOfTheUsersSteps()
        {
            (HttpClient user, _) = await SignInBoth();
            // One open run whose only step is held by user "2" with flags 1 and 1, so it shows
            // among that user's pending rows.
            long id = NewRun(1, Open, null, (1, "2", 1, 1));
            Assert.Contains("010001 Leave request", await user.GetStringAsync("/flow/list?flow_id=1"));
            // The List handler with status=0 renders one row per run: the run id, the step number
            // and the handler's name.
            Assert.Contains("<tr><td>" + id + "</td><td>1</td><td>Ordinary User</td></tr>", await user.GetStringAsync("/flow/list?handler=List&flowid=1&status=0"));
        }

        [Fact]
        public async Task TodoIdSendsToTheToDoListOfTheUser()
        {
            (HttpClient user, _) = await SignInBoth();
            long id = NewRun(1, Open, null, (1, "2", 1, 1));
            // The Location header is read directly, so the client does not follow the redirect.
            HttpResponseMessage response = await user.GetAsync("/flow/list/todo_id?flow_id=1");
            Assert.Equal("/flow/list/todo_list", response.Headers.Location.OriginalString);
            Assert.Contains("<tr><td>" + id + "</td>", await user.GetStringAsync("/flow/list/todo_list"));
        }

        [Fact]
        public async Task MyRunsListsTheUsersFinishedRunsWithAPagerAndDeletesAFlaggedOne()
        {
            (HttpClient user, _) = await SignInBoth();
            // Deleted at its first step, the run is listed by the user's second step.
            long id = NewRun(4, DateTime.Now, 1, (1, "2", 1, 4), (2, "2", 1, 4));
            // This step keeps DELETE_FLAG 0 while step 1 keeps 1.
            SqlDb.Execute("UPDATE flow_run_process SET DELETE_FLAG = 0 WHERE RUN_ID = @0 AND PRCS_ID = 2", id);
            // pager=1 asks for a paged list, and the current page number appears in bold.
            string html = await user.GetStringAsync("/flow/list/my?pager=1");
            Assert.Contains("Run " + id, html);
            Assert.Contains("<b>1</b>", html);
            // The request that a click on the row's Delete link makes.
            Assert.Contains($"<a class=\"DeleteAction\" href=\"\" run_id={id} ", html);
            Assert.Contains("fetch('/flow/list/delete?run_id=' + link.getAttribute('run_id'), { method: 'POST', headers: { RequestVerificationToken: ", html);
            // A plain GET on the delete URL must leave the run in place; only the POST below
            // removes it.
            await user.GetStringAsync("/flow/list/delete?run_id=" + id);
            Assert.Equal(1L, Value("SELECT COUNT(*) FROM flow_run WHERE RUN_ID = @0", id));
            // The token travels in the RequestVerificationToken header, the same way the page's
            // fetch call sends it.
            HttpRequestMessage request = new(HttpMethod.Post, "/flow/list/delete?run_id=" + id) { Headers = { { "RequestVerificationToken", WebFactory.Token(html) } } };
            Assert.Contains("operation_success", await (await user.SendAsync(request)).Content.ReadAsStringAsync());
            // Both the run and all of its step rows are gone after a successful delete.
            Assert.Equal(0L, Value("SELECT COUNT(*) FROM flow_run_process WHERE RUN_ID = @0", id));
            Assert.Equal(0L, Value("SELECT COUNT(*) FROM flow_run WHERE RUN_ID = @0", id));
        }

        [Fact]
        public async Task RecentListsTheRunsAndTheFlows()
        {
            (HttpClient user, _) = await SignInBoth();
            long id = NewRun(4, DateTime.Now, null, (1, "2", 1, 4));
            // An empty id still renders the flow filter.
            string html = await user.GetStringAsync("/flow/list/recent?id=");
            Assert.Contains("Run " + id, html);
            Assert.Contains("<option value=\"1\">Leave request</option>", html);
            // Its link names a page as X.html: the ordinary user's to-do page, which sends on to the list.
            HttpResponseMessage response = await user.GetAsync("/flow/list/" + html.Split("<p><a href=\"")[1].Split('"')[0]);
            Assert.Equal("/flow/list/todo_list", response.Headers.Location.OriginalString);
            // Opened from the list's link, without a category.
            Assert.Contains("<option value=\"\">label_btn_flow_query_all_categories</option>", await user.GetStringAsync("/flow/list/recent"));
        }

        [Fact]
        public async Task CallbackRetractsTheRunToTheFirstStep()
        {
            (HttpClient user, _) = await SignInBoth();
            long id = NewRun(1, Open, null, (1, "2", 2, 4), (2, "1", 1, 1));
            // The GET only shows the page; both steps remain until the POST.
            await user.GetStringAsync("/flow/list/callback?run_id=" + id);
            Assert.Equal(2L, Value("SELECT COUNT(*) FROM flow_run_process WHERE RUN_ID = @0", id));
            // Step 1 was done by user "2", and step 2 is still pending for user "1".
            Assert.Contains("operation_success", await Click(user, "/flow/list/callback?run_id=" + id));
            Assert.Equal(1L, Value("SELECT COUNT(*) FROM flow_run_process WHERE RUN_ID = @0", id));
            // The retraction removes step 2 and puts the run back at step 1, aimed at user "2".
            Assert.Equal("2", Value("SELECT TO_ID FROM flow_run WHERE RUN_ID = @0 AND PRCS_ID = 1", id));
        }

        [Fact]
        public async Task OnlyTheCreatorRetractsAndNotAfterTheNextStepIsDone()
        {
            (HttpClient user, HttpClient admin) = await SignInBoth();
            long id = NewRun(1, Open, null, (1, "2", 2, 4), (2, "1", 1, 1));
            // The administrator did not begin the run, so the request is refused before anything
            // changes.
            Assert.Contains("only_the_user_who_created", await Click(admin, "/flow/list/callback?run_id=" + id));
            // Once the next step's PRCS_FLAG is 4, the creator's retraction is refused too, and
            // both steps survive.
            SqlDb.Execute("UPDATE flow_run_process SET PRCS_FLAG = 4 WHERE RUN_ID = @0 AND PRCS_ID = 2", id);
            Assert.Contains("you_have_changed_the_data", await Click(user, "/flow/list/callback?run_id=" + id));
            Assert.Equal(2L, Value("SELECT COUNT(*) FROM flow_run_process WHERE RUN_ID = @0", id));
        }

        [Fact]
        public async Task DataFinishEndsTheRunForTheAdministrator()
        {
            (_, HttpClient admin) = await SignInBoth();
            long id = NewRun(3, Open, null, (1, "2", 2, 4), (2, "1", 1, 2));
            // The GET must leave the run's PRCS_FLAG at 3.
            await admin.GetStringAsync("/flow/list/data_finish?run_id=" + id);
            Assert.Equal(3, Value("SELECT PRCS_FLAG FROM flow_run WHERE RUN_ID = @0", id));
            // On a server whose culture counts years in another calendar (the Thai year is 543 more).
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("th-TH");
            try
            {
                Assert.Contains("the_workflow_was_forced_to_end", await Click(admin, "/flow/list/data_finish?run_id=" + id));
            }
            finally
            {
                // Null restores the system culture, so later tests in the collection are
                // unaffected even when the assertion throws.
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
            // The one-day window around NOW() only matches an END_TIME written in the Gregorian
            // year; a year taken from the Thai calendar would fall far outside it.
            Assert.Equal(4, Value("SELECT PRCS_FLAG FROM flow_run WHERE RUN_ID = @0 AND END_TIME BETWEEN NOW() - INTERVAL 1 DAY AND NOW() + INTERVAL 1 DAY", id));
        }

        [Fact]
        public async Task DeleteRefusesAnUnflaggedOrAnOpenRun()
        {
            (HttpClient user, _) = await SignInBoth();
            // A finished run whose DELETE_FLAG is NULL.
            long unflagged = NewRun(4, DateTime.Now, null, (1, "2", 1, 4));
            // A run flagged for deletion but still open, with its step at PRCS_FLAG 2.
            long open = NewRun(1, Open, 1, (1, "2", 1, 2));
            Assert.Contains("status_updated_cannot_be_deleted", await Click(user, "/flow/list/delete?run_id=" + unflagged));
            Assert.Contains("status_updated_cannot_be_deleted", await Click(user, "/flow/list/delete?run_id=" + open));
            // Both refusals leave their runs in place.
            Assert.Equal(2L, Value("SELECT COUNT(*) FROM flow_run WHERE RUN_ID IN (@0, @1)", unflagged, open));
        }

        [Fact]
        public async Task CommentDoneEndsTheCountersign()
        {
            (_, HttpClient admin) = await SignInBoth();
            // Step 2 holds PRCS_FLAG 12, and the action looks for that value.
            long id = NewRun(2, Open, null, (1, "2", 2, 4), (2, "1", 1, 12));
            // The GET must leave the step at 12; the POST turns it into 4.
            await admin.GetStringAsync("/flow/list/fixup_comment_done?run_id=" + id);
            Assert.Equal(12, Value("SELECT PRCS_FLAG FROM flow_run_process WHERE RUN_ID = @0 AND PRCS_ID = 2", id));
            Assert.Contains("operation_success", await Click(admin, "/flow/list/fixup_comment_done?run_id=" + id));
            Assert.Equal(4, Value("SELECT PRCS_FLAG FROM flow_run_process WHERE RUN_ID = @0 AND PRCS_ID = 2", id));
        }

        [Fact]
        public async Task ClosingARunWithNoStepAtCountersignFails()
        {
            (_, HttpClient admin) = await SignInBoth();
            // The only step has PRCS_FLAG 2, so there is nothing to close.
            long id = NewRun(2, Open, null, (1, "2", 1, 2));
            Assert.Contains("execution_failed", await Click(admin, "/flow/list/fixup_comment_done?run_id=" + id));
        }

        [Fact]
        public async Task FixupBackRollsTheRunBackToTheChosenStepAndLogsIt()
        {
            (_, HttpClient admin) = await SignInBoth();
            long id = NewRun(3, Open, null, (1, "2", 2, 4), (2, "1", 1, 4));
            string url = "/flow/list/fixup_back?run_id=" + id;
            // The form offers each earlier step as "<number>(<name>)", and the post sends that
            // text back as strPrcsId.
            Assert.Contains("value=\"1(Apply)\"", await admin.GetStringAsync(url));
            HttpResponseMessage response = await WebFactory.PostForm(admin, url, new() { ["strPrcsId"] = "1(Apply)", ["isNotification"] = "true" });
            Assert.Contains("operation_success", await response.Content.ReadAsStringAsync());
            // Step 1 is recreated as pending (OP_FLAG 1, PRCS_FLAG 1), and step 2 is removed.
            Assert.Equal(1L, Value("SELECT COUNT(*) FROM flow_run_process WHERE RUN_ID = @0 AND PRCS_ID = 1 AND OP_FLAG = 1 AND PRCS_FLAG = 1", id));
            Assert.Equal(0L, Value("SELECT COUNT(*) FROM flow_run_process WHERE RUN_ID = @0 AND PRCS_ID = 2", id));
            // The log row records the rollback with OP_FLAG 2 from step 2 to step 1, by the
            // administrator.
            Assert.Equal("1", Value("SELECT USER_ID FROM flow_run_log WHERE RUN_ID = @0 AND OP_FLAG = 2 AND FROM_PRCS = 2 AND FLOW_PRCS = 1", id));
            // With isNotification true, user "2" receives a message from user "1" whose subject
            // names the run and the target step.
            Assert.Equal(1L, Value("SELECT COUNT(*) FROM sys_email_inbox WHERE to_id = 2 AND from_id = 1 AND subject = @0", "Run " + id + ": rollback_to_the_step 1(Apply)"));
        }

        [Fact]
        public async Task FixupEntrustHandsTheUsersStepToAnother()
        {
            (HttpClient user, _) = await SignInBoth();
            long id = NewRun(1, Open, null, (1, "2", 1, 1));
            string url = "/flow/list/fixup_entrust?run_id=" + id;
            // strToUserId names the user who receives the step.
            HttpResponseMessage response = await WebFactory.PostForm(user, url, new() { ["strToUserId"] = "1" });
            Assert.Contains("operation_success", await response.Content.ReadAsStringAsync());
            Assert.Equal("1", Value("SELECT USER_ID FROM flow_run_process WHERE RUN_ID = @0", id));
            // Once the step is delegated, a later GET of the page reports the delegation.
            Assert.Contains("this_workflow_has_been_delegated_to1", await user.GetStringAsync(url));
        }

        [Fact]
        public async Task UploadKeepsTheFilesAndTheCreatorRemovesOne()
        {
            (HttpClient user, _) = await SignInBoth();
            long id = NewRun(1, Open, null, (1, "2", 1, 1));
            long attachId = await Upload(user, id, "form.txt");
            // The run's ATTACHMENT_ID holds the comma-terminated list of its attachment ids.
            Assert.Equal(attachId + ",", Value("SELECT ATTACHMENT_ID FROM flow_run WHERE RUN_ID = @0", id));
            Assert.Equal("attached text", File.ReadAllText(FlowFile(attachId + "_form.txt")));
            string url = $"/flow/list/upload/attachment?handler=Remove&id={id}&attach={attachId}&file={attachId}_form.txt";
            // A GET of the Remove handler must leave the file where it is.
            await user.GetStringAsync(url);
            Assert.True(File.Exists(FlowFile(attachId + "_form.txt")));
            await Click(user, url);
            Assert.False(File.Exists(FlowFile(attachId + "_form.txt")));
            // The POST does not delete the data; it renames the file by appending "." and the run
            // id.
            Assert.True(File.Exists(FlowFile(attachId + "_form.txt." + id)));
        }

        [Fact]
        public async Task RemoveRefusesAUserWhoDidNotCreateTheRun()
        {
            (HttpClient user, HttpClient admin) = await SignInBoth();
            long id = NewRun(1, Open, null, (1, "2", 1, 1));
            long attachId = await Upload(user, id, "kept.txt");
            // The refusal is compared as the exact plain text the handler returns. The file stays
            // because the administrator did not begin the run.
            Assert.Equal("您没有删除该附件的权限", await Click(admin, $"/flow/list/upload/attachment?handler=Remove&id={id}&attach={attachId}&file={attachId}_kept.txt"));
            Assert.True(File.Exists(FlowFile(attachId + "_kept.txt")));
        }

        [Fact]
        public async Task DeleteAttachAndDeleteCommentAttachDeleteTheFilesAndTheirRows()
        {
            (HttpClient user, _) = await SignInBoth();
            long id = NewRun(1, Open, null, (1, "2", 1, 1));
            long attachId = await Upload(user, id, "gone.txt");
            // The file name is posted with a trailing '*'. Both the file and its T_ATTACHMENT row
            // must go.
            string html = await (await WebFactory.PostForm(user, $"/flow/list/delete_attach?run_id={id}&guid={attachId}", new() { ["ATTACHMENT_NAME"] = attachId + "_gone.txt*" })).Content.ReadAsStringAsync();
            Assert.Contains("operation_success", html);
            Assert.False(File.Exists(FlowFile(attachId + "_gone.txt")));
            Assert.Equal(0L, Value("SELECT COUNT(*) FROM T_ATTACHMENT WHERE ATTACH_ID = @0", attachId));

            attachId = await Upload(user, id, "comment.txt");
            // Setting ATTACH_CLASS to 2 makes this attachment one that delete_comment_attach
            // handles.
            SqlDb.Execute("UPDATE T_ATTACHMENT SET ATTACH_CLASS = 2 WHERE ATTACH_ID = @0", attachId);
            html = await (await WebFactory.PostForm(user, $"/flow/list/delete_comment_attach?run_id={id}&guid={attachId}", new() { ["ATTACHMENT_NAME"] = attachId + "_comment.txt*" })).Content.ReadAsStringAsync();
            Assert.Contains("operation_success", html);
            Assert.False(File.Exists(FlowFile(attachId + "_comment.txt")));
            Assert.Equal(0L, Value("SELECT COUNT(*) FROM T_ATTACHMENT WHERE ATTACH_ID = @0", attachId));
        }

        [Fact]
        public async Task PostKeepsTheCommentCleaned()
        {
            (HttpClient user, _) = await SignInBoth();
            long id = NewRun(1, Open, null, (1, "2", 1, 1));
            // The script element must be stripped while the bold markup survives, both in the
            // response and in the stored row.
            HttpResponseMessage response = await WebFactory.PostForm(user, "/flow/list/post?id=" + id, new() { ["strContent"] = "<b>Agreed</b><script>alert(1)</script>" });
            Assert.Contains("<b>Agreed</b>", await response.Content.ReadAsStringAsync());
            Assert.Equal("<b>Agreed</b>", Value("SELECT CONTENT FROM flow_run_feedback WHERE RUN_ID = @0 AND USER_ID = '2'", id));
            // The align attribute on a div must also survive the cleaning.
            response = await WebFactory.PostForm(user, "/flow/list/post?id=" + id, new() { ["strContent"] = "<div align=\"center\">Agreed</div>" });
            Assert.Contains("<div align=\"center\">Agreed</div>", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task DictGivesTheCommonWordsAsJson()
        {
            (HttpClient user, _) = await SignInBoth();
            // The words must come back in WORDING_ID order as exact JSON; Trim drops surrounding
            // whitespace.
            Assert.Equal("[{\"WORDING_ID\":1,\"WORDING\":\"Agreed\"},{\"WORDING_ID\":2,\"WORDING\":\"Not agreed\"}]",
                (await user.GetStringAsync("/flow/list/dict?dict_code=opinion")).Trim());
        }

        /// <summary>The guid of a stored file: "key,kind" encrypted as the program's settings say.</summary>
        static string Guid(string strValue)
        {
            using Aes aes = Aes.Create();
            // The key is the SHA-256 of a passphrase, which gives 32 bytes and so AES-256, and the
            // IV is the MD5 of the same text, 16 bytes, one block. EncryptCbc pads with PKCS7. '='
            // padding becomes '-', and callers still escape the result because Base64 may contain
            // '+' and '/'.
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes("fenrania-flow-files"));
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(strValue), MD5.HashData(Encoding.UTF8.GetBytes("fenrania-flow-files")))).Replace("=", "-");
        }

        [Fact]
        public async Task JsServesAFileFromTheLocalDisk()
        {
            (HttpClient user, _) = await SignInBoth();
            string strFile = Path.Combine(WebFactory.RootPath, "stored.txt");
            File.WriteAllText(strFile, "stored text");
            // For the local disk the locator is the file's full path, followed by ",disk".
            Assert.Equal("stored text", await user.GetStringAsync("/flow/list/js?guid=" + Uri.EscapeDataString(Guid(strFile + ",disk"))));
        }

        /// <summary>Needs scripts/stores: S3 and R2 on moto_server (S3's endpoint from AWS_ENDPOINT_URL_S3), Azure Blob on Azurite.</summary>
        [Fact]
        public async Task JsServesAFileFromTheS3R2AndBlobStores()
        {
            (HttpClient user, _) = await SignInBoth();
            IConfiguration config = web.Services.GetRequiredService<IConfiguration>();
            // Falls back to a local endpoint and writes the value back, so the server, which reads
            // the same variable, reaches the same store as the test.
            string strS3 = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3") ?? "http://127.0.0.1:5090";
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", strS3);
            foreach ((string strUrl, string strKind) in new[] { (strS3, "Bucket"), ("https://" + config["SetConfig:R2AccountId"], "R2Bucket") })
            {
                using AmazonS3Client s3 = new AmazonS3Client("fenrania", "fenrania", new AmazonS3Config { ServiceURL = strUrl, ForcePathStyle = true });
                await s3.PutBucketAsync(config["SetConfig:" + strKind + "Name"]);
                await s3.PutObjectAsync(new PutObjectRequest { BucketName = config["SetConfig:" + strKind + "Name"], Key = "flow/" + strKind + ".txt", ContentBody = "text at " + strUrl });
            }
            BlobContainerClient container = new BlobServiceClient(config["SetConfig:Connection"]).GetBlobContainerClient(config["SetConfig:BlobContainerName"]);
            await container.CreateIfNotExistsAsync();
            // Overwrite is true, so a repeated run does not fail on an existing blob.
            await container.GetBlobClient("flow/blob.txt").UploadAsync(BinaryData.FromString("text in the blob"), true);

            // The kinds "s3", "r2" and "bs" choose the store, and the key before the comma is the
            // object's path inside it.
            Assert.Equal("text at " + strS3, await user.GetStringAsync("/flow/list/js?guid=" + Uri.EscapeDataString(Guid("flow/Bucket.txt,s3"))));
            Assert.Equal("text at https://" + config["SetConfig:R2AccountId"], await user.GetStringAsync("/flow/list/js?guid=" + Uri.EscapeDataString(Guid("flow/R2Bucket.txt,r2"))));
            Assert.Equal("text in the blob", await user.GetStringAsync("/flow/list/js?guid=" + Uri.EscapeDataString(Guid("flow/blob.txt,bs"))));
        }

        [Fact]
        public async Task MathAnswersTheSums()
        {
            (HttpClient user, _) = await SignInBoth();
            // Each handler reads its own parameter names: AmountToRMB only par1, TotalDaysDiff
            // par0 and par1, MinutesOfTimeSpan par1 and par2.
            Assert.Equal("壹仟贰佰元零伍分", await user.GetStringAsync("/flow/list/math?handler=AmountToRMB&par1=1200.05"));
            // January 1 to January 11 is 10 days, and one day is 24 × 60 = 1440 minutes.
            Assert.Equal("10", await user.GetStringAsync("/flow/list/math?handler=TotalDaysDiff&par0=2026-01-01&par1=2026-01-11"));
            Assert.Equal("1440", await user.GetStringAsync("/flow/list/math?handler=MinutesOfTimeSpan&par1=2026-01-01&par2=2026-01-02"));
        }

        [Fact]
        public async Task OrgPickersListTheDepartmentsAndTheirUsers()
        {
            (HttpClient user, _) = await SignInBoth();
            // Department "Sales" has id 2 and fills option slot 1.
            Assert.Contains("listSelectDept.options[1] = new Option('Sales','2');", await user.GetStringAsync("/flow/list/org_dept_select?item=TO_ID"));
            string html = await user.GetStringAsync("/flow/list/org_user_select?item=TO_ID");
            // Each department's users are built in a deptList<n> array, which is then stored in
            // deptListUsers under the department's name.
            Assert.Contains("deptList2[1] = new Option('Ordinary User','2');", html);
            Assert.Contains("deptListUsers['Sales']=deptList2;", html);
        }
    }
}
