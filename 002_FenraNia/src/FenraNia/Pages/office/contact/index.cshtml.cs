/*
 * Serves the contact book through JSON handlers that list contacts and groups and add, change or
 * soft-delete them. Each handler first picks an owner id, 1000000000 for public rows or the
 * signed-in user's id for private ones, and filters or writes by it, while IsOwnRow limits updates
 * and deletes to the user's rows and public rows. Contacts join groups through
 * DOM_CONTACT_RELATION rows, group id -1 selects ungrouped contacts in the lists, and
 * DOM_CONTACT.group_cnt is kept in step with those rows. Paired writes go to
 * ExecuteSqlStringListTran together, and replies carry status 0 with ok or status 1 with a
 * localized message.
 */
using System.Collections.Generic;
using Brasator.FenraNia.Base;
using DbHelperSQL;
using System.Data.SqlTypes;
using Brasator.FenraNia.Office;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using Brasator.FenraNia.Resources;

namespace FenraNia.Pages.office.contact
{
    /// <summary>
    /// Antiforgery validation applies to the POST handlers only, since ASP.NET Core skips it for
    /// GET requests, so the OnGetSelect handlers need no token.
    /// </summary>
    [ValidateAntiForgeryToken]
    [Authorize]
    public class indexModel : PageModel
    {
        /// <summary>
        /// _localization supplies the client date format; _stringLocalizer supplies the error texts
        /// returned in the JSON replies.
        /// </summary>
        private readonly CommonLocalizationService _localization;
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        public indexModel(CommonLocalizationService localization, IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
            _localization = localization;
        }
        /// <summary>
        /// These fields bind on POST only, because BindProperty lacks SupportsGet; the GET handlers
        /// read Request.Query directly instead.
        /// </summary>
        [BindProperty]
        public long intContactId { get; set; } = 0L;
        /// <summary>
        /// intGroupId is the group a contact or group form was opened from: UpdateContact moves the
        /// relation away from it, and UpdateGroup edits that group.
        /// </summary>
        [BindProperty]
        public int intGroupId { get; set; } = 0;
        [BindProperty]
        public string strGroupName { get; set; } = "";
        [BindProperty]
        public string strContactName { get; set; } = "";
        [BindProperty]
        public List<SelectListItem> listContactGroupId { get; set; } = new();
        /// <summary>
        /// intContactGroupId is the target group picked in the contact form, used by AddContact and
        /// as the new group in UpdateContact.
        /// </summary>
        [BindProperty]
        public int intContactGroupId { get; set; } = 0;
        [BindProperty]
        public int intSex { get; set; } = 0;
        [BindProperty]
        public string strBirthday { get; set; } = "";
        /// <summary>
        /// Company and department arrive as names and are turned into ids by looking them up in
        /// DEPARTMENT when a contact is saved.
        /// </summary>
        [BindProperty]
        public string strCompanyName { get; set; } = "";
        [BindProperty]
        public string strJobTitle { get; set; } = "";
        [BindProperty]
        public string strDepartment { get; set; } = "";
        [BindProperty]
        public string strMobilePhone { get; set; } = "";
        [BindProperty]
        public string strLandline { get; set; } = "";
        [BindProperty]
        public string strEmail { get; set; } = "";
        [BindProperty]
        public string strAddress { get; set; } = "";
        [BindProperty]
        public string strNotes { get; set; } = "";

        public void OnGet()
        {

        }

        /// <summary>
        /// Exposes the Moment short date pattern of the client display format from the localization
        /// service to the view.
        /// </summary>
        public string MomentShortDatePattern()
        {
            return _localization.GetClientDisplayFormat().MomentShortDatePattern;
        }

