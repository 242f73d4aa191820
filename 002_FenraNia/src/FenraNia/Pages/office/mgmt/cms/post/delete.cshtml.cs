/*
 * Deletes one CMS post on a POST request. It requires a logged-in session user and passes the
 * bound post id and type id to CmsPostManage.DeleteCmsPost, together with the session's
 * IsPostCmsManage flag. It then redirects back to the post list, or to the shared alert page when
 * parameters are incomplete.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using System.Net.Http;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Primitives;

namespace FenraNia.Pages.office.mgmt.cms.post
{
    [Authorize]
    //栏目管理
    public class deleteModel : PageModel
    {
        //strTypeId
        [BindProperty(Name = "type_id", SupportsGet = true)] public string strTypeId { get; set; }
        //intPostId
        [BindProperty(Name = "id", SupportsGet = true)] public int intPostId { get; set; }
        //intPage
        [BindProperty(Name = "pager", SupportsGet = true)] public long intPage { get; set; }

        /// <summary>
        /// Binding fills intPostId from "id", strTypeId from "type_id" and intPage from "pager"
        /// before this runs, and the redirect at the end carries the same type id and page.
        /// </summary>
        public void OnPost()
        {
            //获取窗体参数
            StringValues code = Request.Query["code"];
            StringValues typeid = Request.Query["typeid"];

            //初始化
            string strUserId = (HttpContext.Session.GetString("UserId") ?? "");
            string strDeptId = (HttpContext.Session.GetString("DeptId") ?? "");
            string strDeptName = (HttpContext.Session.GetString("DeptName") ?? "");
            if (string.IsNullOrEmpty(strUserId))
            {
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("/" + "login/?ReturnUrl=" + Request.Path);
                return;
            }

            //实例化类
            CmsPostManage cmsPostManage = new CmsPostManage(ConnectionSecret.Decrypt("iiduKiiiiiidK"), 3);
            string strMessage = "";

            //存储记录
            if ((intPostId != 0) && !string.IsNullOrEmpty(strTypeId))
            {
                // The manage flag is true only when the session string is exactly "True"; any
                // other value, or no value, passes false.
                cmsPostManage.DeleteCmsPost(ConnectionSecret.Decrypt("iiduKiiiiiidK"), intPostId, strTypeId, strUserId, HttpContext.Session.GetString("IsPostCmsManage") == "True");

                //重定向
                Microsoft.AspNetCore.Http.HttpResponse response = HttpContext.Response;
                response.Redirect("index/?typeid=" + strTypeId + "&pager=" + intPage);
                return;
            }
            else { strMessage = "参数不完整"; }

            // Reached only when the id is 0 or the type id is null or empty, so the alert shows
            // the incomplete-parameters message with a history-back button.
            Microsoft.AspNetCore.Http.HttpResponse response2 = HttpContext.Response;
            response2.Redirect("/" + "security/flow/alert/?title=" + "信息提示" + "&content=" + strMessage + "&button_text_l=" + "返回" + "&button_href_l=javascript:history.back()");
            return;
        }
    }
}
