/*
 * Lists the signed-in user's sent mail twenty per page, newest first, skipping deleted rows and
 * rows with status 2, and builds a text pager whose links call paging with the target page number.
 * FormatSize and DisplayAttachment render attachment cells in the view.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.FenraNia.Base;
using Brasator.FenraNia.Office;
using Brasator.FenraNia.Resources;

namespace FenraNia.Pages.office.email
{
    [Authorize]
    public class sentModel : PageModel
    {
        private readonly IStringLocalizer<sentModel> _stringLocalizer;
        public sentModel(IStringLocalizer<sentModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        /// <summary>
        /// Page number from the pager query value; 0 or below is treated as page 1.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; } = 1L;
        public long TotalItems = 0L;
        public int PageSize = 20;
        public string strPager = "";
        /// <summary>
        /// Rounds up: 41 items at 20 per page gives (41 + 19) / 20 = 3 pages.
        /// </summary>
        public long TotalPages
        {
            get
            {
                return (TotalItems + PageSize - 1L) / PageSize;
            }
        }
        public System.Data.DataTable dtbEmail = new();
        public string strMessage = "";
        public void OnGet()
        {
            if (CurrentPage <= 0L)
            {
                CurrentPage = 1L;
            }
            var hrPersonInfo = Person.getObject(this.HttpContext);
            string strSql = "";
            // The count and the page query use the same filters, so TotalPages matches the rows
            // that can be shown.
            strSql = "select count(a.id) from sys_email_outbox a where a.deleted=0 and a.status <> 2 and a.from_id=" + hrPersonInfo.UserId;
            TotalItems = (int)DbHelperSQL.SQLHelper.GetScalar(strSql);
            // Paging skips the newest PageSize * (CurrentPage - 1) ids with NOT IN, then takes the
            // next PageSize rows: page 3 skips 40 ids and returns the rows ranked 41 to 60.
            strSql = "select top " + PageSize + " a.id,a.subject,a.readflag,a.readtime,a.status,a.send_time,a.audit_time,a.deleted,a.attachment,b.typetext as statusname,c.typetext as readflagname,";
            strSql = strSql + "(select x.json_value_field from json_value x where x.json_value_type_id=13 and x.json_value_id=a.from_id) as from_name ";
            strSql = strSql + "from sys_email_outbox a ";
            strSql = strSql + "left outer join json_value b on b.json_value_type_id=1 and b.json_value_value=a.status ";
            strSql = strSql + "left outer join json_value c on c.json_value_type_id=15 and c.json_value_value=a.readflag ";
            strSql = strSql + "where a.deleted=0 and a.status <> 2 and a.id not in (select top " + PageSize * (CurrentPage - 1L) + " id from sys_email_outbox where deleted=0 and status <> 2 and from_id=" + hrPersonInfo.UserId + " order by id desc) and a.from_id=" + hrPersonInfo.UserId + " order by a.id desc";
            dtbEmail = DbHelperSQL.SQLHelper.Query(strSql).Tables[0];
            strPager = "";
            // First and last page show plain labels, other pages a link; the position reads
            // CurrentPage/TotalPages between them.
            if (CurrentPage == 1L)
            {
                strPager = strPager + "【 " + _stringLocalizer["首页"].Value;
            }
            else
            {
                strPager = strPager + "【 <a href='javascript:paging(" + (CurrentPage - 1L) + ");'>" + _stringLocalizer["上一页"].Value + "</a>";
            }
            strPager = strPager + "&nbsp;&nbsp;" + CurrentPage + "/" + TotalPages + "&nbsp;&nbsp;";
            if (CurrentPage == TotalPages)
            {
                strPager = strPager + _stringLocalizer["尾页"].Value + " 】";
            }
            else
            {
                strPager = strPager + "<a href='javascript:paging(" + (CurrentPage + 1L) + ");'>" + _stringLocalizer["下一页"].Value + "</a> 】";
            }
        }

        /// <summary>
        /// Same unit scaling as queryModel.FormatSize: 2048 gives 2.00 KB.
        /// </summary>
        public string FormatSize(long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double adjustedSize = size;
            int unitIndex = 0;
            while (adjustedSize >= 1024 && unitIndex < units.Length - 1)
            {
                adjustedSize /= 1024;
                unitIndex++;
            }
            return $"{adjustedSize:F2} {units[unitIndex]}";
        }

        /// <summary>
        /// Same cell as queryModel.DisplayAttachment: the first live sys_file row for the work id
        /// becomes an encoded name-and-size link, or an empty span is returned.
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
                return "<span class=\"" + strCss + "\">" + "<a target=\"_blank\" class=\"" + System.Net.WebUtility.HtmlEncode(strFileCss) + "\" href=\"/file/download?id=" + attachmentId + "&mo=2\">" + System.Net.WebUtility.HtmlEncode(fileName) + " (" + FormatSize(long.Parse(fileSize)) + ")</a></span>";
            }
        }
    }
}