        /// <summary>
        /// Returns one page of contacts from the public book or the user's own book, filtered by
        /// group, name keyword and a birthday range. group_id must parse as a non-zero int and
        /// is_public as true or false; otherwise a status 1 reply is returned before any query
        /// runs.
        /// </summary>
        public ActionResult OnGetSelectContact()
        {

            if (!int.TryParse(Request.Query["group_id"], out int intGroupId) || intGroupId == 0)
            {
                return new JsonResult(new
                {
                    status = 1,
                    message = _stringLocalizer["群组参数错误"].Value
                });
            }

            if (!bool.TryParse(Request.Query["is_public"], out bool isPublic))
            {
                return new JsonResult(new
                {
                    status = 1,
                    message = _stringLocalizer["公共属性错误"].Value
                });
            }

            string strKeyId = "";
            string strStartDate = "";
            string strEndDate = "";
            string strStartDay = null;
            string strEndDay = null;

            // 获取请求参数

            strKeyId = Common.SetNullToEmpty(Request.Query["key_id"]);
            strStartDate = Common.SetNullToEmpty(Request.Query["start_date"]);
            strEndDate = Common.SetNullToEmpty(Request.Query["end_date"]);
            // start_date is read by position as MM?dd?yyyy: characters 6-9 give the year, 0-1 the
            // month and 3-4 the day, rebuilt as yyyy-MM-dd, and anything past the tenth character
            // is ignored. A result that is not a real date, such as month 13, sets the bound back
            // to null so no lower birthday filter is added; strings shorter than 10 characters add
            // none either.
            if (strStartDate.Length >= 10)
            {

                strStartDay = strStartDate.Substring(6, 4) + "-" + strStartDate.Substring(0, 2) + "-" + strStartDate.Substring(3, 2);
                if (!DateTime.TryParseExact(strStartDay, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _))
                    strStartDay = null;
            }
            // end_date follows the same rebuild and validation for the upper birthday bound.
            if (strEndDate.Length >= 10)
            {

                strEndDay = strEndDate.Substring(6, 4) + "-" + strEndDate.Substring(0, 2) + "-" + strEndDate.Substring(3, 2);
                if (!DateTime.TryParseExact(strEndDay, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _))
                    strEndDay = null;
            }

            // Owner id: 1000000000 when is_public is true, otherwise the user's id; it stays 0
            // when the book is private and no user id is available.
            var hrPersonInfo = Person.getObject(HttpContext);
            long longPersonId = 0;
            if (isPublic)
                longPersonId = 1000000000L;
            if (!isPublic && hrPersonInfo != null)
                if (hrPersonInfo.UserId != null)
                    longPersonId = (long)hrPersonInfo.UserId;
            


            // 构造 SQL

            List<string> sqlWhere = new()
            {
                "a.status=0",
                "a.public=" + (isPublic == true ? "1" : "0"),
                "a.person_id=" + longPersonId
            };

            // Group -1 selects contacts with group_cnt 0 and no active relation to any group other
            // than -1; any other id needs a non-zero group_cnt and an active relation to that
            // group. intGroupId is an already parsed int, so only its number enters the SQL text.
            if (intGroupId == -1)
            {
                sqlWhere.Add("a.group_cnt = 0");
                sqlWhere.Add("a.id NOT IN (SELECT contact_id FROM DOM_CONTACT_RELATION b WHERE a.id = b.contact_id AND b.group_id <> -1 AND b.status = 0)");
            }
            else
            {
                sqlWhere.Add("a.group_cnt <> 0");
                sqlWhere.Add("a.id IN (SELECT contact_id FROM DOM_CONTACT_RELATION b WHERE a.id = b.contact_id AND b.group_id ="
                    + intGroupId + " AND b.status = 0)");
            }            

            // The keyword goes through DbExpression.DbEncodeSqlString and is matched anywhere in
            // the name as a Unicode LIKE pattern.
            if (!strKeyId.Equals(""))
            {
                sqlWhere.Add($"a.name like {"N'%" + DbExpression.DbEncodeSqlString(strKeyId) + "%'"}");
            }

            // Only bounds that passed TryParseExact reach the SQL, and both ends of the birthday
            // range are inclusive.
            if (strStartDay != null)
            {
                sqlWhere.Add("a.birthday >= '" + strStartDay + "'");
            }

            if (strEndDay != null)
            {
                sqlWhere.Add("a.birthday <= '" + strEndDay + "'");
            }


            string strSql =
                "SELECT a.* FROM DOM_CONTACT a " +
                "WHERE " + string.Join(" AND ", sqlWhere) + " ORDER BY a.id AS $table";


            int total;
            object result;
            // page_num and page_size are required; int.Parse throws when either is missing or not
            // a whole number.
            int page_num = int.Parse(Request.Query["page_num"]);
            int page_size = int.Parse(Request.Query["page_size"]); 

            // Page 1 is read through ExecuteDataTableWithPage with offset 0 and later pages
            // through List with the page number; both paths send the total match count in params1.
            if (page_num == 1) {
                total = (int)SQLHelper.GetScalar("SELECT COUNT(0) FROM (" + strSql + ") T");
                result = SQLHelper.ExecuteDataTableWithPage(strSql, page_size, 0);

                return new JsonResult(new
                {
                    status = 0,
                    message = "ok",
                    params1 = total,
                    data = result
                });
            }
            
            total = (int)SQLHelper.GetScalar("SELECT COUNT(0) FROM (" + strSql + ") T");
           
            result = SQLHelper.List(strSql,page_num,page_size);

            return new JsonResult(new
            {
                status = 0,
                message = "ok",
                params1 = total,
                data = result
            });

        }


