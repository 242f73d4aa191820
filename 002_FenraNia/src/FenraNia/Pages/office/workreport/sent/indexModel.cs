/*
 * Shows one page of sent daily reports from HelpA000026, with numbered pager links built as HTML
 * for the view. A "read" query value instead redirects to the query page's sent box, which is how
 * sent/readModel's redirect ends up there. FormatSize and DisplayAttachment render attachment
 * lists.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System;
using System.Linq;
using Microsoft.AspNetCore.Localization;
using System.Data;

namespace FenraNia.Pages.office.workreport.sent
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<indexModel> _stringLocalizer;
        public indexModel(Microsoft.Extensions.Localization.IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }

        /* response content */
        long lngPage;
        public long TotalItems;
        public int PageSize = 10;
        public string strPager;
        public DataTable dtbReport;
        public string strMessage = "";

        /*get memory */
        public void OnGet()
        {
            //set return
            string strRead = HttpContext.Request.Query["read"];

            // Example: read=42 with pager 0 redirects to
            // "/office/workreport/query?send=1&pager=1#list42"; the page number is raised to at
            // least 1 first.
            if (strRead != null)
            {
                lngPage = CurrentPage;
                if (lngPage <= 0)
                {
                    CurrentPage = 1;
                }
                else
                {
                    CurrentPage = lngPage;
                }

                strRead = "/office/workreport/query?send=1" +
                                                "&pager=" + CurrentPage + "#list" + strRead;

                WebHelper.OaRedirect(HttpContext, strRead);
                return;
            }

            //get dataset
            WebCore.OaRead = true; //設定啟用讀取數據庫
            // Filters to rows whose OKStateCount equals OaBoxSent and whose OKFunction is the
            // daily report type, newest first; the return value feeds TotalPages.
            TotalItems = WebCore.OaDataSet(ref dtbReport,
                                    "HelpA000026",
                                    "OKId",
                                    "OKDate Desc,OKId Desc",
                                    "OKStateCount=" +
                                    "'" + WebHelper.OaBoxSent + "'" + "and OKFunction=" + "'" + WebHelper.OaReportDaily + "'",
                                    PageSize,
                                    CurrentPage);
            WebCore.OaRead = false; //設定停用讀取數據庫



            //build return string
            strPager = "";
            // Shows the first page, the last page, pages within 2 of the current one, and page 2
            // or the second-last page when exactly 3 away, each of those followed by a disabled
            // "...". Example: current 5 of 10 gives 1, 2, ..., 3, 4, 5, 6, 7, 10.
            for (int i = 1; i <= TotalPages; i++)
            {
                if (i <= 1 || i >= TotalPages || Math.Abs(i - CurrentPage) <= 2 || Math.Abs(i - CurrentPage) == 3 && (i == 2 || i == TotalPages - 1))
                {
                    strPager += ("<li class=\"page-item " + (i == CurrentPage ? "active" : "") + "\"><a class=\"page-link\" href=\"#\" onclick=\"searchData(" + i + ");\">" + i + "</a></li>");
                }
                if (Math.Abs(i - CurrentPage) == 3 && (i == 2 || i == TotalPages - 1))
                {
                    strPager += ("<li class=\"page-item disabled\"><a class=\"page-link\" href=\"#\">...</a></li>");
                }
            }
        }
        public long TotalPages
        {
            get
            {
                return (TotalItems - 1) / PageSize + 1;
            }
        }

        /// <summary>
        /// Divides by 1024 per suffix step, e.g. 1536 becomes 1.5 with the KB suffix; zero returns
        /// OaSizeZero.
        /// </summary>
        public string FormatSize(long size)
        {
            if (size == 0)
                return WebHelper.OaSizeZero;

            string[] suffixes = { WebHelper.OaSuffixByte, WebHelper.OaSuffixKB, WebHelper.OaSuffixMB, WebHelper.OaSuffixGB, WebHelper.OaSuffixTB, WebHelper.OaSuffixPB };
            int index = 0;
            double sizeInDouble = size;

            while (sizeInDouble >= 1024)
            {
                sizeInDouble /= 1024;
                index++;
            }

            return string.Concat(sizeInDouble.ToString("0.##"), suffixes[index]);
        }

        /// <summary>
        /// Uses the same "name:size:id;" segment format as the query page, skipping the text after
        /// the last ";".
        /// </summary>
        public string DisplayAttachment(string attachmentId, string strCss)
        {
            string strReturn = "";
            string[] arrAttachment = attachmentId.Split(";");
            for (int i = 0; i < arrAttachment.Length - 1; i++)
            {
                string[] arrFile = arrAttachment[i].Split(":");
                strReturn += "<span class='" + strCss + "'>" + WebHelper.OaHtmlEncode(arrFile[0]) + "(" + FormatSize(Convert.ToInt64(arrFile[1])) + ")(" + WebHelper.OaFileIdHtml(arrFile[2]) + ")" + "</span>";
            }
            return strReturn;
        }
    }
}
