/*
 * Lists one page of the signed-in user's emails. OnGet reads the unread count and the total count
 * through EmailManager, clamps the requested page to at least 1, then works out the offset and row
 * count for that page. It loads those rows into dtbEmail, or builds an HTML "no items" message
 * when the total is zero. dtbEmail is reused for the count queries too, so with no items it still
 * holds the last count table. FormatSize and DisplayAttachment are helpers the view calls per row.
 */
using Brasator.FenraNia.Office;
using Brasator.Commons;
using Brasator.FenraNia.Admin;
using Brasator.Framework;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using System.Globalization;
using Microsoft.Extensions.Localization;


namespace FenraNia.Pages.office.email
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        private long intUserId = BasePage.CurrentUser.UserId;

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }
        public long TotalNew = 0;
        public long TotalItems = 0;
        /// <summary>
        /// Ceiling division: 25 items at page size 10 give (25 + 9) / 10 = 3 pages, and 0 items
        /// give 0 pages.
        /// </summary>
        public long TotalPages
        {
            get { return (this.TotalItems + this.PageSize - 1) / this.PageSize; }
        }

        public int PageSize = 10;
        public string strPager;

        public DataTable dtbEmail;
        public string strMessage;

        public void OnGet()
        {
            EmailManager emgr = new EmailManager();
            string strGroupId = BasePage.CurrentUser.GroupId;
            string strWhere;
            string strOffset;
            string strLimit;

            long lngOffset;
            long lngLimit;
            long lngTemp;


            // The same filter goes to both the count query and the item query, so the total and
            // the listed rows describe the same set.
            strWhere = " and b.`userId`=@0 ";
            dtbEmail = emgr.IndexGetTotalNew(strGroupId, intUserId);
            if (dtbEmail.Rows.Count > 0)
            {
                TotalNew = Convert.ToInt64(dtbEmail.Rows[0][0]);
            }
            dtbEmail = emgr.IndexGetTotalItems(strGroupId, intUserId, strWhere);
            if (dtbEmail.Rows.Count > 0)
            {
                TotalItems = Convert.ToInt64(dtbEmail.Rows[0][0]);
            }

            // A missing or negative pager value becomes page 1 before any offset is computed.
            if (CurrentPage < 1)
            {
                CurrentPage = 1;
            }

            // The offset is (page - 1) * PageSize. The limit is PageSize unless the page end
            // passes the total, and then it is the remainder. With 25 items, page 3 gives offset
            // 20 and limit 25 % 10 = 5. With 20 items, page 3 gives a remainder of 0.
            if (TotalItems > 0)
            {
                lngOffset = (CurrentPage - 1) * PageSize;
                strOffset = lngOffset.ToString();

                lngTemp = PageSize * CurrentPage;
                if (lngTemp > TotalItems)
                {
                    lngLimit = TotalItems % PageSize;
                }
                else
                {
                    lngLimit = PageSize;
                }
                strLimit = lngLimit.ToString();

                dtbEmail = emgr.IndexGetItems(strGroupId, intUserId, int.Parse(strOffset), int.Parse(strLimit), strWhere);
            }
            else
            {
                strMessage = "<p align=\"center\">" + _stringLocalizer["PageText0202"] + "</p>";
            }

        }

        #region 顯示大小函數
        /// <summary>
        /// Picks the largest unit the size reaches and prints one decimal with invariant culture.
        /// 500 gives 500B, 1536 gives 1.5KB, and 1048576 gives 1.0MB.
        /// </summary>
        public string FormatSize(long size)
        {
            const float KB = 1024;
            const float MB = KB * 1024;
            const float GB = MB * 1024;

            string result = "";
            if (size < KB)
            {
                result = size.ToString() + "B";
            }
            else if (size < MB)
            {
                result = (size / KB).ToString("0.0", CultureInfo.InvariantCulture) + "KB";
            }
            else if (size < GB)
            {
                result = (size / MB).ToString("0.0", CultureInfo.InvariantCulture) + "MB";
            }
            else
            {
                result = (size / GB).ToString("0.0", CultureInfo.InvariantCulture) + "GB";
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Returns the attachment icon markup only when the id is neither empty nor "0", otherwise
        /// an empty string. strCss is the path prefix for the image. A null id is not excluded, so
        /// it also gets the icon.
        /// </summary>
        public string DisplayAttachment(string attachmentId, string strCss)
        {
            string strMsg = "";

            if (attachmentId == "0") return strMsg;

            if (attachmentId != "" && attachmentId != "0")
            {
                strMsg += "<img src='" + strCss + "/images/attach.gif' alt='' align='absmiddle' />";
            }

            return strMsg;
        }
    }
}
