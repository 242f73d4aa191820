/*
 * Shows one event post to its addressee and handles its comments. OnGet checks the manager flag
 * and loads the post, refusing it unless it is addressed to the session user with type "U". It
 * then fills the display fields, records the user's first view, builds the attachment links and
 * loads the comment table. OnPost adds a comment to a post, and OnPostDeleteReply removes a
 * comment together with the replies under it and their attachment folders. Each handler reloads
 * identity from the session and reports refusals through strMessage.
 */
using System.Data;
using System.Data.SqlTypes;
using System.Text;
using FenraNia.Code;
using FenraNia.Tables;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.FluentUI.AspNetCore.Components;
using Brasator;
using Brasator.FenraNia.Data;

namespace FenraNia.Pages.office.mgmt.cms.events
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [ValidateAntiForgeryToken]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;
        
        string _strUserId;
        
        long _intPostId;
        
        public string strPostTitle;
        public string strDeptName;
        public string strUserName;
        public string strPostTime;
        public string strViewCount;
        public string strPostContent;
        public string strAttachment;
        
        public System.Data.DataTable dtbCmsComment; 
        public string strMessage;
        
        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from "id" on GET as well as POST; OnPost uses it to choose the post being
        /// commented on.
        /// </summary>
        [BindProperty (Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }
        
        [BindProperty]
        public string strContent { get; set; }
        
        public void OnGet()
        {
            
            var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
            var session = new FenraNia.Code.SessionService(this.HttpContext);
            
            this._strUserId = session.GetString("strUserId") ?? "";
            string _strUserDepartmentId = session.GetString("strUserDepartmentId") ?? "";
            string _strUserRoleId = session.GetString("strUserRoleId") ?? "";
            string _strUserIsDepartmentManager  = session.GetString("strUserIsDepartmentManager") ?? "";
            
            if (_strUserId == "" || _strUserIsDepartmentManager != "Y")
            {
                strMessage = _stringLocalizer["msgNoPermission"];
                return;
            }    

            _intPostId = intPostId;
            
            var fileService = new FileService(new AppSettings());
            
            // query cmsPost, if not exist , return

            var clsCmsPost1 = dbContext.cmsPosts.Where(x => x.CmsPostId == intPostId).ToList();
            // A missing post and a post addressed to someone else are answered with different
            // messages.
            if (clsCmsPost1.Count == 0) {
                strMessage = _stringLocalizer["notexists"];
                return;
            } else if (!(
                (clsCmsPost1[0].PostToType == "U" && clsCmsPost1[0].PostToId == _strUserId) 
            )) {
                strMessage = _stringLocalizer["msgNoPermission"];
                return;
                
            }
            
            this.strPostTitle = clsCmsPost1[0].Subject;
            // Indexing [0] throws when the creating department or user row is missing.
            this.strDeptName = (dbContext.departments.Where(x => x.DepartmentId == clsCmsPost1[0].CreateDepartmentId).ToList())[0].Name;
            this.strUserName = (dbContext.users.Where(x => x.UserId == clsCmsPost1[0].CreateUserId).ToList())[0].Name;
            // The cast throws when CreateTime is null.
            this.strPostTime = ((DateTime) clsCmsPost1[0].CreateTime).ToString("yyyy/MM/dd HH:mm");
            // A null view count is shown as "N/A".
            this.strViewCount = clsCmsPost1[0].ViewCount == null ? "N/A" : clsCmsPost1[0].ViewCount.ToString();
            this.strPostContent = clsCmsPost1[0].Content;
            
            // A view record is added only on the user's first visit, so each user has at most one
            // record per post through this page.
            if (dbContext.cmsViewRecords.Where(x => x.CmsPostId == intPostId && x.UserId == _strUserId).ToList().Count == 0) {
                dbContext.cmsViewRecords.Add(new cmsViewRecord(){
                    CmsPostId = intPostId,
                    UserId = _strUserId,
                    DepartmentId = _strUserDepartmentId,
                    ViewTime = DateTime.Now
                });
            }
            
            // This SaveChanges has nothing to write when a record already existed.
            dbContext.SaveChanges();
            
            var clsCmsAttachment = dbContext.cmsAttachments.Where(x => x.CmsPostId == intPostId).ToList();
            if (clsCmsAttachment.Count > 0) {
                // Only the first attachment row is used, and its names are split on the commas
                // that new wrote.
                var attFiles = clsCmsAttachment[0].Attachments.Split(',');
                
                foreach(var f in attFiles){
                    // Each link is appended as a template and its placeholders are then replaced,
                    // so earlier links are already filled in when the next one is added.
                    this.strAttachment += "<a href='{0}'>{1}</a>";
                    this.strAttachment = this.strAttachment.Replace("{0}", fileService.GetAttachUrl(intPostId, "cmsPosts", f));
                    this.strAttachment = this.strAttachment.Replace("{1}", f);
                }
            }

            // Loads the comment table that the view renders below the post.
            this.dtbCmsComment = CmsFunction.GetCmsCommentList(intPostId);
        }
        
        
        /// <summary>
        /// Deletes one comment of a post addressed to the user, after removing every reply under
        /// that comment along with the reply's attachment folder.
        /// </summary>
        public void OnPostDeleteReply()
        {
            var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
            var session = new FenraNia.Code.SessionService(this.HttpContext);
            
            this._strUserId = session.GetString("strUserId") ?? "";
            string _strUserDepartmentId = session.GetString("strUserDepartmentId") ?? "";
            string _strUserRoleId = session.GetString("strUserRoleId") ?? "";
            string _strUserIsDepartmentManager  = session.GetString("strUserIsDepartmentManager") ?? "";
            
            if (_strUserId == "" || _strUserIsDepartmentManager != "Y")
            {
                strMessage = _stringLocalizer["msgNoPermission"];
                return;
            }    
            
            if (Request.Query.ContainsKey("commentId") == false || Request.Query.ContainsKey("postId") == false)
            {
                strMessage = _stringLocalizer["msgIdEmpty"];
                return;
            }
            
            // Unparsable ids become 0 and are refused by the next check.
            int.TryParse(Request.Query["commentId"].ToString(), out int cid);
            int.TryParse(Request.Query["postId"].ToString(), out int pid);
            
            if (cid == 0 || pid == 0)
            {
                strMessage = "commentId/postId 傳值錯誤: " + Request.Query["commentId"];
                return;
            }
            
            // The post must exist and be addressed to the session user as type "U".
            var clsCmsPost1 = dbContext.cmsPosts.Where(x => x.CmsPostId == pid && x.PostToType == "U" && x.PostToId == _strUserId).ToList();
            if (clsCmsPost1.Count == 0) {
                strMessage = _stringLocalizer["notexists"];
                return;
            }
            
            var clsCmsComment1 = dbContext.cmsComments.Where(x => x.CmsCommentId == cid && x.CmsPostId == pid).ToList();
            if (clsCmsComment1.Count == 0) {
                strMessage = _stringLocalizer["notexists"];
                return;
                
            } else if (!(strMessage == null && Request.Query.ContainsKey("action") && Request.Query["action"].ToString() == "delete")) {
                strMessage = _stringLocalizer["msgInvalidAction"];
                return;
            }
            
            // *** check if commentReply is under this comment
            var clsCmsReply1 = dbContext.cmsReplies.Where(x => x.CmsCommentId == cid).ToList();
            
            
            if (clsCmsReply1.Count() > 0) {
                // *** 先刪除附件
                var fileService = new FileService(new AppSettings());
                
                // For each reply, the files and subfolders in its attachment folder are removed
                // before the folder itself, and then the reply entity is marked for removal.
                foreach(var reply in clsCmsReply1)
                {
                    var replyPath = fileService.GetAttachPath(reply.CmsReplyId, "", "cmsReplies");
                    if (System.IO.Directory.Exists(replyPath)) {
                        var attDir = new System.IO.DirectoryInfo(replyPath);
                        
                        foreach (System.IO.FileInfo file in attDir.GetFiles()) file.Delete();
                        foreach (System.IO.DirectoryInfo subDirectory in attDir.GetDirectories()) subDirectory.Delete(true);
                        
                        System.IO.Directory.Delete(replyPath);
                    }
                    dbContext.cmsReplies.Remove(reply);
                }
            }
            
            // *** remove left comment by "cmsCommentId" 
            
            dbContext.cmsComments.Remove(clsCmsComment1[0]);
            // One SaveChanges removes the replies and the comment together.
            dbContext.SaveChanges();
            
            Response.Redirect($"./read?id={pid}");
        }
        
        public void OnPost()
        {
            var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
            var session = new FenraNia.Code.SessionService(this.HttpContext);
            
            this._strUserId = session.GetString("strUserId") ?? "";
            string _strUserDepartmentId = session.GetString("strUserDepartmentId") ?? "";
            string _strUserRoleId = session.GetString("strUserRoleId") ?? "";
            string _strUserIsDepartmentManager  = session.GetString("strUserIsDepartmentManager") ?? "";
            
            if (_strUserId == "" || _strUserIsDepartmentManager != "Y")
            {
                strMessage = _stringLocalizer["msgNoPermission"];
                return;
            }    
            
            _intPostId = intPostId;
            
            var clsCmsPost1 = dbContext.cmsPosts.Where(x => x.CmsPostId == intPostId).ToList();
            // Exactly one post with this id is required before a comment is added.
            if (clsCmsPost1.Count != 1) {
                strMessage = _stringLocalizer["notexists"];
                return;
            }
            
            // Null or empty content is refused with a fixed message.
            if (string.IsNullOrEmpty(strContent))
            {
                strMessage = "strContent is empty";
                return;
            }
            
            // The comment is stored as HTML, with the same current time used for AnswerTime and
            // ReplyTime.
            dbContext.cmsComments.Add(new cmsComment
            {
                DepartmentId = _strUserDepartmentId,
                RoleId = _strUserRoleId,
                CmsPostId = intPostId,
                AnswerUserId = _strUserId,
                AnswerTime = DateTime.Now,
                ReplyContent = strContent,
                ContentFormat = "html", // text/plain, markdown
                ReplyTime = DateTime.Now,
                UserId = _strUserId
            });
            dbContext.SaveChanges();
            
            // Reloads the post so the new comment is shown.
            Response.Redirect($"./read?id={intPostId}");
        }
    }
}
