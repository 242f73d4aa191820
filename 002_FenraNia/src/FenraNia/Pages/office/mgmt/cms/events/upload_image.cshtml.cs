/*
 * Receives one file from the editor's upload widget, stores it in the session user's temp folder
 * and returns the file's original name and temp URL as JSON. After the manager check it picks the
 * temp GUID, either the posted strTempGuid or a new one, and the folder, "cms" or the root when
 * strTempType is "avatar". It then applies a file-count cap, a size cap and a forbidden-extension
 * list from configuration, each refusal being HTTP 500 with an error message. The stored name is a
 * timestamp plus the extracted extension; new's OnPost later lists and moves the files from
 * "cms/<guid>".
 */
using System.Data;
using System.Data.SqlTypes;
using System.Text;
using System.Text.RegularExpressions;
using FenraNia.Code;
using FenraNia.Tables;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.FluentUI.AspNetCore.Components;
using Brasator.FenraNia.Data;

namespace FenraNia.Pages.office.mgmt.cms.events
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [RequestSizeLimit(20971520)]
    [RequestFormLimits(MultipartBodyLengthLimit = 20971520)]
    [IgnoreAntiforgeryToken]
    public class upload_imageModel : PageModel
    {
        private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;
        
        public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }
        
        // file upload from media, image, or drop
        public ActionResult OnPost(IFormFile upload)
        {
            var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
            var session = new FenraNia.Code.SessionService(this.HttpContext);
            
            var _strUserId = session.GetString("strUserId") ?? "";
            var _strUserDepartmentId = session.GetString("strUserDepartmentId") ?? "";
            var _strUserRoleId = session.GetString("strUserRoleId") ?? "";
            var _strUserIsDepartmentManager  = session.GetString("strUserIsDepartmentManager") ?? "";
            
            if (_strUserId == "" || _strUserIsDepartmentManager != "Y")
            {
                return StatusCode(500, new { error = new { message = "您無權限上傳公告附件。"} });
            }
            
            // A 21-digit timestamp down to the ten-millionth of a second names the stored file, so
            // two files in one folder collide only when both arrive in the same tick.
            string strNow = DateTime.Now.ToString("yyyyMMddHHmmssfffffff");
            
            // The fallback GUID is 32 hex digits without hyphens; a valid posted strTempGuid
            // replaces it in hyphenated form.
            string guid = string.Format("{0:n}", Guid.NewGuid());
            
            if (Request.HasFormContentType)
            {
                
                if (Request.Form.ContainsKey("strTempGuid") == true && Guid.TryParse(Request.Form["strTempGuid"].ToString(), out Guid tempGuid))
                {
                    guid = tempGuid.ToString();
                }
                
                // Form posts must name a temp type.
                if (Request.Form.ContainsKey("strTempType") == false || Request.Form["strTempType"] == "") {
                    return StatusCode(500, new { error = new { message = "strTempType 空白." }});
                }
            }
            
            string tempTypeFolder = (Request.Form["strTempType"] == "avatar" ? "" : "cms");
            string attCount = FenraNia.Code.ConfigService.GetConfig("app:office:attachment:count");

            if (attCount != "" && attCount != null)
            {
                
                int maxCount = 0;
                
                // Unparsable text leaves maxCount at 0, so once the folder exists every upload is
                // refused; with a setting of "5", the sixth file is refused.
                Int32.TryParse(attCount, out maxCount);
                
                // total attachment count could only up to 規定
                if (maxCount >= 0)
                {
                    var dir = new DirectoryInfo((new FileService(new AppSettings())).GetTempPath(_strUserId, tempTypeFolder+"/"+guid));
                    if (dir.Exists && dir.GetFiles().Length >= maxCount)
                    {
                        return StatusCode(500, new { error = new { message = "暫存附件超過規定，已超過可上傳數量。" }});
                    }
                }                
            }
            
            string attLimit = FenraNia.Code.ConfigService.GetConfig("app:office:attachment:max_size");
            string attDefault = FenraNia.Code.ConfigService.GetConfig("app:office:attachment:default_size");
            
            // A missing, invalid or negative max size becomes 9999 KB, and 0 means the default
            // size, which is 512 KB unless configured.
            if (int.TryParse(attLimit, out int limit) == false || limit < 0) {
                limit = 9999;
            }

            if (int.TryParse(attDefault, out int defaultLimit) == false || defaultLimit <= 0) {
                defaultLimit = 512;
            }

            // The size test uses >=, so a 2048 KB limit refuses a file of exactly 2097152 bytes.
            if (upload.Length >= (limit == 0 ? defaultLimit : limit) * 1024) {
                return StatusCode(500, new { error = new { message = "暫存附件超過規定，已超過可上傳數量。"} });
            }


            string ext = "";
            // The extension is the word run after the first dot of the first name-like match:
            // "photo.tar.gz" gives "tar", and no match leaves it empty.
            Match regFilename = Regex.Match(upload.FileName, @"([\w-]+\.(\w+))");
            if (regFilename.Success){
                ext = regFilename.Groups[2].Value;
            } 
            
            // Without an office list the HR list is used; entries are split on commas, trimmed and
            // compared case-insensitively.
            string extForbidden = FenraNia.Code.ConfigService.GetConfig("app:office:attachment:forbidden_suffixex");
            if (extForbidden == null || extForbidden == "") {
                extForbidden = FenraNia.Code.ConfigService.GetConfig("app:hr:forbidden_suffixex");
            }
            if (extForbidden != null && extForbidden != "")
            {
                bool bnExit = false;
                string[] extList = extForbidden.Split(',');
                foreach (string el in extList) {
                    if (el.ToLower().Trim() == ext.ToLower().Trim()) {
                        bnExit = true;
                        break;
                    }
                }
                
                if (bnExit == true)
                {
                    return StatusCode(500, new { error = new { message = "禁止此附件上傳，因為檔案名稱的副檔名為禁止。"} });
                }
            }
            
            
            
            // The file is stored as timestamp.extension inside the GUID folder.
            string realPath = (new FileService(new AppSettings())).GetTempPath(_strUserId, tempTypeFolder + "/"+ guid +"/"+strNow+"."+ext);
            
            // The GUID folder is created on the first upload; later uploads reuse it.
            if (Directory.Exists((new FileService(new AppSettings())).GetTempPath(_strUserId, tempTypeFolder + "/"+ guid )) == false)
            {
                Directory.CreateDirectory((new FileService(new AppSettings())).GetTempPath(_strUserId, tempTypeFolder + "/"+ guid ));
            }

            // FileMode.Create overwrites any file already at that path.
            using (var fileStream = new FileStream(realPath, FileMode.Create))
            {
                upload.CopyTo(fileStream);
            }

            // The response pairs the client's original file name with the temp URL for the stored
            // copy.
            var response = new {
                fileName = upload.FileName,
                url = (new FileService(new AppSettings())).GetTempUrl(_strUserId, tempTypeFolder + "/"+ guid +"/" + strNow + "."+ext),
            };

            return new JsonResult(response);
        }
    }
}
