/*
 * Builds one page of the signed-in user's work reports and renders their attachments. OnGet runs
 * two paged queries, one on office_workreport and one on office_workreport_new, both filtered by
 * the user id from the Sid claim. It counts the first set and, when both sets have rows, puts the
 * first row of the second set at the top of the page table. TotalPages then adds the page counts
 * of both totals. FormatSize and DisplayAttachment are helpers the page markup calls per row.
 */
using CoreNet.Service;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Localization;
using System.Configuration;
using System.Data;
using System.Security.Claims;
using System.Text;
namespace FenraNia.Pages.office.workreport
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; } = 0;  //这个属性用来表示当前所在的页码 
        /// <summary>
        /// Number of rows the second query returned for this page. It is set only when the merge
        /// step is reached and otherwise stays 0.
        /// </summary>
        public long TotalNew;
        public long TotalItems;
        /// <summary>
        /// Page counts for both totals, each rounded up separately. With PageSize 10, TotalItems 25
        /// and TotalNew 1 it gives 3 + 1 = 4.
        /// </summary>
        public long TotalPages
        {
            get
            {
                return (long)Math.Ceiling(TotalItems / (double)PageSize) + (long)Math.Ceiling(TotalNew / (double)PageSize);//计算总數 

            }
        }
        /// <summary>
        /// Read from the PageCount app setting each time the page model is built. int.Parse throws
        /// when the setting is missing or not a whole number, so the page cannot be built without
        /// it.
        /// </summary>
        public int PageSize = int.Parse(System.Configuration.ConfigurationManager.AppSettings["PageCount"]);   //这个属性用来表示每一页的个数即每个页码显示的数量 
        public string strPager = "";  //这个变量用来接收最终跳转页的路径
        public DataTable dtbReport;
        public string strMessage;
        private long intUserId;
        public void OnGet()
        {
            LibCommon pubCls = new LibCommon(HttpContext);
            intUserId = Convert.ToInt64(HttpContext.User.FindFirst(ClaimTypes.Sid).Value);
            // A missing pager parameter binds as 0, which is treated as the first page.
            if (CurrentPage == 0)
            {
                CurrentPage = 1;
            }
            string strWhere;
            List<SqlParameter> _sqlParas = new List<Microsoft.Data.SqlClient.SqlParameter>
            {
                new Microsoft.Data.SqlClient.SqlParameter("@user_id", intUserId)
            };
            // Keeps reports whose work_day is at or before the current Unix time in seconds and
            // that the user owns. The count query reuses this clause, so the total matches the
            // listed rows.
            strWhere = "where work_day<=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + " and mod_user_id=@user_id";
            var strSql = new StringBuilder();
            strSql.Append("with tabReport as (");
            strSql.Append("select record_id,work_day,content,a.mod_user_id,a.mod_date FROM dbo.office_workreport a ");
            strSql.Append("inner join (select regular_user_id,position_name from dbo.org_regular_user) d on a.mod_user_id=d.regular_user_id ");
            // ROW_NUMBER numbers the rows newest first, and the outer query keeps PageSize rows
            // after the offset. Page 3 with PageSize 10 keeps record_row 21 to 30.
            strSql.Append(strWhere + ") select top " + PageSize + " * from (select ROW_NUMBER() OVER(ORDER BY work_day Desc) AS record_row,* from tabReport) as tblPager where record_row>'" + ((CurrentPage - 1) * PageSize) + "' order by work_day desc");
            dtbReport = pubCls.SqlQuery(strSql.ToString(), ref _sqlParas);
            // Counts every matching row, not just this page, for the page total. It runs with the
            // same parameter list, so @user_id is bound again.
            TotalItems = pubCls.SqlScalar<long>("select count(*) from (select ROW_NUMBER() OVER(" + pubCls.OrderbyString("0", "work_day", "desc", "", "", "") + ") AS record_row,* from dbo.office_workreport a " + strWhere + ") as tableNew", ref _sqlParas);
            strSql = new StringBuilder();
            strSql.Append("with tabReport as (");
            strSql.Append("select record_id,work_day,content,cast(directory_id as nvarchar) as directory_id,a.mod_user_id,a.mod_date FROM dbo.office_workreport_new a ");
            strSql.Append("inner join (select regular_user_id,position_name from dbo.org_regular_user) d on a.mod_user_id=d.regular_user_id ");
            strSql.Append("where (work_date=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ") and a.mod_user_id=@user_id");
            // Uses the same paging scheme as the first query, but numbers the rows by ascending
            // record_id and returns them in descending record_id order.
            strSql.Append(") select top " + PageSize + " * from (select ROW_NUMBER() OVER(order by record_id asc) AS record_row,* from tabReport) as tblPager where record_row>'" + ((CurrentPage - 1) * PageSize) + "' order by record_id desc");
            System.Data.DataTable dtbReportNew;
            dtbReportNew = pubCls.SqlQuery(strSql.ToString(), ref _sqlParas);
            if (dtbReportNew.Rows.Count == 0 && TotalItems == 0)
            {
                return;
            }
            // When the first page is empty, the second set is not merged and TotalNew stays 0, so
            // TotalPages counts only TotalItems.
            if (dtbReport.Rows.Count == 0)
            {
                return;
            }
            TotalNew = dtbReportNew.Rows.Count;
            if (dtbReportNew.Rows.Count > 0)
            {
                // The new row takes the first table's schema, so every column copied below must
                // exist in both tables. Only the first row of the second set is inserted, at
                // position 0.
                DataRow newRow = dtbReport.NewRow();
                newRow["record_id"] = dtbReportNew.Rows[0]["record_id"];
                newRow["work_day"] = dtbReportNew.Rows[0]["work_day"];
                newRow["content"] = dtbReportNew.Rows[0]["content"];
                newRow["position_name"] = dtbReportNew.Rows[0]["position_name"];
                newRow["mod_user_id"] = dtbReportNew.Rows[0]["mod_user_id"];
                newRow["mod_by_realname"] = dtbReportNew.Rows[0]["mod_by_realname"];
                newRow["mod_date"] = dtbReportNew.Rows[0]["mod_date"];
                newRow["record_status_name"] = dtbReportNew.Rows[0]["record_status_name"];
                newRow["record_status"] = dtbReportNew.Rows[0]["record_status"];
                dtbReport.Rows.InsertAt(newRow, 0);
                dtbReport.AcceptChanges();
            }
        }
        /// <summary>
        /// Divides by 1024 until the value drops below 1024 or the largest unit is reached. It then
        /// rounds to a whole number for the first two units and to two decimals beyond them: 500
        /// gives 500BT and 5000000 gives 4.77M. Math.Round uses banker's rounding by default, so
        /// 2560, which is 2.5K, gives 2K.
        /// </summary>
        public string FormatSize(long size)
        {
            double fileSize = (double)size;
            string[] sizeUnits = { "BT", "K", "M", "G", "T" };
            int unitindex = 0;
            while (fileSize >= 1024 && unitindex < sizeUnits.Length - 1)
            {
                fileSize /= 1024;
                unitindex++;
            }
            fileSize = Math.Round(fileSize, unitindex > 1 ? 2 : 0);
            return fileSize + sizeUnits[unitindex];
        }
        /// <summary>
        /// Returns HTML for one attachment, chosen by its lower-cased extension. Media get image,
        /// video or audio tags. Office documents get a preview link when a preview service is set,
        /// and everything else gets a download link. A share link is added when instant messaging
        /// is on. strCss is inserted as raw attribute text into every element.
        /// </summary>
        public string DisplayAttachment(string attachmentId, string strCss)
        {
            LibCommon pubCls = new LibCommon(HttpContext);
            string dbOrRedisName;
            dbOrRedisName = pubCls.CurrentDBName();
            string strReturn = "";
            // Alternate source for media that are not open: the id as a path under the root, with
            // its own file name appended as a further segment.
            string localFilePath = System.IO.Path.Combine("/", attachmentId, System.IO.Path.GetFileName(attachmentId));
            string[] imageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };
            string[] videoExtensions = { ".mp4", ".avi", ".mov", ".flv" };
            string[] audioExtensions = { ".mp3", ".wav", ".wma" };
            string[] docExtensions = { ".doc", ".docx", ".odt", ".rtf" };
            string[] excelExtensions = { ".xls", ".xlsx", ".ods" };
            string[] pptExtensions = { ".ppt", ".pptx", ".odp" };
            // A missing extension yields an empty string, which matches no list and falls through
            // to the download link.
            string fileExtension = System.IO.Path.GetExtension(attachmentId)?.ToLower() ?? "";
            if (imageExtensions.Contains(fileExtension))
            {
                // The record's open state decides the media source. The value open uses the id
                // itself as the URL, and anything else uses the local path.
                string openState = pubCls.LoadStringDynamic(dbOrRedisName, "445", attachmentId, "select record_open from document_file_parameter");
                if (openState == "open")
                {
                    strReturn = $"<img src=\"{attachmentId}\" {strCss} />";
                }
                else
                {
                    strReturn = $"<img src=\"{localFilePath}\" {strCss} />";
                }
            }
            else if (videoExtensions.Contains(fileExtension))
            {
                string openState = pubCls.LoadStringDynamic(dbOrRedisName, "445", attachmentId, "select record_open from document_file_parameter");
                if (openState == "open")
                {
                    strReturn = $"<video controls=\"controls\" src=\"{attachmentId}\" {strCss} ></video>";
                }
                else
                {
                    strReturn = $"<video controls=\"controls\" src=\"{localFilePath}\" {strCss} ></video>";
                }
            }
            else if (audioExtensions.Contains(fileExtension))
            {
                string openState = pubCls.LoadStringDynamic(dbOrRedisName, "445", attachmentId, "select record_open from document_file_parameter");
                if (openState == "open")
                {
                    strReturn = $"<audio controls=\"controls\" src=\"{attachmentId}\" {strCss} ></audio>";
                }
                else
                {
                    strReturn = $"<audio controls=\"controls\" src=\"{localFilePath}\" {strCss} ></audio>";
                }
            }
            string previewService;
            previewService = pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.OSSSLEEPY), HttpContext.RequestServices.GetRequiredService<IConfiguration>());
            if ((strReturn.Length == 0))
            {
                if (docExtensions.Contains(fileExtension) || excelExtensions.Contains(fileExtension) ||
                    pptExtensions.Contains(fileExtension))
                {
                    // Trimmed and lower-cased, so stray spaces or capitals in the setting still
                    // select a preview service. A null or empty setting gives no preview.
                    string lowerPreviewService = !string.IsNullOrEmpty(previewService) ? previewService.ToLowerInvariant().Trim() : "";
                    if (string.Equals(lowerPreviewService, "onlyoffice", StringComparison.OrdinalIgnoreCase)
                     || string.Equals(lowerPreviewService, "collabora", StringComparison.OrdinalIgnoreCase))
                    {
                        strReturn = $"<span {strCss} onclick=\"FenraNia.officePreview('{attachmentId}');\"><i class=\"far fa-eye\" title=\"{_stringLocalizer.GetEnString("op119")}/{_stringLocalizer.GetEnString("op119")}\"></i> {_stringLocalizer.GetEnString("op221")}/{_stringLocalizer.GetEnString("op119")}</span>";
                    }
                }
                // Fallback for every non-media file without a preview, including unknown types.
                if (strReturn.Length == 0)
                    strReturn = $"<span {strCss} onclick=\"downAttachment('{attachmentId}');\"><i class=\"fas fa-download\" title=\"{_stringLocalizer.GetEnString("op221")}\"></i> {_stringLocalizer.GetEnString("op221")}</span>";
            }
            // The share link is appended to whatever was built above, media tags included.
            if (pubCls.CheckString(LibEnumHelper.GetEnumDescription(LibEnumHelper.CloudConfig.INSTANTMESSAGING)) == "open")
            {
                strReturn = strReturn + $"<span {strCss} onclick=\"FenraNia.shareAttachment('{attachmentId}', 'p');\"><i class=\"fas fa-share-square\" title=\"{_stringLocalizer.GetEnString("op227")}\"></i> {_stringLocalizer.GetEnString("op227")}</span>";
            }
            return strReturn;
        }
    }
}
