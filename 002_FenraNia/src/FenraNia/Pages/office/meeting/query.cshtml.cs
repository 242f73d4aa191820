/*
 * Searches the group's meetings. OnPost builds an SQL filter fragment from the optional date
 * range, title and room, and passes it to MeetingManager.GetDataTable to fill dtbMeeting.
 * OnGetSelectRoom feeds the room drop-down. GetSchedule, GetUserNames, GetMeetingRoom and
 * GetDeptNames turn the stored ids of each result row into display text.
 */
using Brasator.FenraNia.Office;
using Brasator.FenraNia.Admin;
using Brasator.Framework;
using Brasator.Commons;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;


namespace FenraNia.Pages.office.meeting
{

    [Authorize]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;
        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        private string strGroupId = BasePage.CurrentUser.GroupId;
        private int intUserId = BasePage.CurrentUser.UserId;
        private List<SelectListItem> listUserRoles = BasePage.CurrentUser.Roles;
        private string strUserRole = BasePage.CurrentUser.RoleIdString;
        private string strClientId = BasePage.CurrentUser.ClientId;

        public bool isPost = false;
        public DataTable dtbMeeting;
        [BindProperty]
        public string strTitle { get; set; }
        [BindProperty]
        public int intRoomId { get; set; }
        [BindProperty]
        public List<SelectListItem> listRoomId { get; set; }
        [BindProperty]
        public string strBeginTime { get; set; }
        [BindProperty]
        public string strEndTime { get; set; }

        public string strMessage;

        public void OnGet()
        {

        }
        public void OnPost()
        {
            isPost = true;
            MeetingManager mmgr = new MeetingManager();
            string strWhere = "";
            string beginTime = "";
            // The start date is cut back to 00:00:00 and the end date pushed to 23:59:59, both
            // compared with beginTime. Choosing the same day for both finds meetings that begin
            // during that day. DateTime.Parse throws on text it cannot read, which fails the
            // request.
            if (strBeginTime != "" && strBeginTime != null)
            {
                DateTime dtTime = DateTime.Parse(strBeginTime);
                beginTime = DateTime.Parse(dtTime.ToString("yyyy-MM-dd") + " 00:00:00").ToString("yyyy-MM-dd HH:mm:ss");
                strWhere = " and a.beginTime>'" + beginTime + "' ";
            }
            string endTime = "";
            if (strEndTime != "" && strEndTime != null)
            {
                DateTime dtTime = DateTime.Parse(strEndTime);
                endTime = DateTime.Parse(dtTime.ToString("yyyy-MM-dd") + " 23:59:59").ToString("yyyy-MM-dd HH:mm:ss");
                strWhere += " and a.beginTime<'" + endTime + "' ";
            }

            // The title is encoded with UrlSqlEncode before it goes into the LIKE pattern. The
            // condition is added only when the raw title is non-empty.
            string strSqlTitle = strTitle;
            if (strSqlTitle != "" && strSqlTitle != null)
            {
                strSqlTitle = SafeHtmlEncoder.UrlSqlEncode(strSqlTitle, 0, 0);
            }

            if (strTitle != "" && strTitle != null)
            {
                strWhere += "and subject like '%" + strSqlTitle + "%' ";
            }

            // Room id 0 means any room, so no room condition is added.
            if (intRoomId != 0)
            {
                strWhere += " and a.meetingRoomId='" + intRoomId + "'";
            }

            dtbMeeting = mmgr.GetDataTable(strGroupId, strWhere);
        }

        /// <summary>
        /// Handler for GET with handler SelectRoom; it returns id and name pairs from
        /// fl_meeting_room through TableManager.SelectList.
        /// </summary>
        public ActionResult OnGetSelectRoom()
        {
            TableManager tmgr;
            tmgr = new TableManager("FenraNia", Request, Response);
            return tmgr.SelectList("fl_meeting_room", "meetingRoomId", "meetingRoomName");
        }

        /// <summary>
        /// Loads the meeting with its room name and maps repeatId. "1" and "2" give fixed localized
        /// texts, and "3" adds the stored weekdays to a localized prefix. Any other value, or a
        /// meeting that is not found, gives an empty string.
        /// </summary>
        public string GetSchedule(long meetingId)
        {
            string strResult = "";
            TableManager tmgr;
            tmgr = new TableManager("FenraNia", Request, Response);
            string strSQLQuery;
            DataTable dtbSchedule;
            string strWeekday;
            strSQLQuery = "SELECT a.*,b.meetingRoomName FROM fl_meeting a,fl_meeting_room b where a.meetingRoomId=b.meetingRoomId and a.meetingId=@meetingId";
            dtbSchedule = tmgr.Conn.GetDataTable(strSQLQuery, meetingId);

            if (dtbSchedule.Rows.Count > 0)
            {
                switch (dtbSchedule.Rows[0]["repeatId"].ToString())
                {

                    case "1":
                        strResult = _stringLocalizer["PageText0314"];
                        break;
                    case "2":
                        strResult = _stringLocalizer["PageText0315"];
                        break;
                    case "3":
                        strWeekday = dtbSchedule.Rows[0]["weekdays"].ToString();
                        strResult = _stringLocalizer["PageText0316"] + strWeekday;
                        break;

                }
            }
            return strResult;
        }

        /// <summary>
        /// Ids are split on '-' and each goes through TreeRoleDataManager.GetRoleName, then the
        /// names are joined with ','. For example, "3-7" gives two names separated by one comma. An
        /// empty string returns empty, but null reaches Split and throws.
        /// </summary>
        public string GetUserNames(string userIds)
        {
            string strResult = "";
            string[] aryNames = new string[0];
            string[] aryIds;
            TreeRoleDataManager rmgr = new TreeRoleDataManager();

            if (userIds == "") return strResult;

            aryIds = userIds.Split('-');
            aryNames = new string[aryIds.Length];
            for (int i = 0; i < aryIds.Length; ++i)
            {
                aryNames[i] = rmgr.GetRoleName(aryIds[i]);
            }

            strResult = string.Join(",", aryNames);

            return strResult;
        }

        /// <summary>
        /// Room 0 gives an empty string. Otherwise TableManager2.LogicQuery looks up
        /// meetingRoomName in fl_meeting_room where meetingRoomId matches, driven by the value
        /// array.
        /// </summary>
        public string GetMeetingRoom(int roomId)
        {
            string strResult;
            if (roomId == 0)
            {
                strResult = "";
            }
            else
            {
                TableManager2 tmgr = new TableManager2("FenraNia", Request, Response);
                string[] aryValue = { "0", "meetingRoomName", "meetingRoomId", roomId.ToString() };
                strResult = tmgr.LogicQuery("fl_meeting_room", aryValue);
            }
            return strResult;
        }

        /// <summary>
        /// Uses the same '-' split and ',' join as GetUserNames, resolving each id to GroupName
        /// through GroupManager for the current client. A new GroupManager is created for every id.
        /// </summary>
        public string GetDeptNames(string deptIds)
        {
            string strResult = "";
            string[] aryNames = new string[0];
            string[] aryIds;


            if (deptIds == "") return strResult;

            aryIds = deptIds.Split('-');
            aryNames = new string[aryIds.Length];
            for (int i = 0; i < aryIds.Length; ++i)
            {
                GroupManager gmgr = new GroupManager();
                aryNames[i] = gmgr.GetItem(BasePage.CurrentUser.ClientId, aryIds[i]).GroupName;
            }

            strResult = string.Join(",", aryNames);
            return strResult;
        }
    }
}
