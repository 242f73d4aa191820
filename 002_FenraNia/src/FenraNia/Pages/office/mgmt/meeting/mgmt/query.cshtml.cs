/*
 * Lets a signed-in manager search meeting applications for the rooms they manage. OnGet fills the
 * room dropdown, sets both dates to today and leaves no room chosen. OnPost rebuilds the same
 * dropdown and runs the search by room, date range and title into dtbMeeting, then sets either
 * isPost or a not-found message for the page. The Get* helpers turn stored ids of each result row
 * into display text or JSON, and OnGetSelectRoom serves the room list as JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using Brasator.FenraNia.Office;


namespace FenraNia.Pages.office.mgmt.meeting.mgmt
{
    [Authorize]
    public class queryModel : PageModel
    {
        //宣告多國語系
        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        /// <summary>
        /// Backing fields for the bound search form; the public properties below read and write
        /// them directly.
        /// </summary>
        private string _title;
        private int _roomId;
        //儲存會議室
        private List<SelectListItem> _roomList;
        private string _beginTime;
        private string _endTime;

        /// <summary>
        /// Set only by OnPost: true when the search returned at least one row, which tells the page
        /// whether to render dtbMeeting.
        /// </summary>
        public Boolean isPost = false;
        public DataTable dtbMeeting;
        public string strMessage;

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty]
        public string strTitle
        {
            get { return this._title; }
            set { this._title = value; }
        }

        [BindProperty]
        public int intRoomId
        {
            get { return this._roomId; }
            set { this._roomId = value; }
        }

        [BindProperty]
        public List<SelectListItem> listRoomId
        {
            get { return this._roomList; }
            set { this._roomList = value; }
        }

        [BindProperty]
        public string strBeginTime
        {
            get { return this._beginTime; }
            set { this._beginTime = value; }
        }

        [BindProperty]
        public string strEndTime
        {
            get { return this._endTime; }
            set { this._endTime = value; }
        }
        /// <summary>
        /// The room list depends on the current user's "UserId" claim, so every handler that builds
        /// it needs that claim to be present.
        /// </summary>
        public void OnGet()
        {
            //會議室
            this.listRoomId = new List<SelectListItem>();
            // 列出經理人的會議室資源
            List<Brasator.FenraNia.Office.Resource> resourceList = Brasator.FenraNia.Office.Resource.getResourcesByCategoryManager(User, 2, User.FindFirst("UserId").Value);
            foreach (Brasator.FenraNia.Office.Resource resource in resourceList)
            {
                this.listRoomId.Add(new SelectListItem { Value = resource.Id.ToString(), Text = resource.strTitle });
            }

            // 預設時間
            this.strBeginTime = DateTime.Today.ToString("yyyy/MM/dd");
            // Dates are kept as yyyy/MM/dd text; OnPost appends a time to each before converting,
            // so the format must stay parseable by Convert.ToDateTime.
            this.strEndTime = DateTime.Today.ToString("yyyy/MM/dd");

            // 預設會議室
            intRoomId = -1;
        }

        /// <summary>
        /// Rebuilds the room list first because it is not reposted with the form; without this the
        /// redisplayed dropdown would be empty.
        /// </summary>
        public void OnPost()
        {
            //會議室
            this.listRoomId = new List<SelectListItem>();
            // 列出經理人的會議室資源
            List<Brasator.FenraNia.Office.Resource> resourceList = Brasator.FenraNia.Office.Resource.getResourcesByCategoryManager(User, 2, User.FindFirst("UserId").Value);
            foreach (Brasator.FenraNia.Office.Resource resource in resourceList)
            {
                this.listRoomId.Add(new SelectListItem { Value = resource.Id.ToString(), Text = resource.strTitle });
            }

            // Any room id of zero or below is sent as -1, the same value OnGet uses for no room
            // chosen.
            if (intRoomId > 0)
            {
                // The begin date gets 00:00:00 and the end date 23:59:59, so equal begin and end
                // dates cover that whole day.
                this.dtbMeeting = Brasator.FenraNia.Office.MeetingSchedule.getMeetingDataByManager(User, intRoomId, Convert.ToDateTime(strBeginTime + " 00:00:00"), Convert.ToDateTime(strEndTime + " 23:59:59"), strTitle,"N");
            }
            else
            {
                this.dtbMeeting = Brasator.FenraNia.Office.MeetingSchedule.getMeetingDataByManager(User, -1, Convert.ToDateTime(strBeginTime + " 00:00:00"), Convert.ToDateTime(strEndTime + " 23:59:59"), strTitle, "N");
            }

            // An empty result keeps isPost false and sets the not-found message instead.
            if (dtbMeeting.Rows.Count > 0)
            {
                this.isPost = true;
            }
            else
            {
                this.isPost = false;
                this.strMessage = "查無會議申請單!!";
            }
        }

        /// <summary>
        /// Handler reached with handler=SelectRoom; returns the same manager room list OnGet uses,
        /// serialized as JSON.
        /// </summary>
        public ActionResult OnGetSelectRoom()
        {
            List<Brasator.FenraNia.Office.Resource> resourceList = Brasator.FenraNia.Office.Resource.getResourcesByCategoryManager(User, 2, User.FindFirst("UserId").Value);

            return new JsonResult(resourceList);
        }


        /// <summary>
        /// 取會議記錄列表
        /// </summary>
        /// <param name="meetingId"></param>
        /// <returns></returns>
        public String GetSchedule(long meetingId)
        {
            // Serializes whatever getScheduleByCalendarId returns for the meeting id into a JSON
            // string.
            return System.Text.Json.JsonSerializer.Serialize(Programs.WorkSchedule.getScheduleByCalendarId(User, meetingId)); //Json字串
        }

        /// <summary>
        /// 取會議人員
        /// </summary>
        /// <returns></returns>
        public string GetUserNames(string userIds)
        {
            // 儲存輸出
            String strHtml = "";

            // An empty id string skips the lookup and returns an empty string.
            if (userIds != "")
                strHtml = Brasator.FenraNia.Comm.Signer.getSelectedName(User, userIds);
            return strHtml;
        }

        /// <summary>
        /// 取會議室
        /// </summary>
        /// <returns></returns>
        public string GetMeetingRoom(int roomId)
        {
            // 儲存輸出
            String strHtml = "";

            if (roomId.ToString() != "")
                strHtml = Brasator.FenraNia.Office.Resource.getResourceTitleById(User, roomId);

            return strHtml;
        }

        /// <summary>
        /// 取會議部門
        /// </summary>
        /// <returns></returns>
        public string GetDeptNames(string deptIds)
        {
            // 儲存輸出
            String strHtml = "";

            // Ids are separated by '-' and empty pieces are dropped, so "3--7" yields 3 and 7; a
            // non-numeric piece makes Int32.Parse throw.
            var strSplit = deptIds.Split('-', StringSplitOptions.RemoveEmptyEntries);
            int intCount = 0;
            foreach (string strDeptId in strSplit)
            {
                Brasator.FenraNia.Code.Department department = Brasator.FenraNia.Code.Department.getDeptById(User, Int32.Parse(strDeptId));
                if (department != null)
                {
                    // intCount counts only departments that were found, so an unknown id adds
                    // neither a name nor a separator: with ids 3 and 7 and only 7 found, the
                    // result is just that name; with both found it is "name3、name7".
                    if (intCount == 0)
                        strHtml += department.strName;
                    else
                        strHtml += "、" + department.strName;
                    intCount++;
                }
            }
            return strHtml;
        }
    }
}
