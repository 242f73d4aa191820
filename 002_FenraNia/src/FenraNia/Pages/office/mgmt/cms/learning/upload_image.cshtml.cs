/*
 * Takes an image pasted into the rich-text editor, stores it as a category 7 attachment in a
 * folder named after the posted strTempGuid with a "_content" suffix, and answers with JSON
 * holding the picture URL and uploaded = 1. The anti-forgery check is skipped for this page, and
 * both the request body and the multipart body are capped at 20,971,520 bytes.
 */
using System;
using System.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using FenraNia.Component;
using FenraNia.Storage;

using System.Text.Json;
using Microsoft.AspNetCore.StaticFiles;

namespace FenraNia.Pages.office.mgmt.cms.learning
{
    //允許 ckeditor 貼上圖片上傳功能的安全性設定
    //https://learn.microsoft.com/en-us/aspnet/core/mvc/controllers/request-limits?view=aspnetcore-9.0
    [IgnoreAntiforgeryToken]
    [RequestSizeLimit(20971520)]
    [Authorize]
    [RequestFormLimits(MultipartBodyLengthLimit = 20971520)]

    public class upload_imageModel : PageModel
    {
        private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

        public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// The file binds from the multipart field named "upload", and is passed on as Upload's
        /// last argument.
        /// </summary>
        public ActionResult OnPost(IFormFile upload)
        {
            clsUserInfo objUserInfo = new();
            string strUserIdSession = objUserInfo.GetUserId(User);
            string strUserGroupId = objUserInfo.GetUserGroupId(User);
            string strSessionLanguage = objUserInfo.GetUserLanguage(User);

            //新建文號
            string strTempGuid = Request.Form["strTempGuid"];
            string strStorageCategory = "cms_learning";
            // Example: guid "x9" gives folder "x9_content" and storable id
            // "cms_learningx9_content", separate from the new page's "cms_learningx9".
            string strStorageGuid = strTempGuid + "_content";
            string strStorableId = strStorageCategory + strStorageGuid;

            clsStorageService objStorageService = new(HttpContext.RequestServices);
            // MkDir runs before Upload because Upload takes its strMission.
            string strMission = objStorageService.MkDir(strStorageCategory, strStorageGuid);

            string strAttachMaxSize;
            string strStorageError;

            // This overload returns the new attachment id as a string, which the URL below is
            // built from.
            string strAttachId = clsAttachmentService.Upload(
                _stringLocalizer,
                7, //CMS - 學習分享
                0, //headId 尚未知道，隨機給定，之後會增加
                strStorableId,
                0, //sid
                strStorageCategory, //物件分類，給定產品 guid
                strStorageGuid, //給定使用者的 guid 值
                strUserIdSession,
                "", //目前沒用到
                strUserIdSession,
                strUserGroupId,
                strSessionLanguage,
                strMission,
                out strAttachMaxSize,
                out strStorageError,
                upload

            );

            //圖片化網址位置
            Int64 intEntId = Convert.ToInt64(strAttachId);
            // The URL is relative and names the attachment by attid; a null id string converts to
            // 0, and a non-numeric one throws FormatException.
            string strPictureUrl = "get_content_picture?action=attachment&attid=" + clsSysSecurity.CleanString(Convert.ToString(intEntId));

            //使用 JsonSerializer.Serialize
            //https://ckeditor.com/docs/ckeditor5/latest/support/faq.html#why-is-json_encode-not-escaping-unicode
            var jsonResponse = JsonSerializer.Serialize(new
            {
                url = strPictureUrl, 
                uploaded = 1
            }, new JsonSerializerOptions
            {
                
            });

            // Set the proper content type
            Response.Headers.Add("Content-Type", "application/json; charset=utf-8");
            // Returns the serialized object, for example
            // {"url":"get_content_picture?action=attachment&attid=42","uploaded":1}; empty options
            // keep the property names as written.
            return Content(jsonResponse, "application/json", System.Text.Encoding.UTF8);

        }
    }
}
