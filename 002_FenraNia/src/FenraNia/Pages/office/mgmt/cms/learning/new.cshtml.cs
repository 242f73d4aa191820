/*
 * Creates a new learning-share post. OnGet and OnPost both check the admin and sys-management
 * flags and redirect to the access-denied page when neither is set; only OnPost returns right
 * after redirecting. OnPost uploads attachments into a folder under "cms_learning" keyed by the
 * posted strTempGuid, writes the cleaned fields through cmsPostNew, then resets the bound form
 * values so the page re-renders empty with the success message.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using FenraNia.Component;
using FenraNia.Storage;

namespace FenraNia.Pages.office.mgmt.cms.learning
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;
        private string strUserIdSession;
        private string strSessionLanguage;
        private string strSessionCultureName;
        private bool isSessionAdmin;
        private bool isSessionSysMgmt;
        private string strUserGroupId;

        /// <summary>
        /// 20 * 1024 * 1024 = 20,971,520 bytes, the same figure as the request limits on the image
        /// upload page.
        /// </summary>
        public long intMaxFileSize = 20 * 1024 * 1024;
        public string strAttachMaxSize;
        public bool isPost = false;
        public string strMessage;
        public string strStorageError;

        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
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
            //先讀取目前登入者權限
            clsUserInfo objUserInfo = new();
            // The session values are loaded into fields, but OnGet uses only the two role flags.
            strUserIdSession = objUserInfo.GetUserId(User);
            strSessionLanguage = objUserInfo.GetUserLanguage(User);
            strSessionCultureName = objUserInfo.GetLocaleName(User);
            isSessionAdmin = objUserInfo.GetIsAdmin(User);
            isSessionSysMgmt = objUserInfo.GetIsSysMgmt(User);
            strUserGroupId = objUserInfo.GetUserGroupId(User);

            //判斷是否有系統管理權限，沒有的話則導向 AccessDenied 拒絕存取網頁
            if (isSessionSysMgmt != true && isSessionAdmin != true)
            {
                // OnGet has no return after this call, so the following assignment still runs.
                Response.Redirect("/Error/AccessDenied");
            }

            //新建戰情系統的 guid 格式文號, 預設為空
            strTempGuid = "";
        }

        public void OnPost()
        {
            //先讀取目前登入者資訊
            clsUserInfo objUserInfo = new();
            strUserIdSession = objUserInfo.GetUserId(User);
            strSessionLanguage = objUserInfo.GetUserLanguage(User);
            isSessionAdmin = objUserInfo.GetIsAdmin(User);
            isSessionSysMgmt = objUserInfo.GetIsSysMgmt(User);
            strUserGroupId = objUserInfo.GetUserGroupId(User);

            //判斷是否有系統管理權限，沒有的話則導向 AccessDenied 拒絕存取網頁
            if (isSessionSysMgmt != true && isSessionAdmin != true)
            {
                // The redirect applies when both flags are false.
                Response.Redirect("/Error/AccessDenied");
                // Stopping here keeps an unauthorised post from creating storage folders or
                // database rows.
                return;
            }

            //新建文號
            string strTempGuid = Request.Form["strTempGuid"];

            //建立資料夾，並取得 strMission
            clsStorageService objStorageService = new(HttpContext.RequestServices);
            // Same guid-keyed folder scheme as the editor's image upload, which adds a "_content"
            // suffix to keep inline images apart.
            string strStorageCategory = "cms_learning";
            string strStorageGuid = strTempGuid;
            // Example: guid "x9" gives storable id "cms_learningx9".
            string strStorableId = strStorageCategory + strStorageGuid;
            // MkDir runs first because Upload needs its strMission; Upload also gets an 18-digit
            // timestamp (year down to ten-thousandths of a second) as its key argument.
            string strMission = objStorageService.MkDir(strStorageCategory, strStorageGuid);

            //上傳附檔功能
            clsAttachmentService.Upload(
                _stringLocalizer,
                7, //CMS - 學習分享
                0, //headId 尚未知道，隨機給定，之後會增加
                strStorableId, //自訂後端雲端空間的 GUID 資料夾 ID
                0, //保留，請給定 0
                strStorageCategory, //自訂前端 UI 部份的資料夾分類 GUID 值
                strStorageGuid, //自訂前端 UI 部份的資料夾 ID
                strUserIdSession,
                System.DateTime.Now.ToString("yyyyMMddHHmmssffff"), //機碼，找出使用者正在編修文號的對應機碼
                strUserIdSession,
                strUserGroupId,
                strSessionLanguage,
                strMission,
                out strAttachMaxSize,
                out strStorageError
            );

            //存回傳的內容變數
            ToId = Request.Form["ToId"];
            ToUser = Request.Form["ToUser"];
            strPostTitle = Request.Form["strPostTitle"];
            strPostContent = Request.Form["strPostContent"];
            // A checkbox counts as checked only when its value equals "1".
            isPublished = (Request.Form["isPublished"] == "1");
            isAllowComment = (Request.Form["isAllowComment"] == "1");

            //清除資料，準備存入資料庫用的變數
            string strToId = clsSysSecurity.CleanString(ToId);
            // strToId and strToUser are cleaned and fill the student id and name slots.
            string strToUser = clsSysSecurity.CleanString(ToUser);
            string strPostTitleTrim = clsSysSecurity.CleanString(strPostTitle);
            string strPostContentTrim = clsSysSecurity.CleanString(strPostContent);
            string strPublished = isPublished ? "Y" : "N";
            string strAllowComment = isAllowComment ? "Y" : "N";

            //設定資料庫寫入指令內容
            clsSQL objSQL = new();
            objSQL.strProcedureName = "cmsPostNew";
            // Values are positional; category 10 is the one the query page searches for
            // learning-share posts.
            objSQL.ArrParameters.Add(10); //@intCategoryId
            objSQL.ArrParameters.Add(0); //@intParentId
            objSQL.ArrParameters.Add(0); //0 //@intTeacherId
            objSQL.ArrParameters.Add(strUserIdSession); //@strUserId
            objSQL.ArrParameters.Add(strUserGroupId); //@strDeptId
            objSQL.ArrParameters.Add(strToId); //@strStudentId
            objSQL.ArrParameters.Add(strToUser); //@strStudentName
            // The title is passed through ShrinkString with a limit of 500 before it is stored.
            objSQL.ArrParameters.Add(clsSysSecurity.ShrinkString(strPostTitleTrim, 500)); //@strPostTitle
            objSQL.ArrParameters.Add(""); //@strArticleUrl
            // The same cleaned content fills both htmlContent and strPostContent.
            objSQL.ArrParameters.Add(strPostContentTrim); //@htmlContent
            objSQL.ArrParameters.Add("N"); //@strSticky
            objSQL.ArrParameters.Add(strPublished); //@strPublished
            objSQL.ArrParameters.Add(strAllowComment); //@strAllowComment
            objSQL.ArrParameters.Add(strPostContentTrim); //@strPostContent

            objSQL.ArrParameters.Add(0); //2 @intModifyId
            objSQL.ArrParameters.Add(strUserIdSession); //3 @strModifyUserId
            objSQL.ArrParameters.Add(strUserGroupId); //4 @strModifyUserDeptId

            //執行資料庫寫入指令，並取得輸出數值
            Dictionary<string, object> outputParameters;
            // Joins the procedure name and the SQLParameters1 text with a space; the values go
            // separately in ArrParameters.
            int result = clsDataAccess.ExecuteNonQuery(objSQL.strProcedureName + " " + objSQL.SQLParameters1(), objSQL.ArrParameters, out outputParameters);

            //更新回傳的內容變數
            strMessage = _stringLocalizer["cms_learning_create_success"];

            //回傳成功之後，清空表單內容
            ToId = null;
            // Resetting after the write gives a blank form for the next post while strMessage
            // keeps the success text.
            ToUser = null;
            strPostTitle = "";
            strPostContent = "";
            isPublished = true;
            isAllowComment = true;

            //新建戰情系統的 guid 格式文號, 預設為空
            strTempGuid = "";
        }
    }
}
