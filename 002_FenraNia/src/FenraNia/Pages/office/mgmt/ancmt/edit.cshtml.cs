/*
 * Loads an announcement into an edit form and writes the edited fields back. OnGet and OnPost each
 * rebuild the session identity and run the same department-role and register checks before
 * touching the row. OnGet copies the row into the bound properties and looks up the recipient's
 * display name. OnPost validates the dates and subject through CheckAnnouncement, writes the
 * fields, saves, and redirects to the list. Two further handlers serve the editor's script:
 * OnPostDeleteFile removes a temporary attachment and returns the file's text as JSON, and
 * OnGetHomePicture redirects to an image picked from a semicolon-separated list of names.
 */
using System.Data;
using System.Data.SqlTypes;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.FluentUI.AspNetCore.Components;
using Brasator.FenraNia.Data;
using FenraNia.Code;
using Microsoft.AspNetCore.Mvc;

namespace FenraNia.Pages.office.mgmt.ancmt
{
    /// <summary>
    /// The antiforgery attribute applies to every POST handler here, OnPostDeleteFile included, so
    /// each must carry the form token.
    /// </summary>
    [Microsoft.AspNetCore.Mvc.ValidateAntiForgeryToken]
    [Microsoft.AspNetCore.Authorization.Authorize]
    public class editModel : PageModel
    {
        private readonly IStringLocalizer<editModel> _stringLocalizer;
        
        long _intOldPage;
        long _intAnnouncementId;
        string _strUserId;
        string _strUserDepartmentId;
        bool _isPost = false;
        string _redisKey = null;
        
        string _strEmployeeTypeCode;
        
        public string strAttach = null;
        
        public long intMaxFileSize;
        public string strAttachMaxSize;
        
        /// <summary>
        /// OnPost sets this to true only after both permission checks pass; it stays false on GET
        /// and on every refusal before that point.
        /// </summary>
        public bool isPost = false;
        public string strMessage;
        public string strStorageError;
        
        /// <summary>
        /// Holds the row's plain Content column on GET, while the bound strAnnouncementContent
        /// carries the Richtext column into the editor.
        /// </summary>
        string _strAnnouncementContent = "";
        
        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
            
            
        }

        /// <summary>
        /// Bound on GET and POST from the "id" key; 0 (missing or unparsable) is reported as not
        /// existing.
        /// </summary>
        [BindProperty (Name = "id", SupportsGet = true)]
        public long intAnnouncementId { get; set; }


