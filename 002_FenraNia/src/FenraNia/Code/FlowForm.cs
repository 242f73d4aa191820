/*
 * Supplies the settings, helpers and data access behind the form pages. AppSetting picks where
 * attachments live, and WebStorageTools.CopyToLocalAsync copies one to a local path from S3, Azure
 * Blob or the upload folder under the web root. FlowTools, FlowLib, CDDatabaseAllocation and
 * EditionManagement report the plain edition, and turn enums into select options through their
 * Display names. WebPaFormInfo loads a form row through EFormRepository and writes it back using
 * the shared Columns list and Values array, whose positions must stay in step. FlowAPI stores
 * seals and answers the form view as JSON.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;
using Amazon.S3;
using Amazon.S3.Model;
using Azure.Storage.Blobs;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace FenraNia.Code
{
    /// <summary>
    /// Member names double as the stored option values, while Display names only supply the text
    /// shown by FlowTools.GetEnumSelectList.
    /// </summary>
    public static class FlowEnum
    {
        public enum StorageKind { Local, AWS_S3, Azure_Blob }

        /// <summary>
        /// The underscore names, such as zh_TW, are the values HTMLGetCultureList compares against
        /// the default culture.
        /// </summary>
        public enum FormCulture { en_US, zh_TW, zh_CN, ja_JP }

        /// <summary>
        /// The sizes in the Display names are in millimetres and appear only as option text.
        /// </summary>
        public enum DocxPageSize
        {
            [Display(Name = "A0 (841×1189)")] A0, [Display(Name = "A1 (594×841)")] A1, [Display(Name = "A2 (420×594)")] A2,
            [Display(Name = "A3 (297×420)")] A3, [Display(Name = "A4 (210×297)")] A4, [Display(Name = "A5 (148×210)")] A5,
            [Display(Name = "A6 (105×148)")] A6, [Display(Name = "B0 (1000×1414)")] B0, [Display(Name = "B1 (707×1000)")] B1,
            [Display(Name = "B2 (500×707)")] B2, [Display(Name = "B3 (353×500)")] B3, [Display(Name = "B4 (250×353)")] B4,
            [Display(Name = "B5 (176×250)")] B5, [Display(Name = "B6 (125×176)")] B6
        }

        public enum PdfPageSize
        {
            [Display(Name = "A0 (841×1189)")] A0, [Display(Name = "A1 (594×841)")] A1, [Display(Name = "A2 (420×594)")] A2,
            [Display(Name = "A3 (297×420)")] A3, [Display(Name = "A4 (210×297)")] A4, [Display(Name = "A5 (148×210)")] A5,
            [Display(Name = "A6 (105×148)")] A6, [Display(Name = "B0 (1000×1414)")] B0, [Display(Name = "B1 (707×1000)")] B1,
            [Display(Name = "B2 (500×707)")] B2, [Display(Name = "B3 (353×500)")] B3, [Display(Name = "B4 (250×353)")] B4,
            [Display(Name = "B5 (176×250)")] B5, [Display(Name = "B6 (125×176)")] B6, [Display(Name = "C0 (917×1297)")] C0,
            [Display(Name = "C1 (648×917)")] C1, [Display(Name = "C2 (458×648)")] C2, [Display(Name = "C3 (324×458)")] C3,
            [Display(Name = "C4 (229×324)")] C4, [Display(Name = "C5 (162×229)")] C5, [Display(Name = "C6 (114×162)")] C6,
            [Display(Name = "GovLetter (203.2×266.7)")] GovLetter
        }

        public static class PageMarginsCentimeter
        {
            public enum options { cm_centimeter, 公分 }
        }
    }

    /// <summary>The form pages' storage settings (section AppSetting); UploadMode is the local store's folder under RootPath.</summary>
    public class AppSetting
    {
        /// <summary>
        /// Left unset, this is Local, the enum's first member, so CopyToLocalAsync copies from the
        /// upload folder.
        /// </summary>
        public FlowEnum.StorageKind StorageKind { get; set; }
        public string AwsS3AccessKeyId { get; set; }
        public string AwsS3SecretAccessKey { get; set; }
        public string Region { get; set; } = "us-east-1";
        /// <summary>
        /// Resolved from Region on every read, so changing Region changes the endpoint the S3
        /// client uses.
        /// </summary>
        public Amazon.RegionEndpoint RegionEndpoint => Amazon.RegionEndpoint.GetBySystemName(Region);
        public string StorageBucket { get; set; }
        /// <summary>
        /// Read by the Azure branch of CopyToLocalAsync to build its BlobServiceClient.
        /// </summary>
        public string StorageConnectionString { get; set; }
        /// <summary>
        /// Combined with the provider root in WebStorageTools.CopyFile, so it is relative and ends
        /// with a slash.
        /// </summary>
        public string UploadMode { get; set; } = "upload/form/";
    }

    /// <summary>Errors of the form pages go to the program's log.</summary>
    public class Logging(PhysicalFileProvider fileProvider)
    {
        /// <summary>
        /// Uses a structured log template, so message, root folder and stack trace arrive as
        /// separate properties.
        /// </summary>
        public void CreateLogging(string message, string stackTrace) => Global.Logger.LogError("{Message} in {Root}\n{StackTrace}", message, fileProvider.Root, stackTrace);
    }

    public class WebPathTools(PhysicalFileProvider fileProvider)
    {
        /// <summary>The web root (RootPath) with a closing separator.</summary>
        public string GetRootPath() => fileProvider.Root;
    }

    public class WebPageTools
    {
        /// <summary>
        /// The provider is accepted but not kept; no member uses it.
        /// </summary>
        public WebPageTools(PhysicalFileProvider fileProvider) { }

        /// <summary>
        /// True only when the key exists and its value parses as a boolean true,
        /// case-insensitively, so "True" from GetProduct counts. A missing or unparsable value
        /// gives false.
        /// </summary>
        public bool DictionaryToBoolean(Dictionary<string, string> values, string key) => values.TryGetValue(key, out string value) && bool.TryParse(value, out bool result) && result;
    }

    public class WebStorageTools(PhysicalFileProvider fileProvider)
    {
        /// <summary>Copies a file of the local store (the folder uploadMode under the root) to destination.</summary>
        public void CopyFile(string source, string destination, string uploadMode) => File.Copy(Path.Combine(fileProvider.Root, uploadMode, source), destination);

        /// <summary>Copies an attachment from the storage that the settings name to strImagesFilePath.</summary>
        public async Task CopyToLocalAsync(IOptions<AppSetting> optAppSetting, DataRow drwAttachment, string attachmentId, string strImagesFilePath)
        {
            // These ids go through ToString, so a NULL column gives an empty path segment rather
            // than an exception.
            string strFormId = drwAttachment["form_id"].ToString();
            string strFlowId = drwAttachment["flow_id"].ToString();
            string strProcessId = drwAttachment["process_id"].ToString();
            string fileExtension = DataTypeTools.GetString(drwAttachment, "file_extension");

            if (optAppSetting.Value.StorageKind == FenraNia.Code.FlowEnum.StorageKind.AWS_S3)
            {
                // Object keys follow formId/flowId/processId/id.extension, e.g.
                // "3/7/12/abc.png".
                string keyName = strFormId + "/" + strFlowId + "/" + strProcessId + "/" + attachmentId + "." + fileExtension;

                // A new client is built on each call from the key id, secret and region in the
                // settings.
                using (var client = new AmazonS3Client(optAppSetting.Value.AwsS3AccessKeyId, optAppSetting.Value.AwsS3SecretAccessKey, optAppSetting.Value.RegionEndpoint))
                {
                    var getObjectRequest = new GetObjectRequest
                    {
                        BucketName = optAppSetting.Value.StorageBucket,
                        Key = keyName,
                    };

                    // The response is awaited before File.Create, so a failed
                    // request creates no local file.
                    using (GetObjectResponse response = await client.GetObjectAsync(getObjectRequest))
                    using (Stream responseStream = response.ResponseStream)
                    using (FileStream fileStream = System.IO.File.Create(strImagesFilePath))
                    {
                        await responseStream.CopyToAsync(fileStream);
                    }
                }
            }
            else if (optAppSetting.Value.StorageKind == FenraNia.Code.FlowEnum.StorageKind.Azure_Blob)
            {
                // Same formId/flowId/processId/id.extension layout as the S3 key.
                string blobName = strFormId + "/" + strFlowId + "/" + strProcessId + "/" + attachmentId + "." + fileExtension;

                // Create a BlobServiceClient object which will be used to create a container client
                BlobServiceClient blobServiceClient = new BlobServiceClient(optAppSetting.Value.StorageConnectionString);

                // The container name is fixed here rather than taken from the settings.
                string containerName = "fenrania";

                BlobContainerClient containerClient = blobServiceClient.GetBlobContainerClient(containerName);

                // Get a reference to a blob
                BlobClient blobClient = containerClient.GetBlobClient(blobName);

                using (FileStream fileStream = System.IO.File.Create(strImagesFilePath))
                {
                    Azure.Response response = await blobClient.DownloadToAsync(fileStream);
                }
            }
            else
            {
                // Local storage paths omit the form id, unlike the S3 and Azure
                // keys.
                string strAttachFilePath = strFlowId + "/" + strProcessId + "/" + attachmentId + "." + fileExtension;

                // CopyFile resolves this under the root and UploadMode, then copies it to
                // strImagesFilePath.
                CopyFile(strAttachFilePath, strImagesFilePath, optAppSetting.Value.UploadMode);
            }
        }
    }

    public static class DataTypeTools
    {
        /// <summary>
        /// A NULL column reads as 0.
        /// </summary>
        public static int GetInt32(DataRow row, string column) => row[column] == DBNull.Value ? 0 : Convert.ToInt32(row[column]);

        /// <summary>
        /// A NULL column reads as an empty string.
        /// </summary>
        public static string GetString(DataRow row, string column) => row[column] == DBNull.Value ? "" : row[column].ToString();

        /// <summary>
        /// A null dictionary, a missing key or a null value all give an empty string.
        /// </summary>
        public static string GetString(Dictionary<string, object> values, string key) => values != null && values.TryGetValue(key, out object value) ? value?.ToString() ?? "" : "";
    }

    public class FlowTools
    {
        /// <summary>The product's editions: the plain edition, with the project's culture setting.</summary>
        public Dictionary<string, string> GetProduct()
        {
            CDProjectSetting cdPrjSetting = new CDProjectSetting();
            // Initialize must run before GetValue, because the settings section is only loaded
            // there.
            cdPrjSetting.Initialize();
            return new Dictionary<string, string>
            {
                ["is_enterprise_ed"] = "False",
                ["is_print_to_pdf_ed"] = "False",
                ["is_ofd_ed"] = "False",
                ["is_support_all_culture"] = cdPrjSetting.GetValue("is_cultures_entment").Equals("yes").ToString()
            };
        }

        /// <summary>An option for each member: the member name as value, its display name as text.</summary>
        public List<SelectListItem> GetEnumSelectList(Type enumType) => enumType.GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(field => new SelectListItem { Value = field.Name, Text = field.GetCustomAttribute<DisplayAttribute>()?.Name ?? field.Name }).ToList();

        /// <summary>"normal" or "narrow" for the margins of those presets (in mm), otherwise "custom".</summary>
        public string GetSelectMargins(string top, string bottom, string left, string right)
        {
            // Unparsable values become -1, which matches neither preset. For example, 25,25,25,25
            // gives "normal", 13 on all sides gives "narrow", and 25,25,13,13 gives "custom".
            int[] margins = new[] { top, bottom, left, right }.Select(margin => int.TryParse(margin, out int value) ? value : -1).ToArray();
            return margins.All(margin => margin == 25) ? "normal" : margins.All(margin => margin == 13) ? "narrow" : "custom";
        }
    }

    public static class FlowLib
    {
        /// <summary>
        /// FlowTools holds no state, so one shared instance serves every call.
        /// </summary>
        static readonly FlowTools flowTools = new FlowTools();

        /// <summary>The form cultures: all of them, or the default one alone.</summary>
        public static List<SelectListItem> HTMLGetCultureList(bool isSupportAllCulture, string strDefaultCulture) =>
            flowTools.GetEnumSelectList(typeof(FlowEnum.FormCulture)).Where(item => isSupportAllCulture || item.Value == strDefaultCulture).ToList();

        /// <summary>The cultures a form can be translated into: all but the default one.</summary>
        public static List<SelectListItem> HTMLGetLocalizationCultureList(string strDefaultCulture) =>
            flowTools.GetEnumSelectList(typeof(FlowEnum.FormCulture)).Where(item => item.Value != strDefaultCulture).ToList();

        public static string GetLocalizeString(IStringLocalizer localizer, string key) => localizer[key].Value;

        /// <summary>Printing to PDF belongs to the enterprise edition: the plain edition has it not.</summary>
        public static bool CheckPrintToPdfSupported() => false;

        /// <summary>
        /// Local server time, e.g. "2024-03-05 14:07:09" form: year-month-day, then 24-hour time.
        /// </summary>
        public static string GetCurrDateTime() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>
        /// Local date as eight digits, year first, with no separators.
        /// </summary>
        public static string GetCurrDate() => DateTime.Now.ToString("yyyyMMdd");

        public static string GetWebRootDir() => Global.RootPath;
    }

    /// <summary>The edition of this installation: the plain (Standard) edition.</summary>
    public class CDDatabaseAllocation
    {
        public string GetEditionState() => "Standard";
    }

    public class EditionManagement
    {
        public enum FenraNiaFunction { OfdPrint }

        /// <summary>
        /// Does nothing, but gives callers the same Initialize-then-use order as CDProjectSetting.
        /// </summary>
        public void Initialize() { }

        /// <summary>No enterprise function is licensed.</summary>
        public bool CheckAuthority(FenraNiaFunction function) => false;
    }

    /// <summary>The project settings (section ProjectSetting); sys_user_id is the signed-in user.</summary>
    public class CDProjectSetting
    {
        /// <summary>
        /// Null until Initialize loads the ProjectSetting section.
        /// </summary>
        IConfigurationSection settings;

        public void Initialize() => settings = ConfigService.Configuration.GetSection("ProjectSetting");

        /// <summary>
        /// sys_user_id never reaches the configuration; any other missing key gives an empty
        /// string.
        /// </summary>
        public string GetValue(string key) => key == "sys_user_id" ? Global.strLoginUserId : settings[key] ?? "";
    }

    /// <summary>A form's settings, a row of the form table.</summary>
    public class WebPaFormInfo
    {
        public string _formName, _tableBorderColor, _tableBorderListViewColor, _docxPageSize, _pdfMargins, _pdfPageSize;
        public string _pdfPageNumberTemplate, _pdfPageNumberPosition, _pdfDocumentProperty, _culture, _formRemark;
        public bool _isLandscapePrint, _docxPageBreak;
        public Dictionary<string, object> _attributes;

        public WebPaFormInfo() { }

        public WebPaFormInfo(CommonService commonService, int formId)
        {
            // A missing form throws KeyNotFoundException instead of leaving the fields unset.
            DataRow row = commonService.EFormRepository.Get(formId) ?? throw new KeyNotFoundException("form " + formId);
            _formName = row["FORM_NAME"].ToString();
            // Flag columns hold 1 for true; any other number reads as false.
            _isLandscapePrint = Convert.ToInt32(row["LANDSCAPE_PRINT"]) == 1;
            _tableBorderColor = row["TABLE_BORDER_COLOR"].ToString();
            _tableBorderListViewColor = row["TABLE_BORDER_LISTVIEW_COLOR"].ToString();
            _docxPageSize = row["DOCX_PAGE_SIZE"].ToString();
            _docxPageBreak = Convert.ToInt32(row["DOCX_PAGE_BREAK"]) == 1;
            _pdfMargins = row["PDF_MARGINS"].ToString();
            _pdfPageSize = row["PDF_PAGE_SIZE"].ToString();
            _pdfPageNumberTemplate = row["PDF_PAGE_NUMBER_TEMPLATE"].ToString();
            _pdfPageNumberPosition = row["PDF_PAGE_NUMBER_POSITION"].ToString();
            _pdfDocumentProperty = row["PDF_DOCUMENT_PROPERTY"].ToString();
            _culture = row["FORM_CULTURE"].ToString();
            _formRemark = row["FORM_REMARK"].ToString();
            // A NULL or empty FORM_ATTRIBUTES parses as "{}", giving an empty dictionary. The
            // values are boxed JsonElement objects, because System.Text.Json reads object-typed
            // values that way.
            _attributes = JsonSerializer.Deserialize<Dictionary<string, object>>(DataTypeTools.GetString(row, "FORM_ATTRIBUTES") is { Length: > 0 } json ? json : "{}");
        }

        object[] Values() => [_formName, _isLandscapePrint ? 1 : 0, _tableBorderColor ?? "", _tableBorderListViewColor ?? "", _docxPageSize ?? "",
            _docxPageBreak ? 1 : 0, _pdfMargins ?? "", _pdfPageSize ?? "", _pdfPageNumberTemplate ?? "", _pdfPageNumberPosition ?? "",
            _pdfDocumentProperty ?? "", _culture ?? "", _formRemark ?? "", JsonSerializer.Serialize(_attributes)];

        const string Columns = "FORM_NAME, LANDSCAPE_PRINT, TABLE_BORDER_COLOR, TABLE_BORDER_LISTVIEW_COLOR, DOCX_PAGE_SIZE, DOCX_PAGE_BREAK, PDF_MARGINS, " +
            "PDF_PAGE_SIZE, PDF_PAGE_NUMBER_TEMPLATE, PDF_PAGE_NUMBER_POSITION, PDF_DOCUMENT_PROPERTY, FORM_CULTURE, FORM_REMARK, FORM_ATTRIBUTES";

        public void UpdateFormInfo(CommonService commonService, int formId) =>
            SqlDb.Execute("UPDATE form SET " + string.Join(", ", Columns.Split(", ").Select((column, i) => column + " = @" + i)) + " WHERE FORM_ID = @14", [.. Values(), formId]);

        /// <summary>Stores a new form; answers its id.</summary>
        public int InsertFormInfo(CommonService commonService) =>
            Convert.ToInt32(SqlDb.Scalar("INSERT INTO form (" + Columns + ") VALUES (" + string.Join(", ", Enumerable.Range(0, 14).Select(i => "@" + i)) + "); SELECT LAST_INSERT_ID()", Values()));
    }

    /// <summary>The form pages' repositories over the form tables.</summary>
    public class CommonService
    {
        /// <summary>
        /// Each repository keeps no state; it only issues its queries through SqlDb.
        /// </summary>
        public FlowSortRepository FlowSortRepository { get; } = new();
        public FormGroupRepository FormGroupRepository { get; } = new();
        public EFormRepository EFormRepository { get; } = new();
        public AttachmentRepository AttachmentRepository { get; } = new();

        /// <summary>A form's culture changed: the data stays in this one database (MariaDB stands in for SQL Server), nothing to adapt.</summary>
        public void AdapterToMsSql() { }
    }

    public class FlowSortRepository
    {
        /// <summary>
        /// Sorted by ORDER_NO, with the type id breaking ties.
        /// </summary>
        public DataTable GetList() => SqlDb.Query("SELECT FLOW_TYPE_ID AS sort_id, FLOW_TYPE_NAME AS sort_name FROM T_FLOW_TYPE ORDER BY ORDER_NO, FLOW_TYPE_ID");
    }

    public class FormGroupRepository
    {
        /// <summary>The forms with their category and the names of the flows that use them; all forms, or (false) only those in use.</summary>
        public DataTable GetList(bool isAll) => SqlDb.Query("SELECT F.FORM_ID AS form_id, F.FORM_NAME AS form_name, F.FORM_SORT AS sort_id, F.FORM_CULTURE AS form_culture, " +
            "GROUP_CONCAT(T.FLOW_NAME ORDER BY T.FLOW_ID SEPARATOR ', ') AS flow_type_names FROM form F " + (isAll ? "LEFT " : "") +
            "JOIN flow_type T ON T.FORM_ID = F.FORM_ID GROUP BY F.FORM_ID, F.FORM_NAME, F.FORM_SORT, F.FORM_CULTURE ORDER BY F.FORM_ID");
    }

    public class EFormRepository
    {
        public DataTable GetList() => SqlDb.Query("SELECT FORM_ID AS form_id, FORM_CULTURE AS form_culture, FORM_NAME AS form_name FROM form ORDER BY FORM_ID");

        /// <summary>
        /// Null when no form has that id.
        /// </summary>
        public DataRow Get(int formId) => SqlDb.Query("SELECT * FROM form WHERE FORM_ID = @0", formId).Rows.Cast<DataRow>().FirstOrDefault();

        /// <summary>The stored definition of a form: an element for each column.</summary>
        public string GetXml(int formId) => Get(formId) is DataRow row
            ? new XElement("FormXml", row.Table.Columns.Cast<DataColumn>().Select(column => new XElement(column.ColumnName, row[column]))).ToString() : null;
    }

    public class AttachmentRepository
    {
        public DataRow Get(string id) => SqlDb.Query("SELECT * FROM form_attachment WHERE id = @0", id).Rows.Cast<DataRow>().FirstOrDefault();
    }

    /// <summary>The flow API of this program (/FenraNia/FlowAPI/...).</summary>
    public class FlowAPI
    {
        /// <summary>Seals a form for the user: 1 done, -1 the user does not manage forms, -2 no such form, -3 a database error.</summary>
        public int SealOnForm(int intFormId, string strSortId, int intUserId, string strDateTime, string strType, string strName, string strRemark)
        {
            try
            {
                // Only a user with IsAdmin = 1 may seal.
                if (Convert.ToInt32(SqlDb.Scalar("SELECT COUNT(*) FROM users WHERE UserId = @0 AND IsAdmin = 1", intUserId.ToString())) == 0)
                    return -1;
                if (Convert.ToInt32(SqlDb.Scalar("SELECT COUNT(*) FROM form WHERE FORM_ID = @0", intFormId)) == 0)
                    return -2;
                // A null sort id is stored as an empty string; the other strings are stored as
                // given.
                SqlDb.Execute("INSERT INTO form_seal (form_id, sort_id, user_id, seal_time, seal_type, seal_name, seal_remark) VALUES (@0, @1, @2, @3, @4, @5, @6)",
                    intFormId, strSortId ?? "", intUserId, strDateTime, strType, strName, strRemark);
                return 1;
            }
            catch (Exception)
            {
                // Any exception, not only one from the database, gives -3.
                return -3;
            }
        }

        /// <summary>POST form/view (form_id): the form's name, culture and HTML.</summary>
        public static async Task<IResult> FormView(HttpRequest request)
        {
            IFormCollection form = await request.ReadFormAsync();
            // A missing or non-numeric form_id becomes 0, so the answer is 404 unless a form has
            // id 0.
            DataRow row = new EFormRepository().Get(int.TryParse(form["form_id"], out int intFormId) ? intFormId : 0);
            if (row == null)
                return Results.NotFound();
            var storeItem = new { FormName = row["FORM_NAME"].ToString(), Language = row["FORM_CULTURE"].ToString() };
            var htmlView = new { FormView = DataTypeTools.GetString(row, "FORM_HTML") };
            // Passing JsonSerializerOptions.Default keeps the PascalCase names FlowOffice,
            // Controller, StoreItem and HTMLView. Without it, the web defaults would rename them
            // to camelCase.
            return Results.Json(new { FlowOffice = new { Controller = new { StoreItem = storeItem, HTMLView = htmlView } } }, JsonSerializerOptions.Default);
        }
    }
}