        /// <summary>
        /// Adds a contact to the user's book or the public one and links it to intContactGroupId.
        /// is_public comes from the form text and must parse as a bool; the contact INSERT and the
        /// relation INSERT are queued in that order and passed to ExecuteSqlStringListTran as one
        /// batch.
        /// </summary>
        public ActionResult OnPostAddContact()
        {


            if (!bool.TryParse(Request.Form["is_public"], out bool isPublic))
            {
                return new JsonResult(new
                {
                    status = 1,
                    message = _stringLocalizer["公共属性错误"].Value
                });
            }

            long? intCompanyId = 0L;
            long? intDepartmentId = 0L;

            // 先获取公司和部门的 ID（如果没有填公司部门就跳过）
            if (!Common.SetNullToEmpty(strCompanyName).Equals(""))
            {
                intCompanyId = Common.SetObjToLong(SQLHelper.GetScalar("SELECT MIN(company_id) FROM DEPARTMENT WHERE name=@name;",
                    Common.SetSqlParametersShort("@name", strCompanyName)));
            }
            if (!Common.SetNullToEmpty(strDepartment).Equals(""))
            {
                intDepartmentId = Common.SetObjToLong(SQLHelper.GetScalar("SELECT MIN(id) FROM DEPARTMENT WHERE name=@name;",
                    Common.SetSqlParametersShort("@name", strDepartment)));
            }

            // Same owner rule as in OnGetSelectContact: 1000000000 for public, the user's id for
            // private, 0 when no user id exists.
            var hrPersonInfo = Person.getObject(HttpContext);
            long longPersonId = 0;
            if (isPublic) 
                longPersonId = 1000000000L;
            if (!isPublic && hrPersonInfo !=null)
                if(hrPersonInfo.UserId != null)                  
                    longPersonId = (long)hrPersonInfo.UserId;

            // 一起开启事务，确保联系人 + 分组关系 一致性
            var paramsList = new List<(string sql, System.Data.SqlClient.SqlParameter[] ps)>();

            // 第一条：新增联系人
            string addContactSql = "INSERT INTO DOM_CONTACT(public,person_id,group_cnt,name,sex,birthday,company_id,department_id,job_title,mobile_phone,landline,email,address,notes,update_flag,last_modified,status,create_time,version) VALUES(@public,@person_id,@group_cnt,@name,@sex,@birthday,@company_id,@department_id,@job_title,@mobile_phone,@landline,@email,@address,@notes,@update_flag,@last_modified,@status,@create_time,@version);";
            // group_cnt starts at 1 because the new contact sits in exactly one group; status 0
            // makes it visible to the list queries, which only read status 0 rows.
            paramsList.Add((addContactSql,
                Common.SetSqlParametersShort(
                    "@public", (isPublic == true ? 1 : 0),
                    "@person_id", longPersonId,
                    "@group_cnt", 1,
                    "@name", strContactName,
                    "@sex", intSex,
                    "@birthday", Common.SetStringToDateTime(strBirthday),
                    "@company_id", intCompanyId,
                    "@department_id", intDepartmentId,
                    "@job_title", strJobTitle,
                    "@mobile_phone", strMobilePhone,
                    "@landline", strLandline,
                    "@email", strEmail,
                    "@address", strAddress,
                    "@notes", strNotes,
                    "@update_flag", 1,
                    "@last_modified", DateTime.Now,
                    "@status", 0,
                    "@create_time", DateTime.Now,
                    "@version", 1
                )
            ));

            // 第二条：建立“联系人-分组”关系
            string addMemberShipSql = "INSERT INTO DOM_CONTACT_RELATION(person_id,contact_id,group_id,update_flag,last_modified,status,create_time,version) VALUES (@person_id,current_IDENT,@group_id, @update_flag, @last_modified, @status, @create_time, @version)";
            // The relation row is tied to the same owner id as the contact and to the group chosen
            // in the form.
            paramsList.Add((addMemberShipSql,
                Common.SetSqlParametersShort(
                    "person_id", longPersonId,
                    "group_id", intContactGroupId,
                    "update_flag", 1,
                    "last_modified", DateTime.Now,
                    "status", 0,
                    "create_time", DateTime.Now,
                    "version", 1
                )
            ));

            // 一起提交事务
            SQLHelper.ExecuteSqlStringListTran(paramsList);

            return new JsonResult(new
            {
                status = 0,
                message = "ok"
            });
        }

