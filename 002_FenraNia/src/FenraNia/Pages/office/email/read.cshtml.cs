/*
 * Shows one internal email from the user's inbox: it loads the sys_email_inbox row whose id and
 * to_id match the request and the signed-in user, turns sender and recipient ids into display
 * names, lists attachments as download links, and marks personal mail read. It then builds
 * previous and next links among the same user's inbox ids. All output lands in public string
 * fields that the view prints.
 */
using DbHelperSQL;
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
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;
        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        /// <summary>
        /// Email id bound on GET from the id query value.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intEmailId { get; set; } = 0L;
        public string strBeforeNext = "", strReadFlag = "";
        public string strTitle = "";
        public string strSubject = "";
        public string strToName = "";
        public string strFromName = "";
        public string strSendTime = "";
        public string strEmailContent = "";
        public string strAttachment = "";
        /// <summary>
        /// Stays true unless a loaded row has allow_forward other than 1.
        /// </summary>
        public bool isAllowForward = true;
        public void OnGet()
        {
            // These labels are defaults; a found row overwrites subject, sender, send time and
            // recipient, so a missing email leaves the labels on the page.
            strSubject = _stringLocalizer["邮件-内部信息查看邮件主题"].Value;   // 邮件主题
            strFromName = _stringLocalizer["邮件-内部信息查看发件人"].Value;    // 发件人
            strSendTime = _stringLocalizer["邮件-内部信息查看发件时间"].Value;  // 发件时间
            strToName = _stringLocalizer["邮件-内部信息查看收件人"].Value;      // 收件人
            // One parameter set carrying the user's id serves this query and the previous and next
            // lookups below.
            var toIdParameter = Common.SetSqlParametersShort("@to_id", Person.getPersonId(this.HttpContext));
            // Filtering by to_id means only mail addressed to the user opens; intEmailId is a
            // bound long, so only a number enters the SQL text.
            string strSql = "select * from sys_email_inbox where id=" + intEmailId + " and to_id=@to_id";
            System.Data.DataSet dstWork = DbHelperSQL.SQLHelper.Query(strSql, toIdParameter);
            if (dstWork.Tables[0].Rows.Count > 0)
            {
                var dr = dstWork.Tables[0].Rows[0];

                isAllowForward = Common.SetObjToInt(dr["allow_forward"]) == 1;

                strToName = "";
                // Recipient type U is a user: to_id 1000000000 shows the all-users label, and any
                // other id is looked up as a json_value type 13 name with its department appended.
                if ("U".Equals(dr["to_type"].ToString()))
                {
                    if ("1000000000".Equals(dr["to_id"].ToString()))
                    {
                        strToName = _stringLocalizer["EMAILTOALLUSERS"].Value;
                    }
                    else
                    {
                        string strSql2 = "select json_value_field from json_value where json_value_type_id=13 and json_value_status=0 and json_value_id=" + dr["to_id"].ToString();
                        object objWork = DbHelperSQL.SQLHelper.GetScalar(strSql2);
                        var strUserName = Common.SetNullToEmpty(objWork);

                        // When the name equals the localized system notice account and the
                        // viewer's login is not the localized maintenance account, strToName stays
                        // empty.
                        var hrPersonInfo = Person.getObject(this.HttpContext);

                        // 页面隐藏内部通知系统账号,邮件功能员工都还可以看到
                        if (strUserName != _stringLocalizer["系统内部通知账号"].Value || hrPersonInfo.UserLoginName == _stringLocalizer["开发维护账号"].Value)
                            strToName = formatUserNameWithDeptName(strUserName.Trim(), Common.SetNullToEmpty(dr["to_deptname"]));
                    }
                }
                // Recipient type R is a role: 1000000010 shows the all-roles label, other ids come
                // from json_value type 18 without a department.
                if ("R".Equals(dr["to_type"].ToString()))
                {
                    if ("1000000010".Equals(dr["to_id"].ToString()))
                    {
                        strToName = _stringLocalizer["EMAILTOALLROLES"].Value;
                    }
                    else
                    {
                        string strSql3 = "select json_value_field from json_value where json_value_type_id=18 and json_value_status=0 and json_value_id=" + dr["to_id"].ToString();
                        object objWork2 = DbHelperSQL.SQLHelper.GetScalar(strSql3);
                        strToName = Common.SetNullToEmpty(objWork2);
                    }
                }
                strFromName = "";
                // Senders of type U follow the same rules, except that from_id 1000000010 maps to
                // the all-roles sender label.
                if ("U".Equals(dr["from_type"].ToString()))
                {
                    if ("1000000010".Equals(dr["from_id"].ToString()))
                    {
                        strFromName = _stringLocalizer["EMAILFROMALLROLES"].Value;
                    }
                    else
                    {
                        string strSql4 = "select json_value_field from json_value where json_value_type_id=13 and json_value_status=0 and json_value_id=" + dr["from_id"].ToString();
                        object objWork3 = DbHelperSQL.SQLHelper.GetScalar(strSql4);
                        var strUserName = Common.SetNullToEmpty(objWork3);

                        var hrPersonInfo = Person.getObject(this.HttpContext);

                        // 页面隐藏内部通知系统账号,邮件功能员工都还可以看到
                        if (strUserName != _stringLocalizer["系统内部通知账号"].Value || hrPersonInfo.UserLoginName == _stringLocalizer["开发维护账号"].Value)
                            strFromName = formatUserNameWithDeptName(strUserName.Trim(), Common.SetNullToEmpty(dr["from_deptname"]));
                    }
                }
                strTitle = Common.SetNullToEmpty(dr["subject"]);
                strEmailContent = Common.SetNullToEmpty(dr["content"]);
                strSubject = Common.SetNullToEmpty(dr["subject"]);
                // A NULL or empty send_time stays empty instead of being formatted.
                strSendTime = Common.SetNullToEmpty(dr["send_time"]).Equals("") ? "" : Common.SetDateTimeToString(dr["send_time"]);
                string attachment = Common.SetNullToEmpty(dr["attachment"]);
                // attachment "0" means no files; any other value is the work_id of live sys_file
                // rows, each turned into a link with an encoded name, in id order.
                if ("0".Equals(attachment))
                {
                    strAttachment = "";
                }
                else
                {
                    string strSql5 = "select id,file_name from sys_file where deleted=0 and status=0 and work_type=1 and work_id=" + attachment + " order by id";
                    System.Data.DataSet dstWork2 = DbHelperSQL.SQLHelper.Query(strSql5);
                    if (dstWork2.Tables[0].Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow dataRow in dstWork2.Tables[0].Rows)
                        {
                            if (Common.SetObjToInt(dataRow["id"]) != 0L)
                            {
                                strAttachment = strAttachment + "<a target='_blank' href='/file/download?id=" + Common.SetObjToInt(dataRow["id"]) + "&mo=2'>" + System.Net.WebUtility.HtmlEncode(Common.SetNullToEmpty(dataRow["file_name"])) + "</a><br>";
                            }
                        }
                    }
                }
                // Only mail addressed to the user's own id is marked read, never the row addressed
                // to 1000000000, which this page shows as mail to all users; a row already at "0"
                // is left alone, so readtime keeps its first value.
                long longToId = Common.SetObjToInt(dr["to_id"]);
                if (longToId.Equals(Person.getPersonId(this.HttpContext)))
                {
                    strReadFlag = Common.SetNullToEmpty(dr["readflag"]);
                    if (!longToId.Equals(1000000000L))
                    {
                        if (!strReadFlag.Equals("0"))
                        {
                            // 将邮件设置为已读
                            SQLHelper.ExecuteSqlTran("update sys_email_inbox set readflag='0',readtime=getdate() where id=" + intEmailId);
                        }
                    }
                }
            }
            // Previous is the largest inbox id below this one and next the smallest above it, both
            // limited to the user's mail; these run even when no row was found.
            strSql = "select max(id) from sys_email_inbox where id<" + intEmailId + " and to_id=@to_id";
            object objEmailId = SQLHelper.GetScalar(strSql, toIdParameter);
            // Output has the form 【 previous link &nbsp;|&nbsp; next link &nbsp;】, with either
            // link left out at the ends of the inbox.
            strBeforeNext = "【";
            if (!Common.SetNullToEmpty(objEmailId).Equals(""))
            {
                strBeforeNext = strBeforeNext + "<a href='/office/email/read?id=" + objEmailId + "'>" + _stringLocalizer["邮件-内部信息列表查看上一封"].Value + "</a>&nbsp;";     // 上一封
            }
            strBeforeNext = strBeforeNext + "|&nbsp;";
            strSql = "select min(id) from sys_email_inbox where id>" + intEmailId + " and to_id=@to_id";
            objEmailId = SQLHelper.GetScalar(strSql, toIdParameter);
            if (!Common.SetNullToEmpty(objEmailId).Equals(""))
            {
                strBeforeNext = strBeforeNext + "<a href='/office/email/read?id=" + objEmailId + "'>" + _stringLocalizer["邮件-内部信息列表查看下一封"].Value + "</a>"; // 下一封
            }
            strBeforeNext = strBeforeNext + "&nbsp;】";
        }

        /// <summary>
        /// Appends the department in parentheses unless it is NA or na: ("X", "Sales") gives
        /// X(Sales), ("X", "NA") gives X, and an empty department gives X().
        /// </summary>
        public string formatUserNameWithDeptName(string userName, string deptName)
        {
            if (deptName == "NA" || deptName == "na")
                deptName = "";
            else
                deptName = "(" +deptName+ ")";

            return userName + deptName;
        }
    }
}
