/*
 * Deletes a post on POST, but only for a signed-in user whose id is non-empty and who holds either
 * the sys-management or the admin flag; any other caller is redirected to the "denied" path under
 * ConfigSettings.ApplicationPath. The id and pager values bind from the query string as well as
 * the form, so a posted link can carry them.
 */
using System.Web;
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
    [Authorize]
    public class deleteModel : PageModel
    {
        private long intPostId2;
        private long intPage2;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }

        /// <summary>
        /// 刪除文章
        /// </summary>
        public void OnPost()
        {
            //轉存 id
            intPostId2 = intPostId;
            intPage2 = intPage;

            //刪除文章：只有系統管理者與管理員
            clsUserInfo objUserInfo = new();
            string strUserIdSession = objUserInfo.GetUserId(User);
            // An empty id from GetUserId fails this check even when one of the role flags is set.
            if (strUserIdSession != "" && (objUserInfo.GetIsSysMgmt(User) || objUserInfo.GetIsAdmin(User)))
            {
                // Only intPostId is passed, so the deletion depends on nothing else the page
                // receives.
                clsPostCore.Delete(intPostId);
            }
            else
            {
                Response.Redirect(ConfigSettings.ApplicationPath + "denied");
            }

        }

    }

}
