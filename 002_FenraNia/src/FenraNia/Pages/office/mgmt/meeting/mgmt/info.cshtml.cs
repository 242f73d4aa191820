/*
 * Shows one meeting and its minutes. OnGet reads the meeting by the id from the route or query
 * string. It resolves the department, organiser and creation time into display text and loads the
 * minutes list. Public helpers turn stored id strings into display names. The id and temp-guid
 * properties only pass values through to private fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Brasator.FenraNia.Office;

namespace FenraNia.Pages.office.mgmt.meeting.mgmt
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class infoModel : PageModel
    {
        //宣告多國語系
        private readonly IStringLocalizer<infoModel> _stringLocalizer;

        // 大會議數據
        public Brasator.FenraNia.Office.MeetingData meetingData;

        // 會議記錄列表
        public List<Brasator.FenraNia.Office.MeetingMinutesData> listRecord;

        //會議名稱
        public string strMeetingTitle;

        //發起部門名稱
        public string strDeptName;

        //發起人
        public string strUserName;

        //發起時間
        public string strCreateTime;

        //會議ID
        private long _meetingId;

        // 暫存檔路徑
        private string _tempGuid;

        // 附檔容許最大檔案大小
        public long intMaxFileSize;

        //附件得檔案大小最大限制
        public string strAttachMaxSize;

        // 遠端儲存裝置錯誤訊息
        public string strStorageError;

        //是否已發佈會議記錄
        public bool isPosted;

        //訊息顯示
        public string strMessage;

        public infoModel(IStringLocalizer<infoModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intMeetingId
        {
            get { return this._meetingId; }
            set { this._meetingId = value; }
        }

        // 暫存檔路徑
        [BindProperty]
        public string strTempGuid
        {
            get { return this._tempGuid; }
            set { this._tempGuid = value; }
        }

        public void OnGet()
        {
            // The limit is shown as text in megabytes: a limit of 10 becomes "10MB".
            strAttachMaxSize = Brasator.FenraNia.Comm.File.getMaxUploadMB() + "MB";

            //取會議資訊
            meetingData = Office.getMeetingDataById(User, intMeetingId);
            strMeetingTitle = meetingData.strTitle;
            // The ?. leaves the department name null when no department matches, instead of
            // throwing.
            strDeptName = Brasator.FenraNia.Code.Department.getDeptById(User, meetingData.intFromDeptId)?.strName;
            strUserName = new User().getName(User, meetingData.strFromUserId);
            strCreateTime = Global.formatDateTimeString(User, meetingData.dtFromTime.ToString(), true);

            //取會議記錄
            listRecord = Office.getMeetingMinutesList(User, intMeetingId);
        }

        /// <summary>
        /// 取會議記錄日程
        /// </summary>
        /// <param name="meetingId"></param>
        /// <returns></returns>
        public string GetSchedule(long meetingId)
        {
            // The meeting id is passed as the calendar id to the schedule lookup, and the result
            // is serialised with the default JsonSerializer options.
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

            // An empty id list skips the lookup and returns an empty string; a null list is not
            // equal to "" and so still goes to getSelectedName.
            if (userIds != "")
                strHtml = Brasator.FenraNia.Comm.Signer.getSelectedName(User,userIds);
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

            // Department ids are separated by dashes and empty pieces are dropped, so "-3--7-"
            // gives 3 and 7.
            var strSplit = deptIds.Split('-', StringSplitOptions.RemoveEmptyEntries);
            int intCount = 0;
            foreach (string strDeptId in strSplit)
            {
                // Int32.Parse throws FormatException on a non-numeric piece, which ends the whole
                // call.
                Brasator.FenraNia.Code.Department department = Brasator.FenraNia.Code.Department.getDeptById(User, Int32.Parse(strDeptId));
                if (department != null)
                {
                    // Names are joined with 、, and unknown ids are skipped without leaving a
                    // separator: ids 3, 9 and 7 with 9 unknown give name3、name7.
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
