/*
 * Drives the flow type editor pages (type settings, query columns, XML export and import, title
 * fields, step settings) and the serverless function list, and checks each page against the rows
 * it writes. NewFlow seeds a flow on form 1 with two steps, and forms are posted through PostForm
 * with a token. Results are read back with Value, often as a CONCAT_WS of several columns so that
 * one assertion covers them all. The serverless tests empty sys_function first, which works
 * because tests in one xUnit collection run one after another.
 */
using System.Text.RegularExpressions;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class FlowTypeTests(WebFactory web)
    {
        /// <summary>A new flow on the seeded form with the steps 1 Apply and 2 Approve.</summary>
        static int NewFlow(string name = "Trip")
        {
            // Category 1 and form 1 are seeded; the returned id comes from LAST_INSERT_ID in the
            // same batch.
            int id = Convert.ToInt32(SqlDb.Scalar("INSERT INTO flow_type (FLOW_NAME, FLOW_SORT, FORM_ID) VALUES (@0, 1, 1); SELECT LAST_INSERT_ID()", name));
            SqlDb.Execute("INSERT INTO flow_process (FLOW_ID, PRCS_ID, PRCS_NAME) VALUES (@0, 1, 'Apply'), (@0, 2, 'Approve')", id);
            return id;
        }

        /// <summary>
        /// Returns the scalar as text, or null when Scalar returns null, so a missing row fails an
        /// Equal instead of throwing.
        /// </summary>
        static string Value(string sql, params object[] args) => SqlDb.Scalar(sql, args)?.ToString();

        static async Task<string> Post(HttpClient client, string url, Dictionary<string, string> fields, string from = null) =>
            await (await WebFactory.PostForm(client, url, fields, from)).Content.ReadAsStringAsync();

        /// <summary>
        /// These are the fields of a full save; strFlowType is read back as FLOW_MODEL and
        /// manager_user as MANAGE_USER_ID.
        /// </summary>
        static Dictionary<string, string> TypeFields(string name) => new()
        {
            ["strFlowName"] = name, ["strFlowNo"] = "7", ["strSortId"] = "1", ["strFlowType"] = "2", ["strFormId"] = "1", ["strFormId2"] = "0", ["strFormId3"] = "0",
            ["strAutoLen"] = "6", ["manager_user"] = "1", ["isPdfSplitPrint"] = "true", ["isPrintTemplateDiagram"] = "true"
        };

        [Fact]
        public async Task TypeEditAddsAFlowTypeAndEditsIt()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            string name = "Purchase " + Guid.NewGuid().ToString("N")[..8];
            // No flow_id is posted, so the page adds a new type.
            string html = await Post(admin, "/flow/type/type_edit", TypeFields(name));
            Assert.Contains("successfully added workflow type", html);
            // The new id is looked up by its unique name together with the posted kind and
            // manager, which also checks that both were stored.
            string id = Value("SELECT FLOW_ID FROM flow_type WHERE FLOW_NAME = @0 AND FLOW_MODEL = 2 AND MANAGE_USER_ID = '1'", name);
            // After adding, the page links its XML export to the new id, so it now edits that
            // type.
            Assert.Contains($"type_export_xml?flow_id={id}\"", html);
            // The second save posts the page's flow id and chosen category, kind and form.
            Dictionary<string, string> fields = new() { ["strFlowName"] = name + " 2", ["strAutoLen"] = "6" };
            // Each match takes a field's name and either its value attribute or, for a select, the
            // value of its selected option, searching no further than the select's closing tag.
            // For example, a strSortId select whose selected option has value 1 gives strSortId =
            // 1.
            foreach (Match m in Regex.Matches(html, "name=\"(flow_id|strSortId|strFlowType|strFormId)\"(?: value=\"|>(?:(?!</select>).)*?selected=\"selected\" value=\")(\\w+)", RegexOptions.Singleline))
                fields[m.Groups[1].Value] = m.Groups[2].Value;
            Assert.Contains("successfully updated workflow type", await Post(admin, "/flow/type/type_edit", fields));
            // CONCAT_WS joins name, category, kind and form with spaces: the new name, then 1, 2
            // and 1 carried over from the page, so the update kept the values it was not asked to
            // change.
            Assert.Equal(name + " 2 1 2 1", Value("SELECT CONCAT_WS(' ', FLOW_NAME, FLOW_SORT, FLOW_MODEL, FORM_ID) FROM flow_type WHERE FLOW_ID = @0", id));
        }

        [Fact]
        public async Task ASavedFlowTypeReopensWithItsPrintFlagsAndRule()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            int id = NewFlow();
            Dictionary<string, string> fields = TypeFields("Trip");
            fields["flow_id"] = id.ToString();
            fields["strRuleOther"] = "rule 9";
            // flow_id is in both the query string and the form, so this save updates the seeded
            // flow.
            await Post(admin, "/flow/type/type_edit?flow_id=" + id, fields);
            string html = await admin.GetStringAsync("/flow/type/type_edit?flow_id=" + id);
            Assert.Contains("name=\"isPdfSplitPrint\" value=\"true\" checked=\"checked\"", html);
            Assert.Contains("name=\"isPrintTemplateDiagram\" value=\"true\" checked=\"checked\"", html);
            // isDocxSplitPrint was not posted and must come back unchecked.
            Assert.DoesNotContain("name=\"isDocxSplitPrint\" value=\"true\" checked", html);
            Assert.Contains("value=\"rule 9\"", html);
        }

        [Fact]
        public async Task TypeExcelStoresTheChosenQueryColumns()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            int id = NewFlow();
            // Two candidate columns are listed, and only DATA_2 is chosen as the query item.
            string html = await Post(admin, "/flow/type/type_excel?flow_id=" + id, new()
            {
                ["flow_id"] = id.ToString(), ["listQueryItem[0].Value"] = "DATA_1", ["listQueryItem[0].Text"] = "Name",
                ["listQueryItem[1].Value"] = "DATA_2", ["listQueryItem[1].Text"] = "Days", ["QueryItem"] = "DATA_2"
            });
            Assert.Contains("setting successful", html);
            Assert.Equal("DATA_2", Value("SELECT QUERY_ITEM FROM flow_type WHERE FLOW_ID = @0", id));
            // When the page is reopened, the stored column is marked checked.
            Assert.Contains("value=\"DATA_2\" checked=\"checked\"", await admin.GetStringAsync("/flow/type/type_excel?flow_id=" + id));
        }

        static async Task<string> Import(HttpClient client, int id, string xml)
        {
            // The import page is fetched first so that the post carries an antiforgery token
            // issued to this client.
            string html = await client.GetStringAsync("/flow/type/type_import_xml?flow_id=" + id);
            // The multipart form carries the token, the target flow, isUserOn and the XML as a
            // file field named fileXml.
            MultipartFormDataContent content = new()
            {
                { new StringContent(WebFactory.Token(html)), "__RequestVerificationToken" },
                { new StringContent(id.ToString()), "flow_id" },
                { new StringContent("true"), "isUserOn" },
                { new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(xml)), "fileXml", "flow.xml" }
            };
            return await (await client.PostAsync("/flow/type/type_import_xml?flow_id=" + id, content)).Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task AnExportedFlowTypeImportsIntoAnotherWithItsSteps()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            int from = NewFlow("Exported"), to = NewFlow("Target");
            // A two-user manager list and a renamed step give the export values that the target
            // cannot have had already.
            SqlDb.Execute("UPDATE flow_type SET MANAGE_USER_ID = '1,3' WHERE FLOW_ID = @0", from);
            SqlDb.Execute("UPDATE flow_process SET PRCS_NAME = 'Check' WHERE FLOW_ID = @0 AND PRCS_ID = 2", from);
            HttpResponseMessage export = await admin.GetAsync("/flow/type/type_export_xml?flow_id=" + from);
            Assert.Equal("application/xml", export.Content.Headers.ContentType.MediaType);
            Assert.Contains("import success", await Import(admin, to, await export.Content.ReadAsStringAsync()));
            // The import overwrites the target's name and manager list, and the target keeps its
            // own id.
            Assert.Equal("Exported", Value("SELECT FLOW_NAME FROM flow_type WHERE FLOW_ID = @0 AND MANAGE_USER_ID = '1,3'", to));
            // Only two names come back, so the import replaced the target's Apply and Approve
            // steps instead of adding to them.
            Assert.Equal("Apply,Check", Value("SELECT GROUP_CONCAT(PRCS_NAME ORDER BY PRCS_ID) FROM flow_process WHERE FLOW_ID = @0", to));
        }

        [Fact]
        public async Task AFileWithoutFlowXmlOrWithABadStepImportsNothing()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            int to = NewFlow("Untouched");
            // A root element other than FlowXml fails.
            Assert.Contains("import failed", await Import(admin, to, "<Flow><FLOW_NAME>Other</FLOW_NAME></Flow>"));
            // A FlowXml with no FLOW_NAME fails.
            Assert.Contains("import failed", await Import(admin, to, "<FlowXml><FLOW_DOC>no name</FLOW_DOC></FlowXml>"));
            // A step whose PRCS_ID is not a number fails even though the name is present.
            Assert.Contains("import failed", await Import(admin, to, "<FlowXml><FLOW_NAME>Other</FLOW_NAME><Process><PRCS_ID>x</PRCS_ID></Process></FlowXml>"));
            Assert.Equal("Untouched", Value("SELECT FLOW_NAME FROM flow_type WHERE FLOW_ID = @0", to));
            // The name and both steps are unchanged, so no failed import left part of its data
            // behind.
            Assert.Equal("2", Value("SELECT COUNT(*) FROM flow_process WHERE FLOW_ID = @0", to));
        }

        [Fact]
        public async Task TitleFieldsAreStoredInArtAndTheFormTitles()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            int id = NewFlow();
            // The page stores the titles under the flow and its form (the seeded form 1).
            HttpResponseMessage response = await WebFactory.PostForm(admin, "/flow/type/type.set.title.fields?handler=Save", new()
            {
                ["flow_id"] = id.ToString(), ["sort_id"] = "1", ["listTitleItem[0].Value"] = "DATA_1", ["listTitleItem[0].Text"] = "Name",
                ["listTitleItem[0].Selected"] = "true", ["listTitleItem[1].Value"] = "DATA_2", ["listTitleItem[1].Text"] = "Days",
                ["listTitleItem[1].Selected"] = "true", ["TitleItem"] = "Name,Days"
            }, $"/flow/type/type.set.title.fields?flow_id={id}&sort_id=1");
            // For form 1 the chosen item ids are stored, with their labels Name,Days kept in
            // field_content.
            Assert.Equal("DATA_1,DATA_2", Value("SELECT field_title FROM sys_flow_form_title WHERE flow_id = @0 AND form_id = 1 AND field_content = 'Name,Days'", id));
            // The same ids are also written to the art row whose art_id is the flow's id.
            Assert.Equal("DATA_1,DATA_2", Value("SELECT art_rec_fields FROM art WHERE art_id = @0", id));
            Assert.Contains("checked=\"checked\" /> Days", await admin.GetStringAsync("/flow/type/type.set.title.fields?flow_id=" + id));
            // Save returns to the flow type's own page.
            Assert.Contains($"type.set.title.fields?flow_id={id}", await admin.GetStringAsync(new Uri(response.RequestMessage.RequestUri, response.Headers.Location)));
        }

        [Fact]
        public async Task TitleFieldsOfASecondFormAreKeptApartFromTheFirstFormsAndNamedByIt()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            int id = NewFlow();
            // A second form with its own labels for DATA_1 and DATA_2.
            int form2 = Convert.ToInt32(SqlDb.Scalar("INSERT INTO form (FORM_NAME) VALUES ('Expense form'); SELECT LAST_INSERT_ID()"));
            SqlDb.Execute("INSERT INTO form_item (FORM_ID, ITEM_ID, ITEM_NAME) VALUES (@0, 'DATA_1', 'Amount'), (@0, 'DATA_2', 'Purpose')", form2);
            // The second form is attached to the flow as FORM_ID2.
            SqlDb.Execute("UPDATE flow_type SET FORM_ID2 = @1 WHERE FLOW_ID = @0", id, form2);
            await WebFactory.PostForm(admin, "/flow/type/type.set.title.fields?handler=Save", new()
            {
                ["flow_id"] = id.ToString(), ["sort_id"] = "1", ["listTitleItem[0].Value"] = "DATA_1", ["listTitleItem[0].Text"] = "Name",
                ["listTitleItem[0].Selected"] = "true", ["listTitleItem[1].Value"] = "DATA_2", ["listTitleItem[1].Text"] = "Days", ["TitleItem"] = "Name",
                ["listTitleItem2[0].Value"] = "DATA_1", ["listTitleItem2[0].Text"] = "Amount", ["listTitleItem2[1].Value"] = "DATA_2",
                ["listTitleItem2[1].Text"] = "Purpose", ["listTitleItem2[1].Selected"] = "true", ["TitleItem2"] = "Purpose"
            }, $"/flow/type/type.set.title.fields?flow_id={id}&sort_id=1");
            // Only Name was selected for form 1, so its row holds DATA_1 alone.
            Assert.Equal("DATA_1", Value("SELECT field_title FROM sys_flow_form_title WHERE flow_id = @0 AND form_id = 1", id));
            // For the second form only Purpose (DATA_2) is stored, under that form's id.
            Assert.Equal("DATA_2", Value("SELECT field_title FROM sys_flow_form_title WHERE flow_id = @0 AND form_id = @1", id, form2));
            // art keeps the first form's fields, then the second form's fields, then that form's
            // name as the subview title.
            Assert.Equal("DATA_1 DATA_2 Expense form", Value("SELECT CONCAT_WS(' ', art_rec_fields, art_other_subview1_fields, art_other_subview1_title) FROM art WHERE art_id = @0", id));
            string html = await admin.GetStringAsync("/flow/type/type.set.title.fields?flow_id=" + id);
            Assert.Contains("checked=\"checked\" /> Name", html);
            Assert.Contains("checked=\"checked\" /> Purpose", html);
            // Days is DATA_2 on form 1; it stays unchecked although DATA_2 was chosen on the
            // second form, so choices do not cross between forms.
            Assert.DoesNotContain("checked=\"checked\" /> Days", html);
        }

        [Fact]
        public async Task TitleFieldsOfAnUnknownFlowSayItDoesNotExist()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            // Flow 99999 is assumed not to exist, and the page answers with this text key.
            Assert.Contains("strFlowTypeIdNotExistTip", await admin.GetStringAsync("/flow/type/type.set.title.fields?flow_id=99999"));
        }

        [Fact]
        public async Task StepEditStoresTheStepAndListsTheChosenFormsItems()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            int id = NewFlow();
            // The step page loads seeded step 2 by its flow and step id.
            Assert.Contains("value=\"Approve\"", await admin.GetStringAsync($"/flow/type/step_edit?flow_id={id}&id=2"));
            string html = await Post(admin, "/flow/type/step_edit?handler=Save", new()
            {
                ["flow_id"] = id.ToString(), ["id"] = "2", ["strPrcsId"] = "2", ["strPrcsName"] = "Check", ["dataPrcsTo"] = "1", ["strApprovalFormId"] = "0",
                ["strApprovalItemId"] = "DATA_2", ["strTimeout"] = "24", ["strAutoUser"] = "1"
            }, $"/flow/type/step_edit?flow_id={id}&id=2");
            Assert.Contains("step saved", html);
            // With auto user 1 saved, the page is expected to show "(Administrator)".
            Assert.Contains("(Administrator)", html);
            // PRCS_TO, APPROVAL_ITEM_ID and TIMEOUT keep the posted 1, DATA_2 and 24.
            Assert.Equal("Check 1 DATA_2 24", Value("SELECT CONCAT_WS(' ', PRCS_NAME, PRCS_TO, APPROVAL_ITEM_ID, TIMEOUT) FROM flow_process WHERE FLOW_ID = @0 AND PRCS_ID = 2", id));
            // With form_id 0 the handler is expected to return the items of the flow's form 1 as
            // JSON value and text pairs.
            Assert.Equal("[{\"value\":\"DATA_1\",\"text\":\"Name\"},{\"value\":\"DATA_2\",\"text\":\"Days\"}]",
                await admin.GetStringAsync($"/flow/type/step_edit?handler=SelectFormItemList&flow_id={id}&id=2&form_id=0"));
        }

        [Fact]
        public async Task StepEditableFieldsStoresTheFieldsAndRights()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            int id = NewFlow();
            string html = await Post(admin, "/flow/type/step_editable_fields?handler=Save", new()
            {
                ["flow_id"] = id.ToString(), ["id"] = "2", ["FormItem"] = "DATA_1", ["FormHidden"] = "DATA_2", ["isAttach"] = "false", ["isComment"] = "false"
            }, $"/flow/type/step_editable_fields?flow_id={id}&id=2");
            // The saved page shows DATA_2 checked as a hidden field.
            Assert.Contains("name=\"FormHidden\" value=\"DATA_2\" checked=\"checked\"", html);
            // The two false flags are stored as 0, while IS_DIAGRAM, which was not posted, is
            // expected to read 1.
            Assert.Equal("DATA_1 DATA_2 0 0 1", Value("SELECT CONCAT_WS(' ', PRCS_ITEM, HIDDEN_ITEM, IS_ATTACH, IS_COMMENT, IS_DIAGRAM) FROM flow_process WHERE FLOW_ID = @0 AND PRCS_ID = 2", id));
        }

        [Fact]
        public async Task StepFormsOpens()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            Assert.Contains("Forms of the steps", await admin.GetStringAsync("/flow/type/step_forms"));
        }

        static string NewFunction(string name)
        {
            // The unique key is used as both the key and the function name.
            string key = name + "-" + Guid.NewGuid().ToString("N")[..8];
            SqlDb.Execute("INSERT INTO sys_function (document_key_substr, function_name) VALUES (@0, @1)", key, key);
            return key;
        }

        [Fact]
        public async Task ServerlessListsTenFunctionsAPageAndDeletesOne()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            // The table is emptied so that counts and pages cover only the functions made here.
            SqlDb.Execute("DELETE FROM sys_function");
            // Zero-padded numbers, f01 to f21, make the keys sort in the order they were created.
            List<string> keys = Enumerable.Range(1, 21).Select(i => NewFunction("f" + i.ToString("00"))).ToList();
            string html = await admin.GetStringAsync("/flow/serverless?pager=2");
            // With ten functions a page, pager=2 must show exactly the 11th to 20th, so pages
            // count from 1 here. Where keeps the order of keys, so the Equal checks which keys are
            // shown, not the page's order.
            Assert.Equal(keys.Skip(10).Take(10), keys.Where(k => html.Contains("<td>" + k + "</td>")));
            // 21 functions at ten a page round up to 3 pages.
            Assert.Contains("21 function(s), 3 page(s)", html);
            // The function is deleted through SendForm with its key, and the table drops to 20
            // rows.
            await WebFactory.SendForm(admin, "/flow/serverless", "document_key_substr=" + keys[0], new());
            Assert.Equal("20", Value("SELECT COUNT(*) FROM sys_function"));
            // Platform.Deleted is expected to hold the key with "@1.0" appended.
            Assert.Contains(keys[0] + "@1.0", Serverless.Platform.Deleted);
        }

        [Fact]
        public async Task ServerlessDeletesNothingOnAGetNorForAUserWithoutTheRight()
        {
            HttpClient admin = await web.SignIn("admin", "admin123"), user = await web.SignIn("user", "user123");
            SqlDb.Execute("DELETE FROM sys_function");
            string key = NewFunction("kept");
            // A GET on the delete handler must not delete.
            await admin.GetStringAsync("/flow/serverless?handler=DelFunction&document_key_substr=" + key);
            // The signed-in "user" lacks the right, so the post returns the not-authorized text
            // key.
            string html = await (await WebFactory.SendForm(user, "/flow/serverless", "document_key_substr=" + key, new())).Content.ReadAsStringAsync();
            Assert.Contains("notAuthorizedAccessPageTip", html);
            Assert.DoesNotContain("Deleted.", html);
            Assert.Equal("1", Value("SELECT COUNT(*) FROM sys_function WHERE document_key_substr = @0", key));
        }

        [Fact]
        public async Task ServerlessShowsTheOnlyFunction()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            SqlDb.Execute("DELETE FROM sys_function");
            string key = NewFunction("only");
            // A lone function must still appear on the first page.
            Assert.Contains("<td>" + key + "</td>", await admin.GetStringAsync("/flow/serverless"));
        }
    }
}
