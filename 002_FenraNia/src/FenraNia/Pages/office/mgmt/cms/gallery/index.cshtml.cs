/*
 * Lists gallery posts one page at a time, builds the pager HTML, and gives the view a helper that
 * picks a thumbnail URL for each post. OnGet sends no-cache headers, calls cmsPostListByPage1 with
 * a zero-based page index taken from the "pager" value, and gets the total row count through the
 * out TotalItems argument, which TotalPages divides by PageSize. DisplayGalleryThumbnail is called
 * per post with its id, an attachment id and the chosen home picture, and returns an HTML-encoded
 * URL.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Authorization;
using FenraNia.Component;

namespace FenraNia.Pages.office.mgmt.cms.gallery
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        private long intPage2;
        public long TotalItems = 0;
        /// <summary>
        /// Two posts per page; both the page-count math and the query's page size use this value.
        /// </summary>
        public int PageSize = 2;
        public string strPager;
        public DataTable dtbCmsPost = null;
        public string strMessage = "";
        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// 讀取頁碼資訊
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; } = 1;
        /// <summary>
        /// Ceiling division: 5 items at size 2 give (5 + 1) / 2 = 3 pages, 4 items give 5 / 2 = 2,
        /// and 0 items give 0.
        /// </summary>
        public long TotalPages => (TotalItems + PageSize - 1) / PageSize;

        /// <summary>
        /// 讀取所有最新消息
        /// </summary>
        public void OnGet()
        {
            // These headers keep browsers and proxies from serving a stale list after posts
            // change.
            Response.Headers.CacheControl = "no-store, no-cache, must-revalidate, max-age=0";
            Response.Headers.Pragma = "no-cache";
            Response.Headers.Expires = "0";
            Response.Headers.Append("X-Robots-Tag", "noarchive");

            //先讀取目前登入者資訊
            clsUserInfo objUserInfo = new();
            string strUserIdSession = objUserInfo.GetUserId(User);
            string strUserGroupId = objUserInfo.GetUserGroupId(User);

            //初始化參數
            intPage2 = CurrentPage;

            //取得所有文章
            clsSQL objSQL = new clsSQL();
            objSQL.strProcedureName = "cmsPostListByPage1";
            objSQL.ArrParameters.Add(5); //@intCategoryId--> 新聞分類
            objSQL.ArrParameters.Add(0); //@intTeacherId
            objSQL.ArrParameters.Add(""); //@strStudentId
            objSQL.ArrParameters.Add(""); //@strPostTitle
            objSQL.ArrParameters.Add("2020-01-01"); //@strBeginTime
            objSQL.ArrParameters.Add(DateTime.Now.ToString("yyyy-MM-dd")); //@strEndTime
            objSQL.ArrParameters.Add(0); //@intEventId

            // The query expects a zero-based index, so pager 1 is sent as 0.
            objSQL.ArrParameters.Add(intPage2 - 1);
            objSQL.ArrParameters.Add(PageSize);
            // The out argument fills TotalItems, which TotalPages depends on, so the pager must be
            // built after this call.
            dtbCmsPost = clsDataAccess.GetTableBySQL(objSQL.strProcedureName + " " + objSQL.SQLParameters1(), objSQL.ArrParameters, out TotalItems);

            //檢查讀取的文章
            if (dtbCmsPost == null || dtbCmsPost.Rows.Count <= 0)
            {
                // Returning here leaves strPager null, so no pager markup is produced when there
                // are no posts.
                strMessage += "目前尚無文章可顯示。<br />";
                return;
            }

            //產生分頁器
            long intPageCount = TotalPages;

            strPager = "";
            // With more than one page every page gets a link; the current one is marked active.
            if (intPageCount > 1)
            {
                strPager = "<ul class=\"pagination justify-content-center\">";

                for (long i = 1; i <= intPageCount; i++)
                {
                    // The active class is added only when i equals the requested page, so a page
                    // number past the end highlights nothing.
                    strPager += "<li class=\"page-item" + (i == intPage2 ? " active" : "") + "\"><a class=\"page-link\" href=\"/office/mgmt/cms/gallery/?pager=" + i + "\">" + i + "</a></li>";
                }
                
                // Example with 3 pages: on page 2, 2 + 1 <= 3 adds a "last page" link to page 3;
                // on page 3 no such link is added.
                if (intPage2 + 1 <= intPageCount)
                {
                    strPager += "<li class=\"page-item\">";
                    strPager += "<a class=\"page-link\" href=\"/office/mgmt/cms/gallery/?pager=" + intPageCount + "\">最後一頁</a>";
                    strPager += "</li>";
                }

                strPager += "</ul>";
            }
            else
            {
                // With zero or one page the pager is a single active link to page 1.
                strPager = "<ul class=\"pagination justify-content-center\">";
                strPager += "<li class=\"page-item active\"><a class=\"page-link\" href=\"/office/mgmt/cms/gallery/?pager=1\">1</a></li>";
                strPager += "</ul>";
            }   

        }

        /// <summary>
        /// 顯示圖片集縮圖
        /// </summary>
        /// <returns></returns>
        public string DisplayGalleryThumbnail(string postId, string attachmentId, string homePicture)
        {
            // Loads the post's group attachments with page index -1 and page size 100; the
            // positional values follow the order the procedure expects.
            clsSQL objSQL = new();
            objSQL.strProcedureName = "cmsGroupAttachmentListByPage1";
            objSQL.ArrParameters.Add(Convert.ToInt32(attachmentId));
            objSQL.ArrParameters.Add(0);
            objSQL.ArrParameters.Add(33);
            objSQL.ArrParameters.Add(Convert.ToInt32(postId)); //@intHeadId
            objSQL.ArrParameters.Add(1); //@intHomePage -- > 1 answe 2 question
            objSQL.ArrParameters.Add(-1); //@intPageIndex -1 代表顯示全部
            objSQL.ArrParameters.Add(100); //@intPageSize
            long intTotalItems = 0;
            DataTable dtbResult = clsDataAccess.GetTableBySQL(objSQL.strProcedureName + " " + objSQL.SQLParameters1(), objSQL.ArrParameters, out intTotalItems);

            Int64 intEntId;
            // No attachment rows yields a transparent GIF URL on the current scheme and host.
            if (dtbResult == null || dtbResult.Rows.Count == 0)
            {

                //return a transparent pixel image
                return HttpUtility.HtmlEncode(Request.Scheme + "://" + Request.Host + "/transparent.gif");

            }
            else
            {
                // Each row is checked against homePicture; the first match returns at once.
                for (int i = 0; i < dtbResult.Rows.Count; i++)
                {
                    // Example: intId 120 and postId 20 give 100; the mask keeps the low 31 bits,
                    // still 100, and the bitwise NOT gives -101, the id placed in the picture URL.
                    intEntId = Convert.ToInt64(~((Convert.ToInt64(dtbResult.Rows[i]["intId"]) - Convert.ToInt32(postId)) & 0x7FFFFFFF));

                    // homePicture counts only when it is neither "0" nor empty and equals the
                    // row's intId as text.
                    if (homePicture != "0" && homePicture != "" && homePicture == dtbResult.Rows[i]["intId"].ToString())
                    {
                        return HttpUtility.HtmlEncode(Request.Scheme + "://" + Request.Host + "/get_picture?action=attachment&value=small&id=" + clsSysSecurity.CleanString(Convert.ToString(intEntId)) + "&album=" + postId);
                    }

                }

                // Extract the first image file name found in the blog post html content.
                string strPattern = "src=\"(.+?(jpg|jpeg|png|gif))";
                // Case-insensitive lazy match from src=" up to the first jpg, jpeg, png or gif
                // ending; only the first row's htmlContent is searched.
                System.Text.RegularExpressions.Regex objRegex = new(strPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.Match objMatch = objRegex.Match(dtbResult.Rows[0]["htmlContent"].ToString());
                // Group 1 holds the captured path with its extension, which is returned
                // HTML-encoded.
                if (objMatch.Success)
                {
                    //return first image
                    return HttpUtility.HtmlEncode(objMatch.Groups[1].Value);
                }
                else
                {
                    //return first attachment file
                    intEntId = Convert.ToInt64(~((Convert.ToInt64(dtbResult.Rows[0]["intId"]) - Convert.ToInt32(postId)) & 0x7FFFFFFF));
                    // With no home picture and no inline image, the first row's attachment is
                    // used, with its id derived the same way as in the loop.
                    return HttpUtility.HtmlEncode(Request.Scheme + "://" + Request.Host + "/get_picture?action=attachment&value=small&id=" + clsSysSecurity.CleanString(Convert.ToString(intEntId)) + "&album=" + postId);
                }
            }
        }
    }

}
