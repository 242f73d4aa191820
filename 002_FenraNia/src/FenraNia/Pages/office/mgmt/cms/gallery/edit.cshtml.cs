/*
 * Loads a gallery post into an edit form, saves edits back, and serves two AJAX handlers: one
 * removes an attachment, the other picks a group's home picture. OnGet needs strMaterialCode and
 * strMaterialClass in the query and a matching material class row before it reads the post through
 * clsPostCore.GetPost and fills the bound fields, the attachment list and strTempGuid from the
 * post's strExch1 column. OnPost reads the form directly, makes a storage folder keyed by the
 * posted strTempGuid, uploads attachments into it, then writes the cleaned fields through the
 * cmsPostEdit procedure. The anti-forgery attribute applies to every POST handler here.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using FenraNia.Component;
using FenraNia.Storage;

namespace FenraNia.Pages.office.mgmt.cms.gallery
{
    [ValidateAntiForgeryToken]
    [Authorize]

    public class editModel : PageModel
    {
        private readonly IStringLocalizer<editModel> _stringLocalizer;
        private long intPostId2;
        private long intPage2;
        private string strUserIdSession;
        private string strSessionLanguage;
        private string strSessionCultureName;
        /// <summary>
        /// Read from the query in OnGet and from the form in OnPost, so the view must post both
        /// values back to keep them across a save.
        /// </summary>
        private string strMaterialCode;
        private string strMaterialClass;
        private bool isSessionAdmin;
        private bool isSessionSysMgmt;
        private string strUserGroupId;

        /// <summary>
        /// HTML produced by clsAttachmentService.List; it is set only when OnGet finds the post,
        /// otherwise it stays null.
        /// </summary>
        public string strAttach;
        /// <summary>
        /// 25 * 1024 * 1024 = 26,214,400 bytes, exposed to the view; the Upload call in OnPost does
        /// not take it as an argument.
        /// </summary>
        public long intMaxFileSize = 25 * 1024 * 1024;
        public string strAttachMaxSize;
        public bool isPost = false;
        public string strMessage;
        public string strStorageError;

        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from "id" in the query or form; OnPost does not use this property for the
        /// procedure call and reads the separate form field "intPostId" instead.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }

        [BindProperty]
        public string ToId { get; set; }
        [BindProperty]
        public string ToName { get; set; }
        [BindProperty]
        public string ToUser { get; set; }
        [BindProperty]
        public string ToUserName { get; set; }
        [BindProperty]
        public string strPostTitle { get; set; }
        [BindProperty]
        public string strPostContent { get; set; }
        [BindProperty]
        public string strPostContentRichtext { get; set; }
        /// <summary>
        /// Defaults to true, which is what the view sees when OnGet cannot load a post.
        /// </summary>
        [BindProperty]
        public bool isPublished { get; set; } = true;
        [BindProperty]
        public bool isAllowComment { get; set; } = true;
        [BindProperty]
        public string strTempGuid { get; set; }

        /// <summary>
        /// Get 頁面讀取最新消息內容
        /// </summary>
        public void OnGet()
        {
            //先讀取目前登入者資訊
            clsUserInfo objUserInfo = new();
            strUserIdSession = objUserInfo.GetUserId(User);
            strSessionLanguage = objUserInfo.GetUserLanguage(User);
            strSessionCultureName = objUserInfo.GetLocaleName(User);
            isSessionAdmin = objUserInfo.GetIsAdmin(User);
            isSessionSysMgmt = objUserInfo.GetIsSysMgmt(User);
            strUserGroupId = objUserInfo.GetUserGroupId(User);

            //轉存 id
            intPostId2 = intPostId;
            intPage2 = intPage;

            //讀取材料編碼類別
            strMaterialCode = Request.Query["strMaterialCode"];
            strMaterialClass = Request.Query["strMaterialClass"];

            //材料編碼類別必須要存在
            if (strMaterialCode == null || strMaterialClass == null)
            {
                // Reached when either query value is absent; an empty string is not caught here
                // and is left for GetMaterialClass to judge.
                strMessage = "讀取文章內容失敗。<br />";
            }
            else
            {
                clsMaterialServices objMaterialServices = new();
                DataTable dtbCategory = objMaterialServices.GetMaterialClass(strMaterialCode, strMaterialClass);

                //再次確定類別存在
                if (dtbCategory == null || dtbCategory.Rows.Count == 0)
                {
                    // A null table or a table with no rows both count as a missing material class.
                    strMessage = "讀取文章內容失敗。<br />";
                }
                else
                {
                    //取得文章資料
                    DataTable dtbCmsPost = clsPostCore.GetPost(intPostId2);

                    // Only the first row is read; with no row the message is set and the bound
                    // fields keep their defaults.
                    if (dtbCmsPost.Rows.Count > 0)
                    {
                        //讀取文章資料
                        ToId = dtbCmsPost.Rows[0]["strUserId"].ToString();
                        // ToId and ToUser both take the post's strUserId; the display name comes
                        // from the EmpInfo cookie instead of the post row.
                        ToUser = dtbCmsPost.Rows[0]["strUserId"].ToString();

                        //讀取人員姓名 Cookie 值
                        string strCookieEmpInfo = Request.Cookies["EmpInfo"];
                        // Without the cookie ToName stays null.
                        if (strCookieEmpInfo != null)
                        {
                            // The cookie value is parsed as a query string and its UserName entry
                            // is URL-decoded; a missing key gives null, which UrlDecode passes
                            // through as null.
                            ToName = HttpUtility.UrlDecode(HttpUtility.ParseQueryString(strCookieEmpInfo)["UserName"]);
                        }

                        //讀取其他文章資料
                        strPostTitle = dtbCmsPost.Rows[0]["strPostTitle"].ToString();

                        strPostContent = dtbCmsPost.Rows[0]["strPostContent"].ToString();
                        strPostContentRichtext = dtbCmsPost.Rows[0]["htmlContent"].ToString();
                        // Stored flags are "Y" or "N"; anything other than exactly "Y" maps to
                        // false.
                        isPublished = (dtbCmsPost.Rows[0]["strPublished"].ToString() == "Y");
                        isAllowComment = (dtbCmsPost.Rows[0]["strAllowComment"].ToString() == "Y");

                        //取得附檔列表
                        strAttach = clsAttachmentService.List(_stringLocalizer, 5, intPostId.ToString(), User);


                        //新建戰情系統的 guid 格式文號, 預設為空
                        strTempGuid = dtbCmsPost.Rows[0]["strExch1"].ToString(); //strTempGuid
                    }
                    else
                    {
                        strMessage = "讀取文章內容失敗。<br />";
                    }
                }
            }

        }
        /// <summary>
        /// Post 頁面更新最新消息內容
        /// </summary>
        public void OnPost()
        {
            //隱藏欄位轉存
            string strPostId = Request.Form["intPostId"];
            string strCategoryId = Request.Form["intCategoryId"];

            //先讀取目前登入者資訊
            clsUserInfo objUserInfo = new();
            strUserIdSession = objUserInfo.GetUserId(User);
            strSessionLanguage = objUserInfo.GetUserLanguage(User);
            strSessionCultureName = objUserInfo.GetLocaleName(User);
            isSessionAdmin = objUserInfo.GetIsAdmin(User);
            isSessionSysMgmt = objUserInfo.GetIsSysMgmt(User);
            strUserGroupId = objUserInfo.GetUserGroupId(User);

            //新建文號
            string strTempGuid = Request.Form["strTempGuid"];

            //建立資料夾，並取得 strMission
            clsStorageService objStorageService = new(HttpContext.RequestServices);
            // Folder category for this page; the storable id below prefixes it to the guid.
            string strStorageCategory = "cms";
            string strStorageGuid = strTempGuid;
            // Example: category "cms" with guid "a1b2" gives "cmsa1b2", the backend folder id,
            // while category and guid are also passed separately for the UI side.
            string strStorableId = strStorageCategory + strStorageGuid;
            // MkDir has to run before Upload because its strMission result is one of Upload's
            // arguments.
            string strMission = objStorageService.MkDir(strStorageCategory, strStorageGuid);

            //上傳附檔功能
            clsAttachmentService.Upload(
                _stringLocalizer,
                5, //CMS - 最新消息
                0, //headId 尚未知道，隨機給定，之後會增加
                strStorableId, //自訂後端雲端空間的 GUID 資料夾 ID
                0, //保留，請給定 0
                strStorageCategory, //自訂前端 UI 部份的資料夾分類 GUID 值
                strStorageGuid, //自訂前端 UI 部份的資料夾 ID
                strUserIdSession,
                "", //目前沒用到
                strUserIdSession,
                strUserGroupId,
                strSessionLanguage,
                strMission,
                out strAttachMaxSize,
                out strStorageError
            );

            //存回傳的內容變數
            ToId = Request.Form["ToId"];
            // Bound properties are refilled from the form so the page re-renders with what was
            // submitted.
            ToUser = Request.Form["ToUser"];
            ToUserName = Request.Form["ToUserName"];
            strPostTitle = Request.Form["strPostTitle"];
            strPostContent = Request.Form["strPostContent"];
            strPostContentRichtext = Request.Form["strPostContentRichtext"];
            // Checkbox values count as checked only when they equal "1"; an absent field gives
            // false.
            isPublished = (Request.Form["isPublished"] == "1");
            isAllowComment = (Request.Form["isAllowComment"] == "1");

            //清除資料，準備存入資料庫用的變數
            string strToId = clsSysSecurity.CleanString(ToId);
            // Every text field goes through CleanString before any of it is stored.
            string strToUser = clsSysSecurity.CleanString(ToUser);
            string strToUserName = clsSysSecurity.CleanString(ToUserName);
            string strPostTitleTrim = clsSysSecurity.CleanString(strPostTitle);
            string strPostContentTrim = clsSysSecurity.CleanString(strPostContent);
            string strPostContentRichtextTrim = clsSysSecurity.CleanString(strPostContentRichtext);
            string strPublished = isPublished ? "Y" : "N";
            string strAllowComment = isAllowComment ? "Y" : "N";

            //設定資料庫寫入指令內容
            clsSQL objSQL = new();
            // Values are added by position; the trailing comments name the procedure parameter
            // each position fills, so inserting or reordering one shifts all that follow.
            objSQL.strProcedureName = "cmsPostEdit";
            objSQL.ArrParameters.Add(strPostId); //@intId新聞編號
            objSQL.ArrParameters.Add(5); //@intCategoryId --> 5 照片集
            objSQL.ArrParameters.Add(0); //@intParentId
            objSQL.ArrParameters.Add(strUserIdSession); //@strUserId
            objSQL.ArrParameters.Add(strUserGroupId); //@strDeptId
            objSQL.ArrParameters.Add(strPostTitleTrim); //@strPostTitle
            // This unnamed slot between title and article URL always receives an empty string.
            objSQL.ArrParameters.Add("");
            objSQL.ArrParameters.Add(""); //@strArticleUrl
            objSQL.ArrParameters.Add(strPostContentRichtextTrim); //@htmlContent
            // Edits always store the post as not sticky.
            objSQL.ArrParameters.Add("N"); //@strSticky
            objSQL.ArrParameters.Add(strPublished); //@strPublished
            objSQL.ArrParameters.Add(strAllowComment); //@strAllowComment
            objSQL.ArrParameters.Add(strPostContentTrim); //@strPostContent

            objSQL.ArrParameters.Add(0); //2 @intModifyId
            objSQL.ArrParameters.Add(strUserIdSession); //3 @strModifyUserId
            objSQL.ArrParameters.Add(strUserGroupId); //4 @strModifyUserDeptId

            //執行資料庫寫入指令，並取得輸出數值
            Dictionary<string, object> outputParameters;
            // The procedure name and the text from SQLParameters1 are joined with one space; the
            // values travel separately in ArrParameters.
            int result = clsDataAccess.ExecuteNonQuery(objSQL.strProcedureName + " " + objSQL.SQLParameters1(), objSQL.ArrParameters, out outputParameters);

            //更新回傳的內容變數
            strMessage = _stringLocalizer["page_project_news_article_edit_success"];
            // Material code and class come back from the form so the re-rendered page keeps them.
            strMaterialCode = Request.Form["strMaterialCode"];
            strMaterialClass = Request.Form["strMaterialClass"];
        }

        /// <summary>
        /// 刪除附檔
        /// </summary>
        /// <returns></returns>
        public ActionResult OnPostDeleteFile()
        {
            string strResult = string.Empty;
            // The query value "UserId" is converted to Int64 and used as a CmsAttachmentId:
            // removal happens for admins, or when that attachment's CreateUserId matches the
            // current user's id.
            clsUserInfo objUserInfo = new();

            //只有上傳者與管理員
            if(Request.Query["UserId"] != "" && (objUserInfo.GetIsAdmin(User) || Convert.ToString(SqlDb.Scalar("SELECT CreateUserId FROM cmsAttachment WHERE CmsAttachmentId = @0", Convert.ToInt64(Request.Query["UserId"]))) == objUserInfo.GetUserId(User)))
            {
                // The same converted "UserId" value names the attachment to remove.
                clsAttachmentService.Remove(Convert.ToInt64(Request.Query["UserId"]));
            }

            // The reply is this fixed string whether or not anything was removed.
            strResult = "執行完成！";

            return new JsonResult(strResult);
        }

        /// <summary>
        /// 設定產品首頁圖片 
        /// </summary>
        /// <returns></returns>
        public ActionResult OnPostHomePicture()
        {
            // intGroupId, intHomePicture and intCategoryId are read from the query with Convert,
            // then passed in that order: home picture, category, group.
            string strResult = "OK";
            int intGroupId = Convert.ToInt32(Request.Query["intGroupId"]);
            long intHomePicture = Convert.ToInt64(Request.Query["intHomePicture"]);
            int intCategoryId = Convert.ToInt32(Request.Query["intCategoryId"]);

            string strMaterialCode = Request.Query["strMaterialCode"];
            string strMaterialClass = Request.Query["strMaterialClass"];

            //驗證 ajax 表單參數
            clsSQL objSQL = new clsSQL();
            objSQL.strProcedureName = "cmsGroupAttachmentEditTopPictureByPage1";
            objSQL.ArrParameters.Add(intHomePicture);
            objSQL.ArrParameters.Add(intCategoryId);
            objSQL.ArrParameters.Add(intGroupId);

            //執行資料庫寫入指令，並取得輸出數值
            Dictionary<string, object> outputParameters;
            int result = clsDataAccess.ExecuteNonQuery(objSQL.strProcedureName + " " + objSQL.SQLParameters1(), objSQL.ArrParameters, out outputParameters);

            // Returns "OK" without looking at the procedure's result.
            return new JsonResult(strResult);
        }

    }

}