        /// <summary>
        /// Saves edited contact fields and moves its group link from intGroupId to
        /// intContactGroupId. The contact id must be non-zero and pass IsOwnRow; the relation
        /// UPDATE only touches an active relation to the old group, so if none exists no relation
        /// changes while the contact fields still save.
        /// </summary>
        public ActionResult OnPostUpdateContact()
        {

            if (intContactId == 0 || !IsOwnRow("DOM_CONTACT", intContactId))
            {
                return new JsonResult(new
                {
                    status = 1,
                    message = _stringLocalizer["联系人参数错误"].Value
                });
            }

            // intGroupId is the old group that locates the relation to move; zero is refused.
            if (intGroupId == 0)
            {
                return new JsonResult(new
                {
                    status = 1,
                    message = _stringLocalizer["群组参数错误"].Value
                });
            }

            if (!bool.TryParse(Request.Form["is_public"], out bool isPublic))
            {
                return new JsonResult(new
                {
                    status = 1,
                    message = _stringLocalizer["公共属性错误"].Value
                });
            }

            // Company and department ids are found by name exactly as in OnPostAddContact.
            long? intCompanyId = 0L;
            long? intDepartmentId = 0L;

            // 先获取公司和部门的 ID
            if (!Common.SetNullToEmpty(strCompanyName).Equals(""))
            {
                intCompanyId = Common.SetObjToLong(SQLHelper.GetScalar("SELECT MIN(company_id) FROM DEPARTMENT WHERE name=@name;",
                    Common.SetSqlParametersShort("@name", strCompanyName)));
            }
            if (!Common.SetNullToEmpty(strDepartment).Equals(""))
            {
                intDepartmentId = Common.SetObjToLong(SQLHelper.GetScalar("SELECT MIN(id) FROM DEPARTMENT WHERE name=@name;",
                    Common.SetSqlParametersShort("@name", strDepartment)));
            }
            // 一起开启事务，确保联系人 + 分组关系 一致性
            var paramsList = new List<(string sql, System.Data.SqlClient.SqlParameter[] ps)>();

            // 第一条：更新联系人
            string updateContactSql = "UPDATE DOM_CONTACT SET public=@public,name=@name,sex=@sex,birthday=@birthday,company_id=@company_id,department_id=@department_id,job_title=@job_title,mobile_phone=@mobile_phone,landline=@landline,email=@email,address=@address,notes=@notes,update_flag=@update_flag,last_modified=@last_modified,create_time=@create_time WHERE id=@id;";
            // public is rewritten but person_id is not, so the row keeps the owner it was created
            // with.
            paramsList.Add((updateContactSql,
                Common.SetSqlParametersShort(
                    "@public", (isPublic == true ? 1 : 0),                    
                    "@name", strContactName,
                    "@sex", intSex,
                    "@birthday", Common.SetStringToDateTime(strBirthday),
                    "@company_id", intCompanyId,
                    "@department_id", intDepartmentId,
                    "@job_title", strJobTitle,
                    "@mobile_phone", strMobilePhone,
                    "@landline", strLandline,
                    "@email", strEmail,
                    "@address", strAddress,
                    "@notes", strNotes,
                    "@update_flag", 1,
                    "@last_modified", DateTime.Now,
                    "@create_time", DateTime.Now,
                    "@id", intContactId
                )
            ));

            // 第二条：更新“联系人-分组”关系
            string updateMemberShipSql = "UPDATE DOM_CONTACT_RELATION SET group_id=@group_id,update_flag=@update_flag,last_modified=@last_modified,create_time=@create_time WHERE contact_id=@contact_id AND group_id=@old_group_id AND status=0;";
            paramsList.Add((updateMemberShipSql,
                Common.SetSqlParametersShort(
                    "@group_id", intContactGroupId,
                    "@update_flag", 1,
                    "@last_modified", DateTime.Now,
                    "@create_time", DateTime.Now,
                    "@contact_id", intContactId,
                    "@old_group_id", intGroupId
                )
            ));

            // 一起提交事务
            SQLHelper.ExecuteSqlStringListTran(paramsList);

            return new JsonResult(new
            {
                status = 0,
                message = "ok"
            });

        }

