/*
 * Handles the new work-report form. OnGet fills in the four report types, the attachment size
 * limit and a fresh Guid that the form posts back as strTempGuid. OnPost requires an OaEmployee
 * row for the logged-in user, then normalizes every field. In one transaction it inserts an
 * OaSocial row and looks up that row's id. If active OaFile rows carry the Guid in AIOaGuid, it
 * links them to the new row and appends their details to OaCaption. It then commits, disconnects
 * and redirects to the query page.
 */
using Azure.Storage.Blobs;
using FenraNia;
using Amazon.S3;
using Amazon.S3.Model;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using System.Web;
using Azure.Storage.Blobs.Specialized;


namespace FenraNia.Pages.office.workreport
{
    /// <summary>
    /// Posts without a valid antiforgery token are rejected before OnPost runs.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<newModel> _stringLocalizer;
        public newModel(Microsoft.Extensions.Localization.IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty]
        public string ToId { get; set; }
        [BindProperty]
        public string strReportTitle { get; set; }
        [BindProperty]
        public bool isImportant { get; set; } = true;
        [BindProperty]
        public string strReportType { get; set; }
        [BindProperty]
        public List<SelectListItem> listReportType { get; set; }
        [BindProperty]
        public string strReportContent { get; set; }
        /// <summary>
        /// Round-trips the Guid made in OnGet; OnPost keeps only the text before the first "|" and
        /// requires it to parse as a Guid.
        /// </summary>
        [BindProperty]
        public string strTempGuid { get; set; }

        /* request content */
        /* response content */
        string strDatabase, strConnection;
        bool isPooled;
        string strReportTypeName;
        List<SelectListItem> listTypeItems;
        string strServerType, strAttachmentInfo;
        public long intMaxFileSize;
        public string strAttachMaxSize;
        /* output content */
        public bool isPost;
        public string strMessage = "";
        public string strStorageError = "";

        /* get memory */
        public void OnGet()
        {
            listReportType = new List<SelectListItem>
            {
                new SelectListItem(_stringLocalizer["Daily report"], WebHelper.OaReportDaily),
                new SelectListItem(_stringLocalizer["Weekly report"], WebHelper.OaReportWeekly),
                new SelectListItem(_stringLocalizer["Monthly report"], WebHelper.OaReportMonthly),
                new SelectListItem(_stringLocalizer["Yearly report"], WebHelper.OaReportYearly)
            };
            // Converts megabytes to bytes, e.g. a digFileSize of 10 gives 10 * 1024 * 1024 =
            // 10485760 bytes and the label "10 MB".
            intMaxFileSize = Global.digFileSize * Global.int1024 * Global.int1024;
            strAttachMaxSize = Global.digFileSize + " MB";
            // A new Guid on every GET means attachments uploaded from separate form loads never
            // share a key.
            strTempGuid = Guid.NewGuid().ToString();
        }

