/*
 * Builds the mailbox search page: one SQL query over sys_email_inbox or sys_email_outbox, chosen
 * by strType, with sender, recipient, read flag and status texts pulled from json_value. The bound
 * search fields narrow the rows, and the final condition limits them to mail sent to or from the
 * signed-in user. OnGet and OnPost run the same query, filling either the inbox or outbox table
 * and its count for the view, which renders attachments through DisplayAttachment and FormatSize.
 */
using DbHelperSQL;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.FenraNia.Base;
using Brasator.FenraNia.Office;
using Brasator.FenraNia.Resources;
using System.Data;

namespace FenraNia.Pages.office.email
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;
        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        /// <summary>
        /// The search fields bind on POST only, because BindProperty lacks SupportsGet, so a plain
        /// GET always searches the inbox for unread mail with no other filter.
        /// </summary>
        [BindProperty]
        public string strType { get; set; } = "in"; // 只能是in（收件箱）或者out（发件箱）两种
        [BindProperty]
        public string strReadFlag { get; set; } = "-1"; // 邮件状态：-1 未读，0 已读，-2 全部
        [BindProperty]
        public string strBeginDate { get; set; } = ""; // 开始日期
        [BindProperty]
        public string strEndDate { get; set; } = ""; // 结束日期
        [BindProperty]
        public string ToId { get; set; } = ""; // 收件人
        [BindProperty]
        public string strSubject { get; set; } = ""; // 邮件标题
        [BindProperty]
        public string strAttachmentName { get; set; } = ""; // 附件标题
        /// <summary>
        /// isPost tells the view that OnPost ran; each request fills only one of the inbox and
        /// outbox pairs, and the other stays empty.
        /// </summary>
        public bool isPost = false;
        public int InboxTotalItems = 0;
        public DataTable dtbInbox = new();
        public int OutboxTotalItems = 0;
        public DataTable dtbOutbox = new();
        public string strNavTitle = "";
        public bool isGoBack = false;
        public string strMessage = "";

        
        
        public void OnGet()
        {
            string strSqlMain = ""; // sql查询语句，主表
            string strWhere = ""; // sql查询条件，含用户的输入信息
            string strWhereFixed = "WHERE a.deleted=0"; // 后端必须写死的sql查询条件
            string strSqlQuery = ""; // sql执行查询语句
            string strSqlCount = ""; // sql统计语句

            strNavTitle = _stringLocalizer["邮件-内部信息列表标题"].Value;

            // json_value rows of type 13 supply sender and recipient names, 14 the sender type
            // text, 15 the read flag text and 1 the status text. to_name takes MIN so several
            // matches collapse into one, and to_id 1000000000 is labeled ALL, any other value OTH.
            strSqlMain = "select a.id,a.readflag,a.subject,a.readtime,a.status,a.send_time,a.audit_time,a.deleted,a.attachment,a.attachmentinfo,";
            strSqlMain = strSqlMain + "b.typetext as readflagname,c.typetext as statusname,";
            strSqlMain = strSqlMain + "(select x.json_value_field from json_value x where x.json_value_type_id=13 and x.json_value_id=a.from_id) as from_name,";
            strSqlMain = strSqlMain + "(select x.typetext from json_value x where x.json_value_type_id=14 and x.json_value_value=a.from_type) as from_type_name,";
            strSqlMain = strSqlMain + "(select min(x.json_value_field) from json_value x where x.json_value_type_id=13 and x.json_value_id=a.to_id) as to_name,";
            strSqlMain = strSqlMain + "case when a.to_id = 1000000000 then 'ALL' else 'OTH' end as to_type_name ";
            strSqlMain = strSqlMain + "from sys_email_inbox a ";
            strSqlMain = strSqlMain + "left outer join json_value b on b.json_value_type_id=15 and b.json_value_value=a.readflag ";
            strSqlMain = strSqlMain + "left outer join json_value c on c.json_value_type_id=1 and c.json_value_value=a.status ";

            // The outbox query is the same select list and joins over sys_email_outbox instead.
            if ("out".Equals(strType)) // 发件箱
            {
                strSqlMain = "select a.id,a.readflag,a.subject,a.readtime,a.status,a.send_time,a.audit_time,a.deleted,a.attachment,a.attachmentinfo,";
                strSqlMain = strSqlMain + "b.typetext as readflagname,c.typetext as statusname,";
                strSqlMain = strSqlMain + "(select x.json_value_field from json_value x where x.json_value_type_id=13 and x.json_value_id=a.from_id) as from_name,";
                strSqlMain = strSqlMain + "(select x.typetext from json_value x where x.json_value_type_id=14 and x.json_value_value=a.from_type) as from_type_name,";
                strSqlMain = strSqlMain + "(select min(x.json_value_field) from json_value x where x.json_value_type_id=13 and x.json_value_id=a.to_id) as to_name,";
                strSqlMain = strSqlMain + "case when a.to_id = 1000000000 then 'ALL' else 'OTH' end as to_type_name ";
                strSqlMain = strSqlMain + "from sys_email_outbox a ";
                strSqlMain = strSqlMain + "left outer join json_value b on b.json_value_type_id=15 and b.json_value_value=a.readflag ";
                strSqlMain = strSqlMain + "left outer join json_value c on c.json_value_type_id=1 and c.json_value_value=a.status ";
            }


            // Only -1 and 0 add a read flag condition; any other value, such as -2, keeps mail of
            // every read state.
            if ("-1".Equals(strReadFlag)) // 未读
            {
                strWhere += $" AND a.readflag = {DbExpression.DbEncodeSqlString(strReadFlag)}";
            }
            if ("0".Equals(strReadFlag)) // 已读
            {
                strWhere += $" AND a.readflag = {DbExpression.DbEncodeSqlString(strReadFlag)}";
            }

            // Dates are sent as text through DbEncodeSqlString and compared with send_time inside
            // quotes; both ends are inclusive.
            if (!Common.SetNullToEmpty(strBeginDate).Equals(""))
            {
                strWhere += $" AND a.send_time >= '{DbExpression.DbEncodeSqlString(strBeginDate)}' ";
            }
            if (!Common.SetNullToEmpty(strEndDate).Equals(""))
            {
                strWhere += $" AND a.send_time <= '{DbExpression.DbEncodeSqlString(strEndDate)}' ";
            }
            if (!Common.SetNullToEmpty(ToId).Equals(""))
            {                
                strWhere += $" AND a.to_id = N'{DbExpression.DbEncodeSqlString(ToId)}' ";
            }
            if (!Common.SetNullToEmpty(strSubject).Equals(""))
            {
                strWhere += $" AND a.subject like {$"N'%{DbExpression.DbEncodeSqlString(strSubject)}%'"} ";
            }
            if (!Common.SetNullToEmpty(strAttachmentName).Equals(""))  // 附件查询
            {
                // attachmentinfo is converted to nvarchar(max) so the attachment name can be
                // matched with LIKE.
                strWhere += $" AND convert(nvarchar(max),a.attachmentinfo) like {$"N'%{DbExpression.DbEncodeSqlString(strAttachmentName)}%'"} ";
            }
            // The owner condition is always added last: outbox rows must come from the user with
            // from_type U, inbox rows must be addressed to the user with to_type U.
            if ("out".Equals(strType)) // 发件箱
            {
                strWhere += " and a.from_id=" + Person.getPersonId(this.HttpContext) + " and a.from_type='U' ";
            }
            else // 收件箱
            {
                strWhere += " and a.to_id=" + Person.getPersonId(this.HttpContext) + " and a.to_type='U' ";
            }

            // Every matching row is loaded; the query has no paging and no ORDER BY.
            strSqlQuery = strSqlMain + " " + strWhereFixed + " " + strWhere;
            // The count wraps the same query as a subquery, so its total always matches the
            // filters of the rows loaded.
            strSqlCount = "select count(a.id) from (" + strSqlMain + " " + strWhereFixed + " " + strWhere;
            strSqlCount = strSqlCount + ") a";
            if ("out".Equals(strType)) // 发件箱
            {
                OutboxTotalItems = (int)DbHelperSQL.SQLHelper.GetScalar(strSqlCount);
                dtbOutbox = DbHelperSQL.SQLHelper.Query(strSqlQuery).Tables[0];
            }
            else
            {
                InboxTotalItems = (int)DbHelperSQL.SQLHelper.GetScalar(strSqlCount);
                dtbInbox = DbHelperSQL.SQLHelper.Query(strSqlQuery).Tables[0];
            }
        }

        /// <summary>
        /// A submitted search form binds the fields first, then runs the same query as OnGet.
        /// </summary>
        public void OnPost()
        {
            isPost = true;
            OnGet();
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the unit reaches TB, then prints two
        /// decimals: 1536 gives 1.50 KB, 5000000 gives 4.77 MB. Zero and negative sizes stay in B.
        /// </summary>
        public string FormatSize(long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double adjustedSize = size;
            int unitIndex = 0;
            while (adjustedSize >= 1024 && unitIndex < units.Length-1)
            {
                adjustedSize /= 1024;
                unitIndex++;
            }
            return $"{adjustedSize:F2} {units[unitIndex]}";
        }

        /// <summary>
        /// Renders an attachment cell: attachmentId must parse as a long and match a live sys_file
        /// row with work_type 1. The first matching row's name and size become a download link;
        /// otherwise an empty span with class strCss is returned.
        /// </summary>
        public string DisplayAttachment(string attachmentId, string strCss)
        {
            Brasator.FenraNia.Sys.Common sCm = new(this.HttpContext);
            string fileName = "";
            string fileSize = "";
            string strWork = "";
            System.Data.DataSet dstWork;
            string strFileCss = "";
            attachmentId = Common.SetNullToEmpty(attachmentId);
            if (!attachmentId.Equals("") && long.TryParse(attachmentId, out long longAttachmentId))
            {
                strWork = "select file_name,file_size from sys_file where deleted=0 and status=0 and work_type='1' and work_id=" + longAttachmentId;
                dstWork = DbHelperSQL.SQLHelper.Query(strWork);
                if (dstWork.Tables[0].Rows.Count > 0)
                {
                    // A NULL size becomes an empty string through DBNull.ToString, which sends the
                    // method to the empty span; a non-numeric size makes long.Parse throw.
                    fileName = dstWork.Tables[0].Rows[0][0].ToString();
                    fileSize = dstWork.Tables[0].Rows[0][1].ToString();
                    strFileCss = sCm.getViewItemText(fileName, 1);
                }
            }
            if (fileSize.Equals(""))
            {
                return "<span class=\"" + strCss + "\">&nbsp;</span>";
            }
            else
            {
                // The file name and the class text from getViewItemText are HTML-encoded, and the
                // href carries attachmentId as given, which has already passed long.TryParse.
                return "<span class=\"" + strCss + "\">" + "<a target=\"_blank\" class=\"" + System.Net.WebUtility.HtmlEncode(strFileCss) + "\" href=\"/file/download?id=" + attachmentId + "&mo=2\">" + System.Net.WebUtility.HtmlEncode(fileName) + " (" + FormatSize(long.Parse(fileSize)) + ")</a></span>";
            }
        }
    }
}
