/*
 * Creates an event post in channel 1 and moves its uploaded files into that post's attachment
 * folder. OnGet issues a fresh temp GUID and the size limit shown on the form. The upload_image
 * handler stores files under the user's temp folder "cms/<guid>" for that GUID. OnPost, after the
 * manager check, lists those files, inserts the cmsPost, moves the files into the folder derived
 * from the new post id and deletes the temp folder. It then records the file names in a
 * cmsAttachment row and redirects to the read page.
 */
using System.Data;
using System.Data.SqlTypes;
using System.Text;
using FenraNia.Code;
using FenraNia.Tables;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.FluentUI.AspNetCore.Components;
using Brasator.FenraNia.Data;

namespace FenraNia.Pages.office.mgmt.cms.events
{
    [ValidateAntiForgeryToken]
    [Microsoft.AspNetCore.Authorization.Authorize]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;
        
        string _strUserId;
        string _strUserDepartmentId;
        string _strUserRoleId;
        string _strUserIsDepartmentManager;
        bool _isPost;
        bool _isFileLimited;
        string _redisKey;
        
        public long intMaxFileSize;
        public string strAttachMaxSize;
        public bool isPost = false;
        public string strMessage;
        public string strStorageError;
        
        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }
        
        [BindProperty]
        public string ToId { get; set; }
        
        [BindProperty]
        public string ToUser { get; set; }
        
        [BindProperty]
        public string strPostTitle { get; set; }
        
        [BindProperty]
        public string strPostContent { get; set; }
        
        [BindProperty]
        public bool isPublished { get; set; } = true;
        
        [BindProperty]
        public bool isAllowComment { get; set; } = true;
        
        [BindProperty]
        public string strTempGuid { get; set; }
                
        public void OnGet()
        {
            strTempGuid = Guid.NewGuid().ToString();
            // The setting is in KB and the form limit in bytes, so 2048 KB gives 2097152.
            intMaxFileSize = new AppSettings().intMaxFileSizeKB * 1024;
            strAttachMaxSize = new AppSettings().intMaxFileSizeKB + " KB";
        }

        public void OnPost()
        {
            var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
            var session = new FenraNia.Code.SessionService(this.HttpContext);
            
            this._strUserId = session.GetString("strUserId") ?? "";
            this._strUserDepartmentId = session.GetString("strUserDepartmentId") ?? "";
            this._strUserRoleId = session.GetString("strUserRoleId") ?? "";
            this._strUserIsDepartmentManager  = session.GetString("strUserIsDepartmentManager") ?? "";
            
            if (_strUserId == "" || _strUserIsDepartmentManager != "Y")
            {
                strMessage = _stringLocalizer["msgNoPermission"];
                return;
            }
            
            // A missing or malformed GUID is refused before any path is built from it.
            if (Guid.TryParse(strTempGuid, out Guid guid))
            {
                guid = Guid.Parse(strTempGuid);
                
            } else
            {
                strMessage = _stringLocalizer["msgNoTemp"];
                return;
            }
            
            
            // ToString gives the lowercase, hyphenated form, the same one upload_image uses when
            // it names the temp folder after a posted strTempGuid.
            strTempGuid = guid.ToString();
            
            _isPost = true;
            
            // The "cms/" subfolder matches where upload_image stores files whenever strTempType is
            // not "avatar".
            var tempPath = (new FileService(new AppSettings())).GetTempPath(_strUserId, "cms/"+strTempGuid);
            
            List<string> lstAttachment;
            // A post whose temp folder does not exist, which means nothing was uploaded under that
            // GUID, is refused with msgNoTemp.
            if (System.IO.Directory.Exists(tempPath))
            {
                var dir = new DirectoryInfo(tempPath);
                // The file names are captured before the move and are later stored on the
                // attachment row.
                lstAttachment = dir.GetFiles().Select(x => x.Name).ToList();
            } 
            else
            {
                strMessage = _stringLocalizer["msgNoTemp"];
                return;
            }
            
            
            var clsCmsPost = new cmsPost()
            {
                DepartmentId = _strUserDepartmentId,
                PostToId = ToId,
                PostToType = "U",
                Subject = strPostTitle,
                Content = strPostContent,
                ContentFormat = "html",
                Published = isPublished,
                CmsChannelId = 1, // 公告: channel = 1
                CategoryId = 1, // 一般公告: category = 1
                AllowComment = isAllowComment,
                CreateTime = DateTime.Now,
                CreateDepartmentId = _strUserDepartmentId,
                CreateUserId = _strUserId,
                CreateUserRoleId = _strUserRoleId
            };
            
            dbContext.cmsPosts.Add(clsCmsPost);
            // The post is saved first so CmsPostId holds the new row's key before the attachment
            // folder is built from it.
            int rows = dbContext.SaveChanges();
            
            
            
            var newPath = (new FileService(new AppSettings())).GetAttachPath(0, _strUserDepartmentId, "cmsPosts", (int)clsCmsPost.CmsPostId);
            
            // Any existing folder for this id is deleted with its contents and recreated, so only
            // this upload's files end up in it.
            if (System.IO.Directory.Exists(newPath))
            {
                System.IO.Directory.Delete(newPath, true);
            }
            System.IO.Directory.CreateDirectory(newPath);
            
            if (System.IO.Directory.Exists(tempPath))
            {
                var dir = new DirectoryInfo(tempPath);
                var files = dir.GetFiles();
                foreach(var f in files)
                {
                    // MoveTo overwrites a file of the same name in the target folder.
                    f.MoveTo(Path.Combine(newPath, f.Name), true); // 移到正式 menu 目錄
                }
                if (files.Length == 0)
                {
                    System.IO.Directory.CreateDirectory(newPath);
                }
            }
            
            (new FileService(new AppSettings())).DeleteTempFolder(_strUserId, "cms/"+strTempGuid);
            
            var clsCmsPost2 = dbContext.cmsPosts.Where(x => x.IsNewest.Value == true && x.CmsChannelId == 1 && x.CmsGuid.ToString() == strTempGuid).ToList();
            // Any IsNewest change made here is written by the SaveChanges that also inserts the
            // attachment row.
            if (clsCmsPost2.Count > 0)
            {
                if (clsCmsPost.CmsPostId == clsCmsPost2[0].CmsPostId){
                    clsCmsPost.IsNewest = false;
                }
            }
            
            // The names are joined with commas, for example "a.png,b.pdf"; the read page splits on
            // commas to build its links.
            var clsAttachment = new cmsAttachment()
            {
                CmsPostId = clsCmsPost.CmsPostId,
                Totalsize = 0,
                CreateUserId = _strUserId,
                CreateDepartmentId = _strUserDepartmentId,
                Attachments = string.Join(",", lstAttachment)
            };
            
            dbContext.cmsAttachments.Add(clsAttachment);
            dbContext.SaveChanges();
            
            
            // Opens the new post by its generated id.
            Response.Redirect("read?id=" + clsCmsPost.CmsPostId.ToString());
            
        }
    }
}