        /* post memory */
        public void OnPost()
        {
            isPost = true;
            //local declaration
            string strUserId, strEmployee, strToId, strTitle, strType, strContent;
            //get login user data
            strUserId = WebCore.OaConnect(isPooled, strConnection, strDatabase);

            //select employee data
            strEmployee = WebCore.OaSelectComma(isPooled, strConnection, strDatabase,
                                                "OaEmployee",
                                                "OaUserID",
                                                "convert(varchar(30),OaUserID)='" + strUserId + "'",
                                                ",");
            // Without an employee row, the connection is closed before the redirect so it is not
            // left open, and the error page is given a return URL back to this form.
            if (strEmployee == "")
            {
                //中斷連線
                WebCore.OaDisconnect(isPooled, strConnection, strDatabase);

                //return file
                WebHelper.OaRedirect(HttpContext, "/office/error?messageid=1&returnurl=/office/workreport/new");
                return;
            }
            //get toid
            strToId = ToId;
            // Null fields become empty strings. Non-empty recipient ids pass through OaCutId and
            // titles through OaCutText with a limit of 300 before use.
            if (strToId == null)
            {
                strToId = "";
            }
            if (strToId != "")
            {
                strToId = WebHelper.OaCutId(strToId, 9);
            }
            //get report title
            strTitle = strReportTitle;
            if (strTitle == null)
            {
                strTitle = "";
            }
            if (strTitle != "")
            {
                strTitle = WebHelper.OaCutText(strTitle, 300);
            }
            //get select report type
            strType = strReportType;
            if (strType == null)
            {
                strType = "";
            }
            if (strType != "")
            {
                // The type must pass OaCheckLong and equal one of the four report constants;
                // anything else, including empty, becomes "0". The stored type is therefore always
                // one of those constants or "0".
                if (WebHelper.OaCheckLong(strType) == false)
                {
                    strType = "0";
                }
                else
                {
                    if (new[] { WebHelper.OaReportDaily, //日報
                                        WebHelper.OaReportWeekly, //週報
                                        WebHelper.OaReportMonthly,  //月報
                                        WebHelper.OaReportYearly,  //年報
                                    }.Contains(strType) == false)
                    {
                        strType = "0";
                    }
                }
            }
            else
            {
                strType = "0";
            }
            //get report content
            strContent = strReportContent;
            if (strContent == null)
            {
                strContent = "";
            }
            // Content is HTML-encoded unless strServerType equals "iis10", compared
            // case-insensitively.
            if (string.Compare(strServerType, "iis10", true) != 0)
            {
                if (strContent != "")
                {
                    strContent = WebHelper.OaHtmlEncode(strContent);
                }
            }
            //get report time
            var strReportTime = DateTime.UtcNow.AddHours(+8).ToString("yyMMddHHmmss");
            //get report attachment
            string strAttachGuid = strTempGuid;
            if (strAttachGuid != null)
            {
                // Example: "x|y" keeps "x", which is not a Guid and so becomes empty. An empty
                // Guid later skips attachment linking entirely.
                string[] arrGuid = strAttachGuid.Split("|");
                if (arrGuid.Length > 0)
                {
                    strAttachGuid = arrGuid[0];
                }
                else
                {
                    strAttachGuid = "";
                }
                if (Guid.TryParse(strAttachGuid, out _) == false)
                {
                    strAttachGuid = "";
                }
            }
            else
            {
                strAttachGuid = "";
            }
            //set insert
            //new event
            string strSql;
                //开始transaction记录
                WebCore.OaBeginTrans(isPooled, strConnection, strDatabase);

                //insert sql
                strSql = "Insert OaSocial(OaFromUser,OaToUser,OaTypeId,OaFunction,OaAction,OaExpireTime,OaCreateTime,OaTouchTime,OaReadFlag," +
                                                                    "OaDeleteFromFlag,OaDeleteToFlag,OaLink,OaTitle,OaBlock,OaSmallBlock,OaMediumBlock,OaLargeBlock,OaFileBlock,OaFile,OaCaption,OaMemo)" +
                            " Values " +
                            "('" + strUserId + "'," +
                            "'" + strToId.Replace("'", "''") + "'," +
                            "'35'," +
                            "'4'," + //Function = 8:排程 4:記錄事件 2:發送MES 1:寄送Email 8和1:寄送SMS
                            "'" + strType + "'," +
                            "'22991231235959','" + strReportTime + "','" + strReportTime + "'" + "," +
                            "'0','0','0','',";
                // Quotes in the title and content are doubled to stay inside their literals; the N
                // prefix keeps the content as Unicode text.
                strSql = strSql + "'" + strTitle.Replace("'", "''") + "'," +
                            "'0'," + //Block:0/null:没区块 1:有区块
                            "'0'," +  //SmallBlock:0/null:没区块 1:有区块
                            "'0'," + //MediumBlock:0/null:没区块 1:有区块
                            "'0'," + //LargeBlock:0/null:没区块 1:有区块
                            "'0'," + //FileBlock:0/null:没区块 1:有区块
                            "'0'," + //File:0/null:没区块 1:有区块
                            "'" + strAttachGuid + "'," + //Caption:小区块标题/档案附件 加密字串:小区块[file:档名;size:档案容量;rfid:档号;face1:存取码1;face2:存取码2|]
                            "N'" + strContent.Replace("'", "''") + "'" +
                    ");";
                // Runs inside the transaction begun above. OaCreateTime and OaTouchTime both get
                // strReportTime, which is UTC plus eight hours written as twelve digits in
                // yyMMddHHmmss form. The new row's id is then taken as the largest OaId with the
                // same sender, recipient, type and expiry, falling back to '1'. That lookup must
                // follow this insert inside the same transaction.
                WebCore.OaExecuteNonQuery(isPooled, strConnection, strDatabase, strSql);
                //获取新增ID
                string strSocialId = WebCore.OaSelectComma(isPooled, strConnection, strDatabase,
                                                                "OaSocial",
                                                                "Isnull(max(OaId),'1')",
                                                                "OaFromUser='" + strUserId + "'" +
                                                                    " and  convert(varchar(30),OaToUser)='" + strToId.Replace("'", "''") + "'" +
                                                                    " and  convert(varchar(30),OaTypeId)='35'" +
                                                                    " and  convert(varchar(30),OaExpireTime)='22991231235959'", ",");
            //若有附件，將附件關聯到新增的記錄
            if (strAttachGuid.Trim() != "")
            {
                //获取暂时附件guid
                Guid tempGuid = new Guid(strAttachGuid);
                //获取附件表数据
                DataTable dtbFileTable = WebCore.OaTable(isPooled, strConnection, strDatabase,
                                                            "select OaId, " +
                                                                    "OaType,  " +
                                                                    "OaStatus, " +
                                                                    "OaFromUser, " +
                                                                    "OaToUser, " +
                                                                    "convert(varchar(30),OaExpireTime) as OaExpireTime, " +
                                                                    "Convert(varchar(30),OaCreateTime) as OaCreateTime, " +
                                                                    "convert(varchar(30),OaTouchTime) as OaTouchTime, " +
                                                                    "convert(varchar(30),OaTitle) as OaTitle, " +
                                                                    "OaMemo1, " +
                                                                    "OaMemo2, " +
                                                                    "OaMemo3, " +
                                                                    "OaMemo4, " +
                                                                    "OaMemo5, " +
                                                                    "convert(varchar(30),OaMemo) as OaMemo " +
                                                                " from OaFile " +
                                                                    "where AIOaGuid = @tempguid and OaStatus = 'Y'" +
                                                            ",@tempguid",
                                                            tempGuid);
                // dtbFileTable only tests whether any active ('Y') file rows exist under the Guid.
                // If they do, the first statement sets their ColumnKey to the new OaId. The second
                // appends a bracketed entry built from each file's title, OaMemo1, OaId and
                // OaFrameId, with the user id zero-padded to eight characters, e.g. "42" becomes
                // "00000042". Convert.ToDecimal throws if the looked-up id is not numeric.
                if (WebCore.OaDataTableCheckEmpty(isPooled, strConnection, strDatabase, dtbFileTable) == false)
                {
                    //update columnkey to real social id
                    WebCore.OaExecuteNonQuery(isPooled, strConnection, strDatabase,
                                            "update AA set AA.ColumnKey = OA.OaId from OaSocial OA inner join OaFile AA on AA.AIOaGuid = @tempguid where OA.OaId = @oaid and convert(varchar(30),AIOaGuid) = @tempguid;" +
                                            "update OaSocial set OaCaption = Convert(varchar(max), OaCaption) + '[" +
                                                    "file:' + OaFile.OaTitle + ';" +
                                                        "size:' + Convert(Varchar(30), OaMemo1) + ';" +
                                                        "rfid:' + Convert(Varchar(30), OaFile.OaId) + ';" +
                                                        "face1:' + '" + strUserId.PadLeft(8, '0') + ";" +
                                                        "face2:' + OaFrameId + '|]'" +
                                                        "from OaFile where AIOaGuid = @tempguid and OaSocial.OaId = @oaid;",
                                            tempGuid, Convert.ToDecimal(strSocialId));
                }
            }

            //結束transaction
            WebCore.OaCommitTrans(isPooled, strConnection, strDatabase);
                //中斷連線
                WebCore.OaDisconnect(isPooled, strConnection, strDatabase);

                //return to list page
                WebHelper.OaRedirect(HttpContext, "/office/workreport/query");
                // The commit comes before the disconnect, and the redirect sends the browser to
                // the query page, so no form is rendered after a post.
                return;
        }
    }
}
