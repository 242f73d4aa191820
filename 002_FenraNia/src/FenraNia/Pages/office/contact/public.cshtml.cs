/*
 * Serves the public contact book for reading: the same contact and group listings as indexModel,
 * but fixed to public=1 rows with no owner filter and no write handlers. Its localizer is
 * IStringLocalizer<indexModel>, so its error texts and the date pattern key are looked up in
 * indexModel's resources.
 */
using DbHelperSQL;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.FenraNia.Base;
using Brasator.FenraNia.Office;

namespace FenraNia.Pages.office.contact
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class publicModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        public publicModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        public void OnGet()
        {
        }
        /// <summary>
        /// Reads the pattern from the localized resource key MomentShortDatePattern, not from the
        /// localization service that indexModel uses.
        /// </summary>
        public string MomentShortDatePattern()
        {
            return _stringLocalizer["MomentShortDatePattern"].Value;
        }
        /// <summary>
        /// group_id must parse as a non-zero int, with -1 listing public contacts in no real group;
        /// there is no is_public parameter, and keyword, dates and paging work as in
        /// indexModel.OnGetSelectContact.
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
          
            string strKeyId = "";
            string strStartDate = "";
            string strEndDate = "";
            string strStartDay = null;
            string strEndDay = null;

            // 获取请求参数

            strKeyId = Common.SetNullToEmpty(Request.Query["key_id"]);
            strStartDate = Common.SetNullToEmpty(Request.Query["start_date"]);
            strEndDate = Common.SetNullToEmpty(Request.Query["end_date"]);
            // start_date is read by position as MM?dd?yyyy and rebuilt as yyyy-MM-dd; a value that
            // is not a real date, or shorter than 10 characters, adds no lower bound.
            if (strStartDate.Length >= 10)
            {
            
                strStartDay = strStartDate.Substring(6, 4) + "-" + strStartDate.Substring(0, 2) + "-" + strStartDate.Substring(3, 2);
                if (!DateTime.TryParseExact(strStartDay, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _))
                    strStartDay = null;
            }
            // end_date is handled the same way for the upper bound.
            if (strEndDate.Length >= 10)
            {

                strEndDay = strEndDate.Substring(6, 4) + "-" + strEndDate.Substring(0, 2) + "-" + strEndDate.Substring(3, 2);
                if (!DateTime.TryParseExact(strEndDay, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _))
                    strEndDay = null;
            }



            // 构造 SQL

            List<string> sqlWhere = new()
            {
                "a.status=0",
                "a.public=1",
            };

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
            
            if (!strKeyId.Equals(""))
            {
                sqlWhere.Add($"a.name like {"N'%" + DbExpression.DbEncodeSqlString(strKeyId) + "%'"}");
            }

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

            // Page 1 uses ExecuteDataTableWithPage with offset 0 and later pages use List; both
            // replies send the total in params1.
            if (page_num == 1)
            {
                total = (int)DbHelperSQL.SQLHelper.GetScalar("SELECT COUNT(0) FROM (" + strSql + ") T");
                result = DbHelperSQL.SQLHelper.ExecuteDataTableWithPage(strSql, page_size, 0);

                return new JsonResult(new
                {
                    status = 0,
                    message = "ok",
                    params1 = total,
                    data = result
                });
            }

            total = (int)DbHelperSQL.SQLHelper.GetScalar("SELECT COUNT(0) FROM (" + strSql + ") T");

            result = DbHelperSQL.SQLHelper.List(strSql, page_num, page_size);

            return new JsonResult(new
            {
                status = 0,
                message = "ok",
                params1 = total,
                data = result
            });

        }

        /// <summary>
        /// Lists public groups by name keyword, one page at a time, with no is_public check. Only
        /// the exact text "1" counts as page 1 and gets a total; later pages send params1 as 0, and
        /// Int32.Parse throws on non-numeric paging values.
        /// </summary>
        public ActionResult OnGetSelectGroupTag()
        {

            // 获取请求参数

            string keyId = Common.SetNullToEmpty(Request.Query["key_id"]);
            string pageNum = Common.SetNullToEmpty(Request.Query["page_num"]);
            string pageSize = Common.SetNullToEmpty(Request.Query["page_size"]);

            // 构造 SQL

            string strSql = "SELECT a.* FROM DOM_CONTACT_GROUP a WHERE a.status=0 AND a.public=1"
                + (keyId.Equals("") ? "" : (" AND a.name like " + "N'%" + DbExpression.DbEncodeSqlString(keyId) + "%'"))
                + " ORDER BY a.id";

            int total;
            object result;

            if (pageNum.Equals("1"))
            {
                total = (int)DbHelperSQL.SQLHelper.GetScalar("SELECT COUNT(0) FROM (" + strSql + ") T");
                result = DbHelperSQL.SQLHelper.ExecuteDataTableWithPage(strSql, Int32.Parse(pageSize), 0);
            }
            else
            {
                total = 0;
                result = DbHelperSQL.SQLHelper.List(strSql, Int32.Parse(pageNum), Int32.Parse(pageSize));
            }

            return new JsonResult(new
            {
                status = 0,
                message = "ok",
                params1 = total,
                data = result
            });

        }

    }
}