        /// <summary>
        /// Soft-deletes a contact from every group or from one group. contact_id and group_id come
        /// from the query string, not the bound form fields, and the contact must pass IsOwnRow.
        /// </summary>
        public ActionResult OnPostDeleteContact()
        {

            if (!int.TryParse(Request.Query["contact_id"], out int intContactId) || intContactId == 0 || !IsOwnRow("DOM_CONTACT", intContactId))
            {
                return new JsonResult(new
                {
                    status = 1,
                    message = _stringLocalizer["联系人参数错误"].Value
                });
            }

            if (!int.TryParse(Request.Query["group_id"], out int intGroupId) || intGroupId == 0)
            {
                return new JsonResult(new
                {
                    status = 1,
                    message = _stringLocalizer["群组参数错误"].Value
                });
            }

            string strSql;

            if (intGroupId == -1)   // 当分组参数为 -1 时删除任意群组里的联系人（包括没有分组的联系人）
            {

                // 一起开启事务，确保联系人 + 分组关系 一致性
                var paramsList = new List<(string sql, System.Data.SqlClient.SqlParameter[] ps)>();

                // 第一条：删除联系人
                string updateContactSql = "UPDATE DOM_CONTACT SET status=-1" + "," +
                    "update_flag=@update_flag,last_modified=GETDATE() WHERE id=@id";
                // The contact and all of its relations get status -1 in one batch, so every list,
                // which reads only status 0, drops the contact at once.
                paramsList.Add((updateContactSql,
                    Common.SetSqlParametersShort(
                        "@update_flag", 1,
                        "@id", intContactId
                    )
                ));

                // 第二条：删除联系人与分组的关系
                string updateMemberShipSql = "UPDATE DOM_CONTACT_RELATION SET status=-1" + "," +
                    "update_flag=@update_flag,last_modified=GETDATE() WHERE contact_id=@contact_id";
                paramsList.Add((updateMemberShipSql,
                    Common.SetSqlParametersShort(
                        "@update_flag", 1,
                        "@contact_id", intContactId
                    )
                ));

                // 一起提交事务
                SQLHelper.ExecuteSqlStringListTran(paramsList);

            }
            else    // 其他分组参数时仅删除指定群组里的联系人
            {
                // Only the relation to this group is marked; it runs before the count below so
                // that count no longer includes it.
                strSql = "UPDATE DOM_CONTACT_RELATION SET status=-1" + "," +
                    "update_flag=@update_flag,last_modified=GETDATE() WHERE contact_id=@contact_id AND group_id=@group_id";

                SQLHelper.ExecuteSqlByTime(strSql,
                    Common.SetSqlParametersShort(
                        "@update_flag", 1,
                        "@contact_id", intContactId,
                        "@group_id", intGroupId
                    )
                );

                // 先检查联系人是否还在任意一个分组里（未分组关系不算），是则联系人分组总数改为 -1，表示在多个分组中，并插入未分组关系，否则删除联系人

                int intTemp = (int)SQLHelper.GetScalar("SELECT COUNT(0) FROM DOM_CONTACT_RELATION WHERE contact_id=@id AND group_id <> -1 AND status=0",
                    Common.SetSqlParametersShort("@id", intContactId));

                // intTemp counts active relations to real groups left after the removal. A contact
                // in groups 5 and 7 removed from 5 leaves 1, so group_cnt becomes -1 and a -1
                // relation is added; a contact only in group 5 leaves 0, so the contact row itself
                // is marked deleted.
                if (intTemp > 0)    // 当联系人在任意一个分组里时
                {
                    // 一起开启事务，确保联系人 + 分组关系 一致性
                    var paramsList = new List<(string sql, System.Data.SqlClient.SqlParameter[] ps)>();

                    // 第一条：更新联系人分组数
                    string updateContactSql = "UPDATE DOM_CONTACT SET group_cnt=-1," +
                        "update_flag=@update_flag,last_modified=GETDATE() WHERE id=@id";
                    paramsList.Add((updateContactSql,
                        Common.SetSqlParametersShort(
                            "@update_flag", 1,
                            "@id", intContactId
                        )
                    ));

                    // 第二条：插入新关系
                    string addMemberShipSql = "INSERT INTO DOM_CONTACT_RELATION(person_id,contact_id,group_id,update_flag,last_modified,status,create_time,version) VALUES (@person_id,@contact_id,@group_id, @update_flag, GETDATE(), @status, GETDATE(), @version);";
                    // person_id of the added relation is the signed-in user's id from
                    // Person.getPersonId, for public and private contacts alike.
                    paramsList.Add((addMemberShipSql,
                        Common.SetSqlParametersShort(
                            "person_id", Person.getPersonId(HttpContext),
                            "contact_id", intContactId,
                            "group_id", -1,
                            "update_flag", 1,
                            "last_modified", DateTime.Now,
                            "status", 0,
                            "create_time", DateTime.Now,
                            "version", 1
                        )
                    ));

                    // 一起提交事务
                    SQLHelper.ExecuteSqlStringListTran(paramsList);
                }
                else
                {
                    // No real group is left, so only the contact row is marked with status -1.
                    strSql = "UPDATE DOM_CONTACT SET status=-1" + "," +
                    "update_flag=@update_flag,last_modified=GETDATE() WHERE id=@id";
                    SQLHelper.ExecuteSqlByTime(strSql,
                        Common.SetSqlParametersShort(
                            "@update_flag", 1,
                            "@id", intContactId
                        )
                    );
                }

            }
            return new JsonResult(new
            {
                status = 0,
                message = "ok"
            });
        }
       
