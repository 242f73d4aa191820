/*
 * Lists daily work reports. OnGet only notes whether the request came back from another page
 * through "send" or "readStatus" and sets labels for a read filter. OnPost validates the filter
 * fields and turns them into a where fragment. From the query string it picks the received or the
 * sent box and a read state, then queries table function HelpA000026, storing the result in
 * dtbReceivedReport or dtbSentReport. FormatSize and DisplayAttachment render the attachment list
 * for the view.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System;
using System.Data;
using System.Linq;
////引用.net相關核心類別庫

namespace FenraNia.Pages.office.workreport
{
    /// <summary>
    /// Posts without a valid antiforgery token are rejected before OnPost runs.
    /// </summary>
    [ValidateAntiForgeryToken]
    [Authorize]
    public class queryModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<queryModel> _stringLocalizer;
        public queryModel(Microsoft.Extensions.Localization.IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty]
        public string strType { get; set; }
        [BindProperty]
        public string strReadFlag { get; set; }
        [BindProperty]
        public string strBeginDate { get; set; }
        [BindProperty]
        public string strEndDate { get; set; }
        [BindProperty]
        public string ToId { get; set; }
        [BindProperty]
        public string strTitle { get; set; }
        [BindProperty]
        public string strAttachmentName { get; set; }

        /* request content */
        /* response content */
        string strTypeValue, strReadFlagValue, strBegin, strEnd, strFromId, strSend, strReadStatus;
        public bool isPost;
        public int ReceivedTotalItems;
        /// <summary>
        /// Filled only for the received box; dtbSentReport is filled only for the sent box, so one
        /// of the two stays null after a post.
        /// </summary>
        public DataTable dtbReceivedReport;
        public int SentTotalItems;
        public DataTable dtbSentReport;
        public string strNavTitle;
        public bool isGoBack;
        public string strMessage = "";

        /* get memory*/
        public void OnGet()
        {
            // A "send" or "readStatus" value marks the page as reached from another page.
            strSend = HttpContext.Request.Query["send"];
            if (string.IsNullOrEmpty(strSend)==false)
            {
                isGoBack = true;
            }
            strReadStatus = HttpContext.Request.Query["readStatus"];
            if (string.IsNullOrEmpty(strReadStatus) == false)
            {
                isGoBack = true;
                // Only "0" and "1" set the title, the attachment label and the message; any other
                // value sets only isGoBack.
                switch (strReadStatus)
                {
                    case "0":
                        strTitle = WebHelper.OaTitleUnread;
                        strAttachmentName = WebHelper.OaStateUnread;
                        strMessage += _stringLocalizer["未读"];
                        break;
                    case "1":
                        strTitle = WebHelper.OaTitleRead;
                        strAttachmentName = WebHelper.OaStateRead;
                        strMessage += _stringLocalizer["已读"];
                        break;
                }
            }
        }

        /*POST method*/
        public void OnPost()
        {
            isPost = true;

            strTypeValue = strType;
            if (strTypeValue == null)
            {
                strTypeValue = "";
            }

            strReadFlagValue = strReadFlag;
            if (strReadFlagValue == null)
            {
                strReadFlagValue = "";
            }
            // A read flag that fails OaCheckInteger is dropped, and later only "0" or "1" add a
            // filter.
            if (strReadFlagValue != "")
            {
                if (WebCore.OaCheckInteger(strReadFlagValue) == false)
                {
                    strReadFlagValue = "";
                }
            }

            strBegin = strBeginDate;
            if (strBegin == null)
            {
                strBegin = "";
            }
            // Dates that fail OaCheckDate are dropped, so an invalid bound means no bound rather
            // than an error.
            if (strBegin != "")
            {
                if (WebCore.OaCheckDate(strBegin) == false)
                {
                    strBegin = "";
                }
            }
            strEnd = strEndDate;
            if (strEnd == null)
            {
                strEnd = "";
            }
            if (strEnd != "")
            {
                if (WebCore.OaCheckDate(strEnd) == false)
                {
                    strEnd = "";
                }
            }

            strFromId = ToId;
            if (strFromId == null)
            {
                strFromId = "";
            }
            // A numeric id is matched against EG10 and any other text against EG102; the EG1
            // values found, joined by commas, become the OKFromId filter.
            if (strFromId != "")
            {
                if (WebHelper.OaCheckLong(strFromId) == false)
                {
                    strFromId = WebCore.OaSelectComma(" EG10 EG", "EG1", "EG10", "EG102='" + strFromId.Replace("'", "''") + "'", ",");
                }
                else
                {
                    strFromId = WebCore.OaSelectComma(" EG10 EG", "EG1", "EG10", "EG10='" + strFromId.Replace("'", "''") + "'", ",");
                }
            }
            // On a post, these are read again from the URL query, since bound form fields do not
            // carry them.
            strSend = HttpContext.Request.Query["send"];
            strReadStatus = HttpContext.Request.Query["readStatus"];

            //get type 0:全部，1:未读，2:已读

            //get send
            int intBox; //0:收到件，1:已發送，2:已刪除
            // Box 0 (received) only when neither "send" nor "readStatus" is present; either one
            // selects box 1.
            if (strSend == null)
            {
                if (strReadStatus == null)
                {
                    intBox = 0;
                }
                else
                {
                    intBox = 1;
                }
            }
            else
            {
                intBox = 1;
            }

            //get read status
            int intReadState; //0:全部，1:已讀，2:未讀
            // Without readStatus, strType "1" gives 2 and anything else 0. With readStatus, "1"
            // gives 1 and any other value gives 2.
            if (strReadStatus == null)
            {
                if (strTypeValue == "1")
                {
                    intReadState = 2;
                }
                else
                {
                    intReadState = 0;
                }
            }
            else
            {
                if (strReadStatus == "1")
                {
                    intReadState = 1;
                }
                else
                {
                    intReadState = 2;
                }
            }

            //merge string
            string strWhere = "";
            // Each fragment starts with "and " and ends with a space, so they concatenate cleanly,
            // e.g. "and OKReadFlag='0' and cast(OKDate as date)>='...' ".
            if (string.Compare(strReadFlagValue, "0", true) == 0)
            {
                strWhere = strWhere + "and OKReadFlag='0' ";
            }
            if (string.Compare(strReadFlagValue, "1", true) == 0)
            {
                strWhere = strWhere + "and OKReadFlag='1' ";
            }
            if (strBegin != "")
            {
                strWhere = strWhere + "and cast(OKDate as date)>='" + strBegin + "' ";
            }
            if (strEnd != "")
            {
                strWhere = strWhere + "and cast(OKDate as date)<='" + strEnd + "' ";
            }
            if (strFromId != "")
            {
                strWhere = strWhere + "and OKFromId='" + strFromId.Replace("'", "''") + "' ";
            }

            //插入待写入的SQL語法
            //set reading and writing transaction

            WebCore.OaRead = true; //設定啟用讀取數據庫
            WebCore.OaWrite = true; //設定啟用寫入數據庫

            //資料處理

            if (intBox == 0)
            {
                // Five comma-separated values follow a leading comma, one per placeholder @P1 to
                // @P5: box, report type (always OaReportDaily), where fragment, read state and 0.
                // Example: box 0, state 2 and a read-flag filter give ",0,<daily>,and
                // OKReadFlag='0' ,2,0". The sent branch below always sends 0 for the read state.
                if (intReadState == 0)
                {
                    //Total report
                    dtbReceivedReport = WebCore.OaTableCommaArgs(@"
select  TotalCount,
        OKId,
        OKOtherId,
        OKFromId,
        OKFromGroup,
        OKName,
        OKFunction,
        OKDate,
        OKTitle,
        OKMemo,
        OKStateCount,
        OKMethod,
        OKFlow,
        OKFlowMethod,
        OKFlowResult,
        OKFlowMemo,
        OKFileName,
        OKFileType,
        OKFileMemo,
        OKReadFlag,
        OKImage 
  from HelpA000026 (@P1, @P2, @P3, @P4, @P5)  order by OKDate Desc;",
"," + intBox + "," + WebHelper.OaReportDaily + "," + strWhere + ",0,0");
                }
                else
                {
                    //Read report
                    dtbReceivedReport = WebCore.OaTableCommaArgs(@"
select  TotalCount,
        OKId,
        OKOtherId,
        OKFromId,
        OKFromGroup,
        OKName,
        OKFunction,
        OKDate,
        OKTitle,
        OKMemo,
        OKStateCount,
        OKMethod,
        OKFlow,
        OKFlowMethod,
        OKFlowResult,
        OKFlowMemo,
        OKFileName,
        OKFileType,
        OKFileMemo,
        OKReadFlag,
        OKImage 
  from HelpA000026 (@P1, @P2, @P3, @P4, @P5)  order by OKDate Desc;",
 "," + intBox + "," + WebHelper.OaReportDaily + "," + strWhere + "," + intReadState + ",0");
                }
            }
            else
            {
                //Sent report
                dtbSentReport = WebCore.OaTableCommaArgs(@"
select  TotalCount,
        OKId,
        OKOtherId,
        OKFromId,
        OKFromGroup,
        OKName,
        OKFunction,
        OKDate,
        OKTitle,
        OKMemo,
        OKStateCount,
        OKMethod,
        OKFlow,
        OKFlowMethod,
        OKFlowResult,
        OKFlowMemo,
        OKFileName,
        OKFileType,
        OKFileMemo,
        OKReadFlag,
        OKImage   from HelpA000026 (@P1, @P2, @P3, @P4, @P5)  order by OKDate Desc;",
                  "," + intBox + "," + WebHelper.OaReportDaily + "," + strWhere + ",0,0");
            }

            //結束transaction

            WebCore.OaRead = false; //設定停用讀取數據庫
            // Both flags are reset after the query, restoring the state set before it.
            WebCore.OaWrite = false; //設定停用寫入數據庫
        }

        /// <summary>
        /// Divides by 1024 until below 1024 or the last suffix is reached, e.g. 1536 becomes 1.5
        /// with the KB suffix. Values past the PB range stay at PB, and negative sizes keep the
        /// byte suffix.
        /// </summary>
        public string FormatSize(long size)
        {
            if (size == 0)
            {
                return WebHelper.OaSizeZero;
            }

            string[] arrSuffix = { WebHelper.OaSuffixByte, WebHelper.OaSuffixKB, WebHelper.OaSuffixMB, WebHelper.OaSuffixGB, WebHelper.OaSuffixTB, WebHelper.OaSuffixPB };
            int intIndex = 0;
            double dblSize = size;

            while (dblSize >= 1024 && intIndex < arrSuffix.Length - 1)
            {
                dblSize = dblSize / 1024;
                intIndex++;
            }

            return dblSize.ToString("0.##") + arrSuffix[intIndex];
        }

        /// <summary>
        /// Expects "name:size:id;" segments. The part after the last ";" is skipped, so
        /// "a.doc:2048:17;" yields one span, "a.doc(2KB)(...)". Null or empty input returns "", a
        /// non-numeric size throws in Convert.ToInt64, and a segment with fewer than three parts
        /// throws on the index.
        /// </summary>
        public string DisplayAttachment(string attachmentId, string strCss)
        {
            string strReturn = "";
            if (string.IsNullOrEmpty(attachmentId))
            {
                return strReturn;
            }
            string[] arrAttachment = attachmentId.Split(";");
            for (int i = 0; i < arrAttachment.Length - 1; i++)
            {
                string[] arrFile = arrAttachment[i].Split(":");
                strReturn = strReturn + "<span class='" + strCss + "'>" + WebHelper.OaHtmlEncode(arrFile[0]) +
                            "(" + FormatSize(Convert.ToInt64(arrFile[1])) + ")" +
                            "(" + WebHelper.OaFileIdHtml(arrFile[2]) + ")" +
                            "</span>";
            }
            return strReturn;
        }
    }
}