        [BindProperty (Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }
        
        /// <summary>
        /// Key of the recipient, read against users when ToUser is "U" and against departments when
        /// it is "D".
        /// </summary>
        [BindProperty]
        public string ToId { get; set; }
        
        [BindProperty]
        public string ToName { get; set; }
        
        /// <summary>
        /// Recipient type code, copied from and back to the row's ToTypeCode.
        /// </summary>
        [BindProperty]
        public string ToUser { get; set; }
        
        /// <summary>
        /// Filled only on GET, from the name lookup chosen by ToUser.
        /// </summary>
        [BindProperty]
        public string ToUserName { get; set; }
        
        [BindProperty]
        public bool isImportant { get; set; }
        
        /// <summary>
        /// ConvertEmptyStringToNull = false keeps an emptied subject as "" instead of null, so the
        /// length check in CheckAnnouncement reads a string.
        /// </summary>
        [BindProperty]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string strSubject { get; set; }
        
        /// <summary>
        /// Dates travel as yyyy/MM/dd text; OnGet writes them in that pattern and CheckAnnouncement
        /// parses the same pattern back.
        /// </summary>
        [BindProperty]
        public string strBeginDate { get; set; }
        
        [BindProperty]
        public string strEndDate { get; set; }
        
        [BindProperty]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string strAnnouncementContent { get; set; }
        
        [BindProperty]
        public string strAnnouncementRichtext { get; set; }
        
        [BindProperty]
        public string strTempGuid { get; set; }
                
        public void OnGet()
        {
            
            var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
            var session = new FenraNia.Code.SessionService(this.HttpContext);
            
            _strUserId = session.GetString("strUserId") ?? "";
            _strUserDepartmentId = session.GetString("strUserDepartmentId") ?? "";
            
            
            // The page number is clamped so that negative values count as 0.
            if (intPage<=0) {
                _intOldPage = 0;
            } else {
                _intOldPage=intPage;
            }
            
            // A non-positive id means no row can match, so the page shows the not-exists message
            // without querying.
            if (intAnnouncementId <= 0) {
                strMessage = _stringLocalizer["notexists"];
                return;
            }
            
            
            // check department role
            dbContext.uxdepartmentroles.Where(
                x => x.UserId == _strUserId
                    && x.RoleId == 100534
            ).ToList();

            List<uxdepartmentrole> lstDepartmentRole = dbContext.uxdepartmentroles.Where(
                x => x.UserId == _strUserId
                && x.RoleId == 100534
            ).ToList();
                
            decimal decRoleId;
            // Without a department-role row for the user, the form is not filled and only the
            // permission message is shown.
            if (lstDepartmentRole.Count == 0) {
                strMessage = _stringLocalizer["msgNoPermission"];
                return;
            }
            
            // Only the first row is examined; the loop breaks after the check.
            foreach(var udr in lstDepartmentRole)
            {
                decRoleId = udr.RoleId;
                if (!
                    (
                        (decRoleId >= 100521 && decRoleId <= 100528) || decRoleId == 100534
                    )
                ) {
                    strMessage = _stringLocalizer["msgNoPermission"];
                    return;
                }

                break;
            }
            
            
            dbContext.uxregisters.Where(
                x => x.UserId == _strUserId
                && x.DepartmentId == _strUserDepartmentId
            ).ToList();
            
            List<uxregister> lstUxRegister = dbContext.uxregisters.Where(x => x.UserId == _strUserId && x.DepartmentId == _strUserDepartmentId).ToList();
                
            decimal decEmployeeRoleId;
            // The register row must match the session user and department; none means no
            // permission.
            if (lstUxRegister.Count == 0) {
                strMessage = _stringLocalizer["msgNoPermission"];
                return;
            }
            
            foreach(var ur in lstUxRegister)
            {
                decEmployeeRoleId = ur.EmployeeRoleId;
                _strEmployeeTypeCode = ur.EmployeeTypeCode;
                
                // Same gate as the other handlers: employee role 100514 to 100517 inclusive and a
                // type code of "0" to "3".
                if (decEmployeeRoleId < 100514 || decEmployeeRoleId > 100517)
                {
                    strMessage = _stringLocalizer["msgNoPermission"];
                    return;
                }

                if (_strEmployeeTypeCode != "0" && _strEmployeeTypeCode != "1" && _strEmployeeTypeCode != "2" && _strEmployeeTypeCode != "3")
                {
                    strMessage = _stringLocalizer["msgNoPermission"];
                    return;
                }
                break;
            }
            
            // begin of query
            var clsAnnouncement = dbContext.announcements.Where(x => x.AnnouncementId == intAnnouncementId.ToString()).ToList();
            // An empty result leaves every bound field unset and shows the not-exists message.
            if (clsAnnouncement.Count == 0)
            {
                strMessage = _stringLocalizer["notexists"];
                return;
            }
            
            // The first matching row fills the form, with ToTypeCode going into ToUser.
            this.ToId = clsAnnouncement[0].ToId;
            this.ToUser = clsAnnouncement[0].ToTypeCode;
            this.isImportant = clsAnnouncement[0].Important;
            this.strSubject = clsAnnouncement[0].Subject;
            // Dates are formatted in the pattern CheckAnnouncement expects, so posting an
            // unchanged form parses cleanly.
            this.strBeginDate = clsAnnouncement[0].BeginDate.ToString("yyyy/MM/dd");
            this.strEndDate = clsAnnouncement[0].EndDate.ToString("yyyy/MM/dd");
            // The editor is seeded from Richtext, with a null value shown as empty.
            this.strAnnouncementContent = (clsAnnouncement[0].Richtext ?? "");
            
            this._strAnnouncementContent = clsAnnouncement[0].Content;
            
            // Only "U" and "D" trigger a name lookup; any other code, or a missing user or
            // department (through FirstOrDefault()?.), leaves ToUserName null.
            switch (ToUser)
            {
                case "U":

                    var clsUser = dbContext.users.Where(x => x.UserId == ToId).ToList();
                    this.ToUserName = clsUser.FirstOrDefault()?.Name;
                    break;

                case "D":
                    var clsDept = dbContext.departments.Where(x => x.DepartmentId == ToId).ToList();
                    this.ToUserName =  clsDept.FirstOrDefault()?.Name;
                    break;
            }
        }
        
        
        
        /// <summary>
        /// Saves the posted form: it repeats the permission checks, validates the dates and
        /// subject, updates the tracked row and redirects to the list.
        /// </summary>
        public void OnPost()
        {
            
            var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
            var session = new FenraNia.Code.SessionService(this.HttpContext);
            
            _strUserId = session.GetString("strUserId") ?? "";
            _strUserDepartmentId = session.GetString("strUserDepartmentId") ?? "";
            
            
            if (intPage <= 0) {
                _intOldPage = 0;
            } else {
                _intOldPage = intPage;
            }
            
            if (intAnnouncementId <= 0)
            {
                strMessage = _stringLocalizer["notexists"];
                return;
            }
            
            
            // check department role
            dbContext.uxdepartmentroles.Where(
                x => x.UserId == _strUserId
                && x.RoleId == 100534
            ).ToList();

            List<uxdepartmentrole> lstDepartmentRole = dbContext.uxdepartmentroles.Where(
                x => x.UserId == _strUserId
                && x.RoleId == 100534
            ).ToList();
                
            decimal decRoleId;
            if (lstDepartmentRole.Count == 0) {
                strMessage = _stringLocalizer["msgNoPermission"];
                return;
            }
            
            foreach(var udr in lstDepartmentRole)
            {
                decRoleId = udr.RoleId;
                // The role test on post accepts 100521 to 100528 or 100534 to 100540, while OnGet
                // accepts 100521 to 100528 or exactly 100534.
                if (!
                    ((decRoleId >= 100521 && decRoleId <= 100528) || (decRoleId >= 100534 && decRoleId <= 100540))
                ) {
                    strMessage = _stringLocalizer["msgNoPermission"];
                    return;
                }

                break;
            }
            
            dbContext.uxregisters.Where(
                x => x.UserId == _strUserId
                && x.DepartmentId == _strUserDepartmentId
            ).ToList();
            
            List<uxregister> lstUxRegister = dbContext.uxregisters.Where(x=>x.UserId==_strUserId && x.DepartmentId == _strUserDepartmentId).ToList();
                
            decimal decEmployeeRoleId;
            if (lstUxRegister.Count==0) {
                strMessage = _stringLocalizer["msgNoPermission"];
                return;
            }
            
            foreach(var ur in lstUxRegister)
            {
                decEmployeeRoleId = ur.EmployeeRoleId;
                _strEmployeeTypeCode = ur.EmployeeTypeCode;
                
                if (decEmployeeRoleId < 100514 || decEmployeeRoleId > 100517)
                {
                    strMessage = _stringLocalizer["msgNoPermission"];
                    return;
                }

                if (_strEmployeeTypeCode != "0" && _strEmployeeTypeCode != "1" && _strEmployeeTypeCode != "2" && _strEmployeeTypeCode != "3")
                {
                    strMessage = _stringLocalizer["msgNoPermission"];
                    return;
                }
                break;
            }
            
            // From here on the view knows the user passed the checks, even if a later step refuses
            // the data.
            isPost = true;
            
            
            
            var clsAnnouncement = dbContext.announcements.Where(x => x.AnnouncementId == intAnnouncementId.ToString()).ToList();
            
            // The row is loaded and tracked, so the assignments below are written by SaveChanges.
            if (clsAnnouncement.Count == 0)
            {
                strMessage = _stringLocalizer["notexists"];
                return;
            }
            
            var configService = new ConfigService();
            var strAttachPath = "";
            
            // When an attachment path is configured, its mapped directory is created if absent; an
            // empty setting skips this step.
            if (ConfigService.GetConfig("office:attachment:path") != "")
            {
                strAttachPath = configService.MapPath(ConfigService.GetConfig("office:attachment:path"));
                if (!System.IO.Directory.Exists(strAttachPath))
                {
                    System.IO.Directory.CreateDirectory(strAttachPath);
                }
            }

            var strContentType = Request.ContentType ?? "";
            // Only form posts go on; StartsWith is used because the header may carry parameters,
            // for example "multipart/form-data; boundary=...".
            if (!strContentType.StartsWith("multipart/form-data") && 
                !strContentType.StartsWith("application/x-www-form-urlencoded")
            )
            {
                strMessage = "上傳文件結構出現問題";
                return;
            }
            
            // continue post
            strMessage = CheckAnnouncement(strBeginDate, strEndDate, strSubject, out DateTime dAnnouncementBeginTime, out DateTime dAnnouncementEndTime);
            // A non-null result is the refusal text to show; the out dates are then not used.
            if (strMessage != null)
            {
                return;
            }
            
            // The recipient type and key are overwritten with whatever the form posted.
            clsAnnouncement[0].ToTypeCode = ToUser;
            clsAnnouncement[0].ToId = ToId;
            //供搜尋有權限的人用的欄位
            switch (ToUser)
            {
                case "U":

                    var clsUser = dbContext.users.Where(x => x.UserId == ToId).ToList();
                    break;
                case "D":
                    var clsDept = dbContext.users.Where(x => x.UserId == ToId).ToList();
                    break;
            }
             
            // The subject and dates have passed CheckAnnouncement at this point.
            clsAnnouncement[0].Subject = strSubject;
            clsAnnouncement[0].Important = isImportant;
            clsAnnouncement[0].BeginDate = dAnnouncementBeginTime;
            clsAnnouncement[0].EndDate = dAnnouncementEndTime;
            
            // The editor's HTML goes into Richtext; the plain Content column is left as it was.
            clsAnnouncement[0].Richtext = strAnnouncementContent;
            
            // Every save moves the announcement to the editor's session department.
            clsAnnouncement[0].DepartmentId = _strUserDepartmentId;
            
            // One SaveChanges writes all the field changes on the tracked row.
            dbContext.SaveChanges();
            
            _strAnnouncementContent = strAnnouncementContent;
            
            strMessage = "修改公告已成功，返回公告新列表。";
            // Goes back to the list page given by pager.
            Response.Redirect("./index?pager="+intPage);
        }

        /// <summary>
        /// Reads the posted dates (yyyy/MM/dd, 1900/01/01-2199/12/31) and checks the subject (at most 50
        /// characters): the message that refuses them, or null.
        /// </summary>
        public static string CheckAnnouncement(string strBeginDate, string strEndDate, string strSubject, out DateTime dAnnouncementBeginTime, out DateTime dAnnouncementEndTime)
        {
            // The out end date must be set before the first early return, since every path must
            // assign both out parameters.
            dAnnouncementEndTime = DateTime.MinValue;
            // With a null provider the current culture applies, and the slash in the pattern
            // stands for that culture's date separator.
            if (!DateTime.TryParseExact(strBeginDate, "yyyy/MM/dd", null, System.Globalization.DateTimeStyles.None, out dAnnouncementBeginTime))
            {
                return "開始日期的日期時間格式不正確";
            }
            // A date of exactly 1753/01/01 is raised to 1900/01/01 so it passes the lower bound;
            // any other date before 1900 is refused below.
            if (dAnnouncementBeginTime == DateTime.Parse("1753/01/01")) dAnnouncementBeginTime = DateTime.Parse("1900/01/01");

            
            // Both bounds are inclusive: 2199/12/31 passes and 2200/01/01 is refused.
            if (dAnnouncementBeginTime.CompareTo(DateTime.Parse("1900/01/01"))<0 || dAnnouncementBeginTime.CompareTo(DateTime.Parse("2199/12/31"))>0)
            {
                return "開始日期的日期時間格式不在取值範圍 - "+dAnnouncementBeginTime.ToString("hh:mm");
            }
        
            // The end date goes through the same parse, substitution and range test as the begin
            // date; nothing requires it to fall after the begin date.
            if (!DateTime.TryParseExact(strEndDate, "yyyy/MM/dd", null, System.Globalization.DateTimeStyles.None, out dAnnouncementEndTime))
            {
                return "結束日期的日期時間格式不正確";
            }
            if (dAnnouncementEndTime == DateTime.Parse("1753/01/01")) dAnnouncementEndTime = DateTime.Parse("1900/01/01");
            
            if (dAnnouncementEndTime.CompareTo(DateTime.Parse("1900/01/01"))<0 || dAnnouncementEndTime.CompareTo(DateTime.Parse("2199/12/31"))>0)
            {
                return "結束日期的日期時間格式不在取值範圍 - "+dAnnouncementEndTime.ToString("hh:mm");
            }

            // Length counts UTF-16 units: a 50-unit subject passes and 51 is refused.
            if (strSubject.Length>50)
            {
                return "主旨長度不得超過50字元";
            }
            return null;
        }

        /// <summary>
        /// Removes a temporary attachment named in the query and returns the file's text as JSON;
        /// refusals are JSON errors with HTTP 500.
        /// </summary>
        public ActionResult OnPostDeleteFile()
        {
            String strAttachment;
            
            strAttachment = Request.Query["strAttachment"].ToString();
            
            // Refuses when the session user id equals the empty string.
            if (HttpContext.Session.GetString("strUserId") == "")
            {
                return new JsonResult(new { error = "移除附件: 您的工號為空。" }) { StatusCode = 500 };
            }

            if (strAttachment == "") {
                return new JsonResult(new { error = "移除附件: 附件名稱為空。" }) { StatusCode = 500 };
            }

            // GetFileName drops any directory part of the name, so "x/../report.txt" becomes
            // "report.txt" and only the temp folder itself is addressed.
            strAttachment = System.IO.Path.GetFileName(strAttachment);
                
            // 正式 XXXX-20210509.csv
            
            var configService = new ConfigService();
            var strTempPath = "";
            
            // The removal happens only when a temp path is configured; otherwise the response just
            // reports the empty path.
            if (ConfigService.GetConfig("office:attachment:temp_path") != "")
            {
                strTempPath = configService.MapPath(ConfigService.GetConfig("office:attachment:temp_path"));

                // The file's text is read into strAnnouncementContent before the delete, so the
                // response can return it.
                if (ConfigService.GetConfig("app:office:attachment:path") != "") {     
                    strAnnouncementContent = System.IO.File.ReadAllText(strTempPath+strAttachment);
                }

                // The name is rebuilt from its stem and extension, which leaves it unchanged when
                // it has one: "report.txt" gives "report" plus ".txt"; a name without a dot gains
                // a hyphen, "report" becoming "report-".
                strAttachment = System.IO.Path.GetFileNameWithoutExtension(strAttachment+"-") + System.IO.Path.GetExtension(strTempPath + strAttachment);
                
                
                System.IO.File.Delete(strTempPath + strAttachment);
                
                // Null content returns as empty, and each double quote is sent with a backslash
                // before it.
                return new JsonResult(new { Content = (strAnnouncementContent ?? "").Replace("\"", "\\\"") });
                
            }
            
            return new JsonResult(new { Content = "移除附件暫存檔: "+strTempPath });
        }
        
        /// <summary>
        /// Redirects to an image URL for one name out of a semicolon-separated list in strAttachs,
        /// chosen by the index in "i".
        /// </summary>
        public ActionResult OnGetHomePicture()
        {
            String strAttach;
            String strNewFilename;
            String[] strFilename;
            int intAttachIndex;
            
            strAttach = Request.Query["strAttachs"].ToString();
            
            strNewFilename = strAttach;
            strFilename = strAttach.Split(';');
            intAttachIndex = 0;
            // An unparsable "i" leaves 0, so the first name is used; for "a.png;b.png", i=1 picks
            // "b.png" and i=2 is refused.
            int.TryParse(HttpContext.Request.Query["i"].ToString(), out intAttachIndex);
                
            if (intAttachIndex < 0 || strFilename.Length <= intAttachIndex || strFilename[intAttachIndex] == null) {
                return new JsonResult(new { error = "請先上傳封面照片。" }) { StatusCode = 500 };
            }
            
            // Refuses when the session value strUnitFilename equals the empty string.
            if (HttpContext.Session.GetString("strUnitFilename") == "") {
                return new JsonResult(new { error = "移除附件: 工號為空。" }) { StatusCode = 500 };
            }
            
            var configService = new ConfigService();
            string strTempPath = configService.MapPath(ConfigService.GetConfig("app:office:attachment:temp_path"));
                
            // An empty mapped temp path is refused before any image URL is built.
            if (strTempPath == "") {
                return new JsonResult(new { error = "附件暫存目錄不存在，請稍後再試。" }) { StatusCode = 500 };
            }
            
            // The target is the URL CmsService.Image builds for the chosen name, the announcement
            // id and a folder under "uploader/" named by SQLConn.GetValue("userAlias"), with
            // "no-image.png" passed as its last argument.
            return Redirect(
                (string) (new CmsService()).Image(intAnnouncementId, "uploader/"+SQLConn.GetValue("userAlias"), strFilename[intAttachIndex], "", "no-image.png")
            );
        }
    }
}