        /// <summary>
        /// Creates a group in the public book or the user's own, chosen by is_public from the form;
        /// name and notes come from the bound strGroupName and strNotes.
        /// </summary>
        public ActionResult OnPostAddGroup()
        {

            if (!bool.TryParse(Request.Form["is_public"], out bool isPublic))
            {
                return new JsonResult(new
                {
                    status = 1,
                    message = _stringLocalizer["公共属性错误"].Value
                });
            }

            // Same owner rule as the other handlers: 1000000000 for public, the user's id for
            // private.
            var hrPersonInfo = Person.getObject(HttpContext);
            long longPersonId = 0;

            if (isPublic)
                longPersonId = 1000000000L;
            if (!isPublic && hrPersonInfo != null)
                if (hrPersonInfo.UserId != null)
                    longPersonId = (long)hrPersonInfo.UserId;

            string strSql = "INSERT INTO DOM_CONTACT_GROUP(person_id,public,name,notes,update_flag,last_modified,status,create_time,version) VALUES(@person_id,@is_public,@name,@notes,@update_flag,GETDATE(),@status,GETDATE(),@version)";

            SQLHelper.ExecuteSqlByTime(strSql,
                Common.SetSqlParametersShort(
                    "@person_id", longPersonId,
                    "@is_public", (isPublic == true ? 1 : 0),
                    "@name", strGroupName,
                    "@notes", strNotes,
                    "@update_flag", 1,
                    "@status", 0,
                    "@version", 1
                )
            );

            return new JsonResult(new
            {
                status = 0,
                message = "ok"
            });
        }

        /// <summary>
        /// Renames a group or edits its notes; intGroupId must be positive and pass IsOwnRow, so 0
        /// and -1 are refused.
        /// </summary>
        public ActionResult OnPostUpdateGroup()
        {
            if (intGroupId <= 0 || !IsOwnRow("DOM_CONTACT_GROUP", intGroupId))
            {
                return new JsonResult(new
                {
                    status = 1,
                    message = _stringLocalizer["群组参数错误"].Value
                });
            }

            // Only name, notes and the change markers are written; the group keeps its owner and
            // public flag.
            string strSql = "UPDATE DOM_CONTACT_GROUP SET name=@name,notes=@notes,update_flag=@update_flag,last_modified=GETDATE() WHERE id=@id";

            SQLHelper.ExecuteSqlByTime(strSql,
                Common.SetSqlParametersShort(
                    "@name", strGroupName,
                    "@notes", strNotes,
                    "@update_flag", 1,
                    "@id", intGroupId
                )
            );

            return new JsonResult(new
            {
                status = 0,
                message = "ok"
            });

        }

