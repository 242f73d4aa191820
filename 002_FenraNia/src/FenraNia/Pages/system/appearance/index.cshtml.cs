/*
 * Edits the login and site branding settings kept in the shared cloud configuration and manages
 * the login wallpaper file. OnGet reads each setting and falls back to a localized default when
 * the value is empty or holds the fixed placeholder text. OnPost writes all bound fields back,
 * stores an uploaded wallpaper as a new file record, then reruns OnGet so the form shows the
 * stored values. The DeleteWallpaper handler clears the wallpaper setting and removes its file and
 * records. The wallpaper setting holds either an http URL or file: followed by a file record id.
 */
using CoreNet.Service;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Web;
using Microsoft.Extensions.Configuration;

namespace FenraNia.Pages.system.appearance
{
    /// <summary>
    /// Every handler needs a signed-in user and a valid antiforgery token, including the
    /// DeleteWallpaper JSON handler.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class indexModel : PageModel
    {
        private readonly IConfiguration _configuration;
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        public indexModel(IConfiguration cfg, IStringLocalizer<indexModel> stringLocalizer)
        {
            _configuration = cfg;
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty]
        public string strLoginTitle { get; set; }
        [BindProperty]
        public string strLoginTop { get; set; }
        [BindProperty]
        public string strLoginHello { get; set; }
        [BindProperty]
        public string strLoginBottom { get; set; }
        /// <summary>
        /// Optional upload; when it is null, the wallpaper setting is left as it is.
        /// </summary>
        [BindProperty]
        public IFormFile fileLoginWallpaper { get; set; }
        [BindProperty]
        public string strTitle { get; set; }
        [BindProperty]
        public string strBrowserTitle { get; set; }
        [BindProperty]
        public string strLogoImg { get; set; }
        [BindProperty]
        public string strPwaShortName { get; set; }
        [BindProperty]
        public string strIcpNumber { get; set; }
        [BindProperty]
        public string strIcpPublicSecurity { get; set; }
        public bool isCopyright;
        public bool isCommunity;
        /// <summary>
        /// Holds the localized default ICP number apart from strIcpNumber, which a stored value may
        /// replace.
        /// </summary>
        public string strCfgIcpNumber { get; set; }
        public string strLitLoginHello;
        /// <summary>
        /// Display URL for the wallpaper: empty, an http URL as stored, or an open/images link for
        /// a stored file record.
        /// </summary>
        public string strLitLoginWallpaper;
        public string strMessage;
        public void OnGet()
        {
            LibCommon pubCls = new LibCommon(HttpContext);
            if (pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.COPYRIGHTBY), _configuration) == "community")
            {
                isCopyright = false;
                isCommunity = false;
            }
            else
            {
                isCopyright = true;
                isCommunity = true;
            }
            string strCloudConfigSecret;
            strCloudConfigSecret = pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.LOGINTITLE), _configuration);
            strLoginTitle = _stringLocalizer.GetEnString("ad102");
            // An empty value and the fixed placeholder text both count as unset, so the localized
            // default stays. The same test is repeated for every setting below.
            if (strCloudConfigSecret != "" && strCloudConfigSecret != "系统待激活，请先激活系统再使用。")
            {
                strLoginTitle = strCloudConfigSecret;
            }
            strCloudConfigSecret = pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.LOGINTOP), _configuration);
            strLoginTop = _stringLocalizer.GetEnString("ad75");
            if (strCloudConfigSecret != "" && strCloudConfigSecret != "系统待激活，请先激活系统再使用。")
            {
                strLoginTop = strCloudConfigSecret;
            }
            strCloudConfigSecret = pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.LOGINHELLO), _configuration);
            strLoginHello = _stringLocalizer.GetEnString("ad76");
            if (strCloudConfigSecret != "" && strCloudConfigSecret != "系统待激活，请先激活系统再使用。")
            {
                strLoginHello = strCloudConfigSecret;
            }
            strCloudConfigSecret = pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.LOGINBOTTOM), _configuration);
            strLoginBottom = _stringLocalizer.GetEnString("ad77");
            if (strCloudConfigSecret != "" && strCloudConfigSecret != "系统待激活，请先激活系统再使用。")
            {
                strLoginBottom = strCloudConfigSecret;
            }
            strCloudConfigSecret = pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.WEBTITLE), _configuration);
            strTitle = _stringLocalizer.GetEnString("ad103");
            if (strCloudConfigSecret != "" && strCloudConfigSecret != "系统待激活，请先激活系统再使用。")
            {
                strTitle = strCloudConfigSecret;
            }
            strCloudConfigSecret = pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.BROWSERTITLE), _configuration);
            strBrowserTitle = _stringLocalizer.GetEnString("ad104");
            if (strCloudConfigSecret != "" && strCloudConfigSecret != "系统待激活，请先激活系统再使用。")
            {
                strBrowserTitle = strCloudConfigSecret;
            }
            strCloudConfigSecret = pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.LOGOIMG), _configuration);
            strLogoImg = _stringLocalizer.GetEnString("ad129");
            if (strCloudConfigSecret != "" && strCloudConfigSecret != "系统待激活，请先激活系统再使用。")
            {
                strLogoImg = strCloudConfigSecret;
            }
            strCloudConfigSecret = pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.PWASHORTNAME), _configuration);
            strPwaShortName = _stringLocalizer.GetEnString("ad130");
            if (strCloudConfigSecret != "" && strCloudConfigSecret != "系统待激活，请先激活系统再使用。")
            {
                strPwaShortName = strCloudConfigSecret;
            }
            strCloudConfigSecret = pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.ICPNUMBER), _configuration);
            strCfgIcpNumber = _stringLocalizer.GetEnString("ad131");
            // strIcpNumber starts from the default and is overwritten only by a real stored value.
            strIcpNumber = strCfgIcpNumber;
            if (strCloudConfigSecret != "" && strCloudConfigSecret != "系统待激活，请先激活系统再使用。")
            {
                strIcpNumber = strCloudConfigSecret;
            }
            strCloudConfigSecret = pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.ICPPUBLICSECURITY), _configuration);
            strIcpPublicSecurity = _stringLocalizer.GetEnString("ad132");
            if (strCloudConfigSecret != "" && strCloudConfigSecret != "系统待激活，请先激活系统再使用。")
            {
                strIcpPublicSecurity = strCloudConfigSecret;
            }
            strCloudConfigSecret = pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.LOGINWALLPAPER), _configuration);
            // The stored form file:42 drops its five-character prefix and becomes
            // /open/images?id=42. Http URLs and an empty value pass through unchanged.
            strLitLoginWallpaper = strCloudConfigSecret.StartsWith("http") || strCloudConfigSecret == "" ? strCloudConfigSecret : "/open/images?id=" + strCloudConfigSecret.Substring(5);
        }
        public void OnPost()
        {
            LibCommon pubCls = new LibCommon(HttpContext);
            if (pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.COPYRIGHTBY), _configuration) == "community")
            {
                isCopyright = false;
                isCommunity = false;
            }
            else
            {
                isCopyright = true;
                isCommunity = true;
            }
            // Keys are the setting enums and values are the bound fields. Because string binding
            // turns blank input into null, a blank or missing field is passed on as null.
            Dictionary<LibEnumHelper.CloudConfig, string> values = new Dictionary<LibEnumHelper.CloudConfig, string>
            {
                [LibEnumHelper.CloudConfig.LOGINTITLE] = strLoginTitle,
                [LibEnumHelper.CloudConfig.LOGINTOP] = strLoginTop,
                [LibEnumHelper.CloudConfig.LOGINHELLO] = strLoginHello,
                [LibEnumHelper.CloudConfig.LOGINBOTTOM] = strLoginBottom,
                [LibEnumHelper.CloudConfig.WEBTITLE] = strTitle,
                [LibEnumHelper.CloudConfig.BROWSERTITLE] = strBrowserTitle,
                [LibEnumHelper.CloudConfig.LOGOIMG] = strLogoImg,
                [LibEnumHelper.CloudConfig.PWASHORTNAME] = strPwaShortName,
                [LibEnumHelper.CloudConfig.ICPNUMBER] = strIcpNumber,
                [LibEnumHelper.CloudConfig.ICPPUBLICSECURITY] = strIcpPublicSecurity
            };
            // Each enum's description is the setting name that gets stored.
            List<LibSystemConfigModel> modelSystemConfig = values.Select(item => new LibSystemConfigModel { var_name = LibEnumHelper.GetEnumDescription(item.Key), var_value = item.Value }).ToList();
            // The old wallpaper must be deleted before SystemConfig saves the new value, because
            // the delete handler finds the old file through the stored setting; run later, it
            // would remove the new wallpaper. Its JSON result is discarded here, so a failed
            // delete does not stop the upload.
            if (fileLoginWallpaper != null)
            {
                // The new wallpaper is a file record of module 325 that open/images serves; the old one goes.
                OnPostDeleteWallpaperAsync();
                // Inserts the record, names its file after the new auto-increment id and returns
                // that id. All three statements run in one batch, so LAST_INSERT_ID refers to this
                // insert throughout.
                string strFileId = SqlDb.Scalar("INSERT INTO document_file_parameter (module_id, file_path) VALUES ('325', 'wallpaper'); UPDATE document_file_parameter SET file_name = CONCAT(document_file_id, '.png') WHERE document_file_id = LAST_INSERT_ID(); SELECT LAST_INSERT_ID()").ToString();
                string strFile = PathShareUtility.Map("sources/1/325/wallpaper/" + strFileId + ".png");
                // Creates the wallpaper folder on first use. The path matches what open/images
                // rebuilds from file_path wallpaper.
                Directory.CreateDirectory(Path.GetDirectoryName(strFile));
                // File.Create overwrites any file with the same name, and the using block closes
                // the file before the settings are saved.
                using (FileStream stream = System.IO.File.Create(strFile))
                {
                    fileLoginWallpaper.CopyTo(stream);
                }
                // Stored as file: plus the new id, the form that OnGet and the delete handler
                // parse.
                modelSystemConfig.Add(new LibSystemConfigModel { var_name = "LOGINWALLPAPER", var_value = "file:" + strFileId });
            }
            pubCls.SystemConfig(modelSystemConfig);
            // Reloads every field from storage, so the page shows what was actually saved,
            // including the new wallpaper link.
            OnGet();
            strMessage = _stringLocalizer["The settings are saved."];
        }
        /// <summary>
        /// JSON handler reached as DeleteWallpaper. It answers oper error when no wallpaper is set,
        /// the id is not numeric or no file record is found, and success otherwise.
        /// </summary>
        public ActionResult OnPostDeleteWallpaperAsync()
        {
            LibCommon pubCls = new LibCommon(HttpContext);
            string strCloudConfigSecret = pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.LOGINWALLPAPER), _configuration);
            if (string.IsNullOrEmpty(strCloudConfigSecret))
            {
                return new JsonResult(new { oper = "error", id = "", name = "", message = "" });
            }
            strCloudConfigSecret = pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.LOGINWALLPAPER), _configuration);
            // An http wallpaper has no local file, so only the setting is cleared and the change
            // is sent through TransmitJson.
            if (strCloudConfigSecret.Substring(0, 4) == "http")
            {
                List<LibSystemConfigModel> modelSystemConfig = new List<LibSystemConfigModel>
                {
                    new LibSystemConfigModel { var_name = "LOGINWALLPAPER", var_value = "" }
                };
                pubCls.SystemConfig(modelSystemConfig);
                LibJson.TransmitJson(HttpContext, LibEnumHelper.GetEnumDescription(LibEnumHelper.JsonTransmit.UPLOAD), LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.LOGINWALLPAPER), "delAll", "", "", "", "", "", "64", "", "0");
                return new JsonResult(new { oper = "success", id = "", name = "", message = "" });
            }
            else
            {
                string userDocumentFileId;
                // Strips the five-character file: prefix, leaving the file record id.
                userDocumentFileId = strCloudConfigSecret.Substring(5, strCloudConfigSecret.Length - 5);
                if (!long.TryParse(userDocumentFileId, out _))
                {
                    return new JsonResult(new { oper = "error", id = "", name = "", message = "" });
                }
                string cloudStorageInfo = pubCls.LoadDataDynamicIntoJson("325", userDocumentFileId, "select file_path from document_file_parameter");
                // A missing file record, returned as null, empty or an empty JSON array, ends the
                // call before anything is changed.
                if (cloudStorageInfo == null || cloudStorageInfo == "[]" || cloudStorageInfo == "")
                {
                    return new JsonResult(new { oper = "error", id = "", name = "", message = "" });
                }
                string strStoragePath;
                // The file's storage path comes from the attachment row that shares the record id.
                strStoragePath = (string)pubCls.LoadScalarDynamic("325", "select filestorage_path from document_file_attachment where document_file_attachment_id=" + userDocumentFileId);
                List<LibSystemConfigModel> modelSystemConfig1 = new List<LibSystemConfigModel>
                    {
                        new LibSystemConfigModel { var_name = "LOGINWALLPAPER", var_value = "" }
                    };
                // The setting is cleared and the change is sent before files and rows are removed,
                // so a failure during removal still leaves no wallpaper configured.
                pubCls.SystemConfig(modelSystemConfig1);
                LibJson.TransmitJson(HttpContext,  LibEnumHelper.GetEnumDescription(LibEnumHelper.JsonTransmit.UPLOAD), LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.LOGINWALLPAPER) , "delAll", "", "", "", "", "", "64", "", "0");
                strStoragePath = pubCls.ConvertTransferPath(HttpContext, "2", strStoragePath);
                pubCls.DelFile(PathShareUtility.Map(strStoragePath));
                // Removes the attachment row and then the file record, both keyed by the same id.
                string strSql = "Delete from document_file_attachment where document_file_attachment_id=@recordId";
                List<Microsoft.Data.SqlClient.SqlParameter> _sqlParas = new List<Microsoft.Data.SqlClient.SqlParameter>
                {
                    new Microsoft.Data.SqlClient.SqlParameter("@recordId", userDocumentFileId)
                };
                pubCls.ExecuteSqlNoReturn(strSql, ref _sqlParas);
                strSql = "Delete from document_file_parameter where document_file_id=@recordId";
                _sqlParas = new List<Microsoft.Data.SqlClient.SqlParameter>
                {
                    new Microsoft.Data.SqlClient.SqlParameter("@recordId", userDocumentFileId)
                };
                pubCls.ExecuteSqlNoReturn(strSql, ref _sqlParas);
                return new JsonResult(new { oper = "success", id = "", name = "", message = "" });
            }
        }
        /// <summary>
        /// Cuts a string to at most maxLength characters: Truncate("abcdef", 3) gives abc. Null,
        /// empty or shorter strings come back unchanged.
        /// </summary>
        public string Truncate(string str, int maxLength) { if (string.IsNullOrEmpty(str) || str.Length <= maxLength) return str; return str.Substring(0, maxLength); }
    }
}
