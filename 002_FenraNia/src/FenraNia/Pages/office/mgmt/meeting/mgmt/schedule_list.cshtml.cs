/*
 * Shows the time slots of one meeting. OnGet loads the schedules whose calendar id equals the
 * bound meeting id into listSchedule. The view formats each slot's start and end through
 * GetTimeFormat, which hands both times to Office.getTimeFormat only when both are non-empty and
 * returns an empty string otherwise.
 */
using System;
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

using Brasator.FenraNia.Code;
using Brasator.FenraNia.Office;

namespace FenraNia.Pages.office.mgmt.meeting.mgmt
{
    /// <summary>
    /// Requires an authenticated user. The page has no POST handlers.
    /// </summary>
    [Authorize]
    public class schedule_listModel : PageModel
    {
        //宣告多國語系
        private readonly IStringLocalizer<schedule_listModel> _stringLocalizer;

        // 會議ID
        private long _meetingId;

        public schedule_listModel(IStringLocalizer<schedule_listModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intMeetingId
        {
            get { return this._meetingId; }
            set { this._meetingId = value; }
        }

        // 會議時段
        public List<Programs.WorkSchedule> listSchedule;

        public void OnGet()
        {
            // The meeting id is passed as the calendar id, so slots are looked up by meeting.
            listSchedule = Programs.WorkSchedule.getScheduleByCalendarId(User, intMeetingId);
        }

        /// <summary>
        /// 取時間格式
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public string GetTimeFormat(string startTime, string endTime)
        {
            // 儲存輸出
            String strHtml = "";

            // If either time is empty, nothing is formatted and "" is returned.
            if (startTime != "" && endTime != "")
            {
                strHtml = Office.getTimeFormat(startTime, endTime);
            }

            return strHtml;
        }
    }
}