        /// <summary>
        /// Deletes a group and then resets each member contact. The group row gets status -1, its
        /// active relations are deleted outright, and each member's group_cnt is set from how many
        /// real groups it still has.
        /// </summary>
        public ActionResult OnPostDeleteGroup()
        {
            if (!int.TryParse(Request.Query["group_id"], out int intGroupId) || intGroupId == 0 || !IsOwnRow("DOM_CONTACT_GROUP", intGroupId))
            {
                return new JsonResult(new
                {
                    status = 1,
                    message = _stringLocalizer["群组参数错误"].Value
                });
            }

            string strSql;

            // 先删除群组

            strSql = "UPDATE DOM_CONTACT_GROUP SET status=-1" + "," + "update_flag=@update_flag,last_modified=GETDATE() WHERE id=@id";

            SQLHelper.ExecuteSqlByTime(strSql,
                Common.SetSqlParametersShort(
                    "@update_flag", 1,
                    "@id", intGroupId
                )
            );

            // 再删除群组与联系人的关系并更新联系人的分组数

            strSql = "SELECT contact_id FROM DOM_CONTACT_RELATION WHERE group_id=@group_id AND status=0";
            // Member ids are read before the DELETE below, since that DELETE removes the rows this
            // query finds.
            System.Data.DataSet dstTemp = SQLHelper.Query(strSql, Common.SetSqlParametersShort("@group_id", intGroupId));

            if (dstTemp.Tables[0].Rows.Count > 0)   // 当群组里存在联系人时
            {
                // Relations are removed rather than marked -1, so the per-contact counts below
                // already exclude this group.
                strSql = "DELETE FROM DOM_CONTACT_RELATION WHERE group_id=@group_id AND status=0";
                SQLHelper.ExecuteSqlWithParams(strSql, Common.SetSqlParametersShort("@group_id", intGroupId));

                foreach (System.Data.DataRow dtrTemp in dstTemp.Tables[0].Rows)
                {
                    strSql = "SELECT COUNT(0) FROM DOM_CONTACT_RELATION WHERE contact_id=@id AND group_id <> -1 AND status=0";
                    // Counts the contact's remaining active relations to groups other than -1.
                    int intTemp = (int)SQLHelper.GetScalar(strSql, Common.SetSqlParametersShort("@id", dtrTemp["contact_id"]));

                    if (intTemp <= 0)  // 在联系人账号删除当前的分组后，连一个分组都没有
                    {
                        // dstTemp is reused here, but foreach has already taken the first query's
                        // row collection, so the loop still walks the original members. The STATUS
                        // lookup below finds the status column because DataRow column names match
                        // without regard to case.
                        strSql = "SELECT status FROM DOM_CONTACT WHERE id=" + dtrTemp["contact_id"];
                        dstTemp = SQLHelper.Query(strSql);

                        if ((int)dstTemp.Tables[0].Rows[0]["STATUS"] == 0) // 当联系人账号有效时
                        {
                            // A live contact with no group left gets group_cnt 0, which is what
                            // the group -1 list filter needs.
                            strSql = "UPDATE DOM_CONTACT SET group_cnt=0,update_flag=@update_flag,last_modified=GETDATE() WHERE id=@id";

                            SQLHelper.ExecuteSqlByTime(strSql,
                                Common.SetSqlParametersShort(
                                    "@update_flag", 1,
                                    "@id", dtrTemp["contact_id"]
                                )
                            );
                        }
                        else // 当联系人账号删除时
                        {
                            // 一起开启事务，确保联系人 + 分组关系 一致性
                            var paramsList = new List<(string sql, System.Data.SqlClient.SqlParameter[] ps)>();

                            // 第一条：更新联系人
                            string updateContactSql = "UPDATE DOM_CONTACT SET group_cnt=0," +
                                "update_flag=@update_flag,last_modified=GETDATE() WHERE id=@id";
                            // A deleted contact gets group_cnt 0 and an active relation to group
                            // -1, both in one batch.
                            paramsList.Add((updateContactSql,
                                Common.SetSqlParametersShort(
                                    "@update_flag", 1,
                                    "@id", dtrTemp["contact_id"]
                                )
                            ));

                            // 第二条：插入新分组关系
                            string insertMemberShipSql = "INSERT INTO DOM_CONTACT_RELATION(person_id,contact_id,group_id,update_flag,last_modified,status,create_time,version) VALUES (@person_id,@contact_id,@group_id, @update_flag, GETDATE(), @status, GETDATE(), @version);";
                            paramsList.Add((insertMemberShipSql,
                                Common.SetSqlParametersShort(
                                    "@person_id", Person.getPersonId(HttpContext),
                                    "@contact_id", dtrTemp["contact_id"],
                                    "@group_id", -1,
                                    "@update_flag", 1,
                                    "@status", 0,
                                    "@version", 1
                                )
                            ));

                            // 一起提交事务
                            SQLHelper.ExecuteSqlStringListTran(paramsList);

                        }
                    }
                    else
                    {
                        // 在联系人账号删除当前的分组后，还至少有一个分组，联系人分组总数就改为 -1，表示在多个分组中
                        strSql = "UPDATE DOM_CONTACT SET group_cnt=-1,update_flag=@update_flag,last_modified=GETDATE() WHERE id=@id";

                        SQLHelper.ExecuteSqlByTime(strSql,
                            Common.SetSqlParametersShort(
                                "@update_flag", 1,
                                "@id", dtrTemp["contact_id"]
                            )
                        );
                    }

                } // foreach 循环
            }

            return new JsonResult(new
            {
                status = 0,
                message = "ok"
            });
        }

        /// <summary>
        /// Lists groups of the public book or the user's own book, optionally by name keyword, one
        /// page at a time. Only page 1 reports a count in params1; later pages send 0.
        /// </summary>
        public ActionResult OnGetSelectGroupTag()
        {

            // 获取请求参数

            if (!bool.TryParse(Request.Query["is_public"], out bool is_public))
            {
                return new JsonResult(new
                {
                    status = 1,
                    message = _stringLocalizer["公共属性错误"].Value
                });
            }

            // Same owner rule as the other handlers: 1000000000 for public, the user's id for
            // private.
            var hrPersonInfo = Person.getObject(HttpContext);
            long longPersonId = 0;

            if(is_public)
                longPersonId = 1000000000L;
            if (!is_public && hrPersonInfo != null)
                if (hrPersonInfo.UserId != null)
                    longPersonId = (long)hrPersonInfo.UserId;

            // Paging values stay text here; Int32.Parse below throws if page_size, or on later
            // pages page_num, is not a whole number, and an empty page_num takes the later-page
            // path.
            string keyId = Common.SetNullToEmpty(Request.Query["key_id"]);
            string pageNum = Common.SetNullToEmpty(Request.Query["page_num"]);
            string pageSize = Common.SetNullToEmpty(Request.Query["page_size"]);

            // 构造 SQL

            string strSql = "SELECT a.* FROM DOM_CONTACT_GROUP a WHERE a.status=0 AND a.public="
                + (is_public == true ? "1" : "0") + " AND a.person_id=" + longPersonId
                + (keyId.Equals("") ? "" : (" AND a.name like " + "N'%" + DbExpression.DbEncodeSqlString(keyId) + "%'"))
                + " ORDER BY a.id";

            int total;
            object result;

            // Page 1 is matched as the exact text "1", so "01" takes the List path and returns a
            // zero total.
            if (pageNum.Equals("1"))
            {
                total = (int)SQLHelper.GetScalar("SELECT COUNT(0) FROM (" + strSql + ") T");
                result = SQLHelper.ExecuteDataTableWithPage(strSql, Int32.Parse(pageSize), 0);
            }
            else
            {
                total = 0;
                result = SQLHelper.List(strSql, Int32.Parse(pageNum), Int32.Parse(pageSize));
            }

            return new JsonResult(new
            {
                status = 0,
                message = "ok",
                params1 = total,
                data = result
            });

        }

        /// <summary>
        /// Returns every group of the chosen book in one reply as ContactGroupData objects, without
        /// the group whose Id is -1; params1 is the count after that removal.
        /// </summary>
        public ActionResult OnGetSelectContactGroup()
        {

            // 获取请求参数

            if (!bool.TryParse(Request.Query["is_public"], out bool is_public))
            {
                return new JsonResult(new
                {
                    status = 1,
                    message = _stringLocalizer["公共属性错误"].Value
                });
            }

            var hrPersonInfo = Person.getObject(HttpContext);
            long longPersonId = 0;

            if (is_public)
                longPersonId = 1000000000L;
            if (!is_public && hrPersonInfo != null)
                if (hrPersonInfo.UserId != null)
                    longPersonId = (long)hrPersonInfo.UserId;

            // 构造 SQL

            string strSql = "SELECT a.* FROM DOM_CONTACT_GROUP a WHERE a.status=0 AND a.public="
                + (is_public == true ? "1" : "0") + " AND a.person_id=" + longPersonId
                + " ORDER BY a.id";

            int total;
            object result;

            total = (int)SQLHelper.GetScalar("SELECT COUNT(0) FROM (" + strSql + ") T");
            // The total count is passed as the page size so the single first page holds every row.
            result = SQLHelper.ExecuteDataTableWithPage(strSql, total, 0);

            // RemoveAll keeps only groups for which OnGetSelectContactGroupOp returns true.
            List<Brasator.FenraNia.Office.ContactGroupData> CGDList = new Brasator.FenraNia.Office.ContactGroupData().GetObjectList(result);
            CGDList.RemoveAll(x => !OnGetSelectContactGroupOp(x));


            return new JsonResult(new
            {
                status = 0,
                message = "ok",
                params1 = CGDList.Count,
                data = CGDList
            });
        }

        /// <summary>
        /// Whether the row (a contact or a group) is in the user's own book or in the public one, the books that the lists show.
        /// </summary>
        private bool IsOwnRow(string strTable, long longId)
        {
            // strTable is spliced into the SQL text, and the callers pass only DOM_CONTACT or
            // DOM_CONTACT_GROUP. The row passes when a row with that id has person_id equal to the
            // signed-in user's id or to 1000000000, so a count above zero returns true.
            return (int)SQLHelper.GetScalar("SELECT COUNT(0) FROM " + strTable + " WHERE id=@id AND person_id IN (@person_id,1000000000)",
                Common.SetSqlParametersShort("@id", longId, "@person_id", Person.getPersonId(HttpContext))) > 0;
        }

        /// <summary>
        /// OnGetSelectContactGroup的下级方法，用于剔除未分组
        /// </summary>
        private bool OnGetSelectContactGroupOp(ContactGroupData x)
        {
            if(x.Id==-1)
                return false;
            return true;
        }
    }
}
