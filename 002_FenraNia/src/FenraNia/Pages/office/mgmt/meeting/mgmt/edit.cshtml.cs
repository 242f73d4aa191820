/*
 * Backs the meeting edit page. OnGet loads one meeting with the room list and its schedules in a
 * single batch, turns stored attendee and department ids into display names and fills the bound
 * fields; OnPost copies the edited fields back, saves uploaded attachments and, for single-day
 * meetings, also rewrites the schedule row. Separate JSON handlers select, add, update and delete
 * schedule rows and delete attachments without a full post. intMeetingId and intScheduleId
 * identify the records, and the same schedule fields and agenda feed both OnPost and the schedule
 * handlers.
 */
using System;
using System.Data;
using System.Linq;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Hosting;

using Code;

namespace FenraNia.Pages.office.mgmt.meeting.mgmt
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class editModel : PageModel
    {
        private readonly IStringLocalizer<editModel> _stringLocalizer;

        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// These plain fields are not bound; handlers set them for the page, and on a fresh request
        /// they keep their defaults of null, 0 or false.
        /// </summary>
        public string strAttach;
        public long intMaxFileSize;
        public string strAttachMaxSize;
        /// <summary>
        /// Set at the very start of OnPost, before anything can fail, so it is true for every post,
        /// including one that ended with an error in strMessage or returned early on an invalid
        /// temp guid.
        /// </summary>
        public bool isPost = false;
        public string strMessage;
        public string strStorageError;

        /// <summary>
        /// Bound on GET as well as POST, so OnGet and the JSON handlers can read the meeting id
        /// from the query string.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intMeetingId { get; set; }
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; } = 0;

        /// <summary>
        /// ToId and Attendee hold the stored id lists, while ToName and AttendeeName hold names
        /// joined with ';'. OnPost rebuilds the names from the ids rather than keeping the posted
        /// names.
        /// </summary>
        [BindProperty]
        public string ToId { get; set; }
        [BindProperty]
        public string ToName { get; set; }
        [BindProperty]
        public string Attendee { get; set; }
        [BindProperty]
        public string AttendeeName { get; set; }

        [BindProperty]
        public string strGuest { get; set; }

        /// <summary>
        /// 0 is the Other... entry of the room dropdown; OnPost turns it into is_other_location.
        /// </summary>
        [BindProperty]
        public int intRoomId { get; set; }

        [BindProperty]
        public List<SelectListItem> listRoomId { get; set; }

        /// <summary>
        /// When false, the meeting start date comes from strScheduleStartDate and OnPost also
        /// rewrites the schedule row. When true, strStartDate is used and schedules are left alone.
        /// </summary>
        [BindProperty]
        public bool IsMultiDay { get; set; } = true;
        [BindProperty]
        public string strStartDate { get; set; }
        [BindProperty]
        public string strStartTime { get; set; }
        [BindProperty]
        public string strEndTime { get; set; }
        [BindProperty]
        public string strTitle { get; set; }
        [BindProperty]
        public string strMeetingContent { get; set; }
        [BindProperty]
        public string strMeetingRichtext { get; set; }
        [BindProperty]
        public bool isPublished { get; set; } = true;  //會議通知
        /// <summary>
        /// Identifies the upload batch for attachments; OnPost checks it with isValidTempGuid
        /// before any file is saved.
        /// </summary>
        [BindProperty]
        public string strTempGuid { get; set; }

        /// <summary>
        /// Bound on GET so OnGetSelectSchedule can read it from the query. OnGet overwrites it with
        /// the first schedule row's id when one exists.
        /// </summary>
        [BindProperty(SupportsGet = true)]
        public long intScheduleId { get; set; }
        /// <summary>
        /// These schedule fields and strMeetingAgenda are shared by OnPost and the add and update
        /// schedule handlers, so the same agenda text goes to both the meeting and its schedule
        /// row.
        /// </summary>
        [BindProperty]
        public string strScheduleStartDate { get; set; }
        [BindProperty]
        public string strScheduleStartTime { get; set; }
        [BindProperty]
        public string strScheduleEndTime { get; set; }
        [BindProperty]
        public string strMeetingAgenda { get; set; }

        /// <summary>
        /// Fills every bound field from the stored meeting. When no row matches intMeetingId it
        /// returns early, leaving defaults in all fields.
        /// </summary>
        public void OnGet()
        {
            cMeetingMgmt objMeeting = new cMeetingMgmt();
            tbm_user_mgmt objUserMgmt = new tbm_user_mgmt();
            tbm_dept_mstr objDeptMgmt = new tbm_dept_mstr();
            cMeetingRoomMgmt objRoom = new cMeetingRoomMgmt();
            cMeetingScheduleMgmt objSchedule = new cMeetingScheduleMgmt();
            
            DataSet dsMeeting = new DataSet();
            DataSet dsUser = new DataSet();
            DataSet dsDept = new DataSet();
            DataSet dsRoom = new DataSet();
            DataSet dsSchedule = new DataSet();
            
            objMeeting.meeting_id = intMeetingId;
            objSchedule.meeting_id = intMeetingId;
            
            // The three readers run as one batch, and the returned set is merged into dsMeeting
            // for the meeting row. dsRoom and dsSchedule are read directly later, so this code
            // relies on the call filling each DataSet passed in.
            DataSet dsResults = cDB.RunProcSQLMulti(new List<(bool isFunction, dynamic obj, string method, DataSet dsResult)>
            {
                (false, objMeeting, "withReader", dsMeeting),
                (false, objRoom, "withReader", dsRoom),
                (false, objSchedule, "withReader", dsSchedule)
            });
            
            // 把所有的DataSet結合起來
            dsMeeting.Merge(dsResults);
            // An early return here also leaves listRoomId unset, because the dropdown is built
            // further down.
            if(dsMeeting.Tables[0].Rows.Count == 0)
                return;

            DataRow row = dsMeeting.Tables[0].Rows[0];
            // Attendee and ToId must be read here, before the same row columns are overwritten
            // with display names below.
            Attendee = row["attendee"].ToString();
            ToId = row["to_content"].ToString();
            strGuest = row["guest"].ToString();
            // room_id, is_multi_day and the time columns are converted without null checks, so a
            // database null in any of them makes OnGet throw.
            intRoomId = Convert.ToInt32(row["room_id"]);
            IsMultiDay = Convert.ToInt32(row["is_multi_day"]) == 1;
            // Dates are written as yyyy-MM-dd and times as 24-hour HH:mm, e.g. a 2:05 PM start
            // gives strStartTime 14:05.
            strStartDate = ((DateTime)row["start_time"]).ToString("yyyy-MM-dd");
            strStartTime = ((DateTime)row["start_time"]).ToString("HH:mm");
            strEndTime = ((DateTime)row["end_time"]).ToString("HH:mm");
            strTitle = row["title"].ToString();
            strMeetingAgenda = row["agenda"].ToString();
            strMeetingContent = row["content"].ToString();
            strMeetingRichtext = row["richtext"].ToString();
            isPublished = Convert.ToInt32(row["is_publish"]) == 1;
            strAttach = tbm_meetingMgmt.getMeetingFiles(intMeetingId);

            // 依議室選項改變按鈕啟用/停用
            ViewData["isOther"] = Convert.ToInt32(row["room_id"]) > 0 ? false : true;

            //顯示參與人
            objUserMgmt.strUserIds = row["attendee"].ToString();
            // The attendee ids go to tbm_user_mgmt through strUserIds. The returned names are
            // joined with ';', e.g. two users give Name1;Name2, and no matches give an empty
            // string.
            dsUser = objUserMgmt.withReader();
            List<string> userNames = new List<string>();
            foreach (DataRow userRow in dsUser.Tables[0].Rows)
            {
            userNames.Add(userRow["name"].ToString());
            }
            var userNamesString = string.Join(";", userNames);
            // This changes only the in-memory DataRow; nothing here writes it back to the
            // database.
            row["attendee"] = userNamesString;
            AttendeeName = userNamesString;

            // 顯示部門名稱
            objDeptMgmt.strDeptCodes = row["to_content"].ToString();
            // Department codes resolve the same way, through the dept_name column.
            dsDept = objDeptMgmt.withReader();
            List<string> deptNames = new List<string>();
            foreach (DataRow deptRow in dsDept.Tables[0].Rows)
            {
                deptNames.Add(deptRow["dept_name"].ToString());
            }
            //連結所有名稱
            var deptNamesString = string.Join(";", deptNames);
            // The row needs a to_name column for this assignment. The row value and ToName receive
            // the same joined string.
            row["to_name"] = deptNamesString;
            ToName = deptNamesString;

            //取得會議室下拉式選單
            listRoomId = RoomIdSelectItemList(dsRoom.Tables[0]);
            // Marks the option whose value equals the stored room_id. A room_id of 0 selects
            // Other..., and an id missing from the room list leaves nothing selected.
            var selectedItem = listRoomId.FirstOrDefault(item => item.Value == row["room_id"].ToString());
            if (selectedItem != null)
            {
            selectedItem.Selected = true; // 預先選中下拉選單
            }

            //token
            if (HttpContext.Session.Keys.Contains("token"))
            {
            // When the session holds a token, the meeting table name, the key column meeting_id
            // and the meeting id are recorded with it through cToken.EditToken. Without a session
            // token this step is skipped.
            tbs_token objToken = new tbs_token();
            cToken objTokenLogic = new cToken();
            objToken.strTableName = tbm_meetingMgmt._tbm_meetingMgmt;
            objToken.strRefName = "meeting_id";
            objToken.lngIndKey = intMeetingId;
            objToken.strToken = HttpContext.Session.GetString("token");

            objTokenLogic.EditToken(objToken);
            }

            // 會議時段
            if (dsSchedule.Tables[0].Rows.Count > 0)
            {
                // The whole schedule set is JSON-encoded into the row's strSchedule column, but
                // only the first schedule row fills the single-schedule form fields.
                row["strSchedule"] = JsonHelper.Encode(dsSchedule);
                DataRow scheduleRow = dsSchedule.Tables[0].Rows[0];
                intScheduleId = Convert.ToInt64(scheduleRow["schedule_id"]);
                strScheduleStartDate = scheduleRow["date"].ToString();
                strScheduleStartTime = scheduleRow["start_time"].ToString();
                strScheduleEndTime = scheduleRow["end_time"].ToString();
            }

            //傳入datatable到下拉式選單
            List<SelectListItem> RoomIdSelectItemList(DataTable dtb)
            {
                // The Other... entry with value 0 always comes first, followed by one entry per
                // room in query order.
                var selectItemList = new List<SelectListItem>
                {
                    new SelectListItem { Value = "0", Text = _stringLocalizer["Other..."] } // 使用本地化的"其他..."
                };

                foreach (DataRow roomRow in dtb.Rows)
                {
                    selectItemList.Add(new SelectListItem
                    {
                        Value = roomRow["room_id"].ToString(),
                        Text = roomRow["room_name"].ToString()
                    });
                }
                return selectItemList;
            }
        }
       
        /// <summary>
        /// Runs these steps in order: copy the form into cMeetingMgmt, resolve names, save files,
        /// update the meeting, then update the schedule. An exception stops the sequence and its
        /// message goes to strMessage; nothing already written is undone here.
        /// </summary>
        public void OnPost()
        {
            cMeetingMgmt objMeetingMgmt = new cMeetingMgmt();
            tbm_user_mgmt objUserMgmt = new tbm_user_mgmt();
            tbm_dept_mstr objDeptMgmt = new tbm_dept_mstr();
            
            isPost = true;
            try
            {
                objMeetingMgmt.meeting_id = intMeetingId;
                objMeetingMgmt.meeting_attendee = Attendee;
                objMeetingMgmt.meeting_attendee_name = AttendeeName;
                objMeetingMgmt.to_content = ToId;
                objMeetingMgmt.to_name = ToName;
                objMeetingMgmt.meeting_guest = strGuest;
                // Room 0 (the Other... option) marks the meeting as held elsewhere, and room_id is
                // still stored as 0.
                objMeetingMgmt.is_other_location = intRoomId == 0 ? true : false;
                objMeetingMgmt.room_id = intRoomId;
                objMeetingMgmt.is_multi_day = IsMultiDay ? 1 : 0;
                // Multi-day meetings take their start date from strStartDate and single-day ones
                // from strScheduleStartDate. A date-only value is written with a 00:00:00 time
                // part. DateTime.Parse throws on a null or unparsable value, which ends the post
                // through the catch.
                objMeetingMgmt.meeting_start_date = (IsMultiDay ? DateTime.Parse(strStartDate) : DateTime.Parse(strScheduleStartDate)).ToString("yyyy-MM-dd HH:mm:ss");
                // Start and end both use strStartDate plus a space, e.g. times 09:00 and 10:30
                // give "<date> 09:00" and "<date> 10:30".
                objMeetingMgmt.meeting_start = strStartDate + " " + strStartTime;
                objMeetingMgmt.meeting_end = strStartDate + " " + strEndTime;
                objMeetingMgmt.meeting_title = strTitle;
                objMeetingMgmt.meeting_agenda = strMeetingAgenda;
                objMeetingMgmt.meeting_content = strMeetingContent;
                objMeetingMgmt.meeting_richtext = strMeetingRichtext;
                objMeetingMgmt.is_publish = isPublished ? 1 : 0;

                // Names are rebuilt on the server from the ids, replacing the AttendeeName and
                // ToName values assigned above.
                objUserMgmt.strUserIds = objMeetingMgmt.meeting_attendee;
                DataSet dsUser = objUserMgmt.withReader();
                List<string> userNames = new List<string>();
                foreach (DataRow userRow in dsUser.Tables[0].Rows)
                {
                userNames.Add(userRow["name"].ToString());
                }
                var userNamesString = string.Join(";", userNames);
                objMeetingMgmt.meeting_attendee_name = userNamesString;

                objDeptMgmt.strDeptCodes = objMeetingMgmt.to_content;
                DataSet dsDept = objDeptMgmt.withReader();
                List<string> deptNames = new List<string>();
                foreach (DataRow deptRow in dsDept.Tables[0].Rows)
                {
                    deptNames.Add(deptRow["dept_name"].ToString());
                }
                var deptNamesString = string.Join(";", deptNames);
                objMeetingMgmt.to_name = deptNamesString;

                // Attachments are handled only when the request carries files. An invalid
                // strTempGuid returns at once, before editMeetingMgmt, so the edit is not saved
                // and strMessage stays empty.
                if (Request.Form.Files.Count > 0)
                {
                    cFilesUpload objFilesUpload = new cFilesUpload();
                    objFilesUpload.strDir = tbm_meetingMgmt._tbm_meetingMgmt;
                    objFilesUpload.strTableName = tbm_meetingMgmt._tbm_meetingMgmt + "_attach";
                    if (!objMeetingMgmt.isValidTempGuid(strTempGuid))
                    {
                        return;
                    }
                    objFilesUpload.strTempGuid = strTempGuid;
                    objFilesUpload.strAllowableExtensions = ".jpg,.jpeg,.pdf,.png,.gif,.doc,.docx,.odt,.xlsx,.xlsm,.xls,.odp,.ods,.odt,.pps,.ppsx,.ppt,.pptx,.txt,.xml,.zipx,.7z,.ai,.psd,.mp3,.mp4,.wav,.m4v,.heic,.msg,";

                    // Files are saved one at a time, and the size limit fields are copied after
                    // each save, so they end up holding the values from the last file.
                    foreach (var objFile in Request.Form.Files)
                    {
                        // 儲存檔案
                        objFilesUpload.saveFile(Request, objFile);

                        intMaxFileSize = objFilesUpload.intMaxFileSize;
                        strAttachMaxSize = objFilesUpload.strAttachMaxSize;
                    }
                }
                objMeetingMgmt.editMeetingMgmt(); //編輯會議資料

                //寫入會議行程
                cMeetingScheduleMgmt objMeetingSchedule = new cMeetingScheduleMgmt();
                // Only single-day meetings update the schedule row named by intScheduleId, using
                // the schedule fields and the meeting agenda. AppendMeetingTime is then called
                // with the meeting object's max_meeting_id.
                if (IsMultiDay == false)
                {
                    objMeetingSchedule.schedule_id = intScheduleId;
                    objMeetingSchedule.date = strScheduleStartDate;
                    objMeetingSchedule.start_time = strScheduleStartTime;
                    objMeetingSchedule.end_time = strScheduleEndTime;
                    objMeetingSchedule.schedule_agenda = strMeetingAgenda;
                    objMeetingSchedule.editSchedule();
                    objMeetingSchedule.AppendMeetingTime(objMeetingMgmt.max_meeting_id);   //寫入resultset
                }


            }
            catch (Exception exc)
            {
                // OnPost returns the page itself in every case; there is no redirect after success
                // or after failure.
                strMessage = cCommon.getExceptionMessage(exc);
            }
        }

        /// <summary>
        /// Builds a moment.js pattern from the current culture's short date pattern by uppercasing
        /// d and y and leaving M as it is, e.g. yyyy/M/d becomes YYYY/M/D.
        /// </summary>
        public string MomentShortDatePattern()
        {
            // 轉換.NET格式為moment.js格式
            return DateTimeFormatInfo.CurrentInfo.ShortDatePattern
                .Replace("M", "M")
                .Replace("d", "D")
                .Replace("y", "Y");
        }

        /// <summary>
        /// Returns the schedule row for intScheduleId, taken from the query, as JSON. An empty
        /// result throws a NullReferenceException, which is returned as error JSON carrying that
        /// exception's default message.
        /// </summary>
        public ActionResult OnGetSelectSchedule()
        {
            string strResult;
            try
            {
                cMeetingScheduleMgmt ObjSchedule = new cMeetingScheduleMgmt();
                ObjSchedule.schedule_id = intScheduleId;

                DataSet objResult = ObjSchedule.withReader();
                if (objResult.Tables[0].Rows.Count == 0)
                {
                    throw new NullReferenceException();
                }

                strResult = cWeb.generateJsonMessage(objResult);
            }
            catch (Exception exc)
            {
                strResult = cWeb.generateErrorJsonMessage(exc.Message);
            }

            return Content(strResult, "application/json");
        }

        /// <summary>
        /// Adds a schedule row to intMeetingId from the shared schedule fields. Success returns
        /// fixed text, and any exception becomes error JSON with its raw message.
        /// </summary>
        public ActionResult OnPostAddSchedule()
        {
            string strResult = "";
            try
            {
                cMeetingScheduleMgmt ObjSchedule = new cMeetingScheduleMgmt();
                ObjSchedule.meeting_id = intMeetingId;
                ObjSchedule.date = strScheduleStartDate;
                ObjSchedule.start_time = strScheduleStartTime;
                ObjSchedule.end_time = strScheduleEndTime;
                ObjSchedule.schedule_agenda = strMeetingAgenda;
                ObjSchedule.AddSchedule();

                strResult = cWeb.generateJsonMessage("Successfully Added");
            }
            catch (Exception exc)
            {
                strResult = cWeb.generateErrorJsonMessage(exc.Message);
            }

            return Content(strResult, "application/json");
        }

        /// <summary>
        /// Updates the schedule row named by intScheduleId with the same fields that OnPost uses
        /// for single-day meetings.
        /// </summary>
        public ActionResult OnPostUpdateSchedule()
        {
            string strResult = "";
            try
            {
                cMeetingScheduleMgmt ObjSchedule = new cMeetingScheduleMgmt();
                ObjSchedule.schedule_id = intScheduleId;
                ObjSchedule.date = strScheduleStartDate;
                ObjSchedule.start_time = strScheduleStartTime;
                ObjSchedule.end_time = strScheduleEndTime;
                ObjSchedule.schedule_agenda = strMeetingAgenda;
                ObjSchedule.editSchedule();

                strResult = cWeb.generateJsonMessage("Successfully Updated");
            }
            catch (Exception exc)
            {
                strResult = cWeb.generateErrorJsonMessage(exc.Message);
            }

            return Content(strResult, "application/json");
        }

        /// <summary>
        /// Deletes the schedule row named by intScheduleId and reports the result as JSON.
        /// </summary>
        public ActionResult OnPostDeleteSchedule()
        {
            string strResult = "";
            try
            {
                cMeetingScheduleMgmt ObjSchedule = new cMeetingScheduleMgmt();
                ObjSchedule.schedule_id = intScheduleId;
                ObjSchedule.deleteSchedule();

                strResult = cWeb.generateJsonMessage("Successfully Deleted");
            }
            catch (Exception exc)
            {
                strResult = cWeb.generateErrorJsonMessage(exc.Message);
            }

            return Content(strResult, "application/json");
        }
        
       
        /// <summary>
        /// The attachment id comes from the attach_id query value, not from a bound property, and
        /// is passed with intMeetingId to deleteMeetingFile. A non-numeric value ends in error
        /// JSON.
        /// </summary>
        public ActionResult OnPostDeleteFile()
        {
            string strResult = "";
            try
            {
                tbm_meetingMgmt objMeetingMgmt = new tbm_meetingMgmt();
                objMeetingMgmt.intAttachId = Convert.ToInt64(Request.Query["attach_id"]);
                objMeetingMgmt.intMeetingId = intMeetingId;
                objMeetingMgmt.deleteMeetingFile();
                strResult = cWeb.generateJsonMessage("Successfully deleted");
            }
            catch (Exception exc)
            {
                strResult = cWeb.generateErrorJsonMessage(exc.Message);
            }
       
            return Content(strResult, "application/json");
        }

        /// <summary>
        /// Serves a room photo as a PNG named meetingRoom.png, read from
        /// ../uploads/homepath/meetingPhoto relative to the app base directory. Only when the
        /// session holds both user-id and login-user-id does intMeetingId switch the file: 1 or 2
        /// picks meetingRoomSmall.png and 4 picks meetingRoomSmallC.png; any other case uses
        /// meetingRoom.png.
        /// </summary>
        public ActionResult OnGetHomePicture()
        {
            var homePath = AppContext.BaseDirectory; // 基礎目錄
            var photoPath = Path.Combine(homePath, @"../uploads/homepath/meetingPhoto/meetingRoom.png");
            // 授權檢查使用 Session
            bool hasSession = HttpContext.Session.Keys.Contains("user-id") &&
                              HttpContext.Session.Keys.Contains("login-user-id");

            // 驗證 session 是否有效
            if (hasSession)
            {
                // 根據會議ID判斷會議室
                //1.小會議室A
                //2.小會議室B
                //4.小會議室C
                if (intMeetingId == 1 || intMeetingId == 2)
                {
                    photoPath = Path.Combine(homePath, @"../uploads/homepath/meetingPhoto/meetingRoomSmall.png");
                }
                if (intMeetingId == 4)
                {
                    photoPath = Path.Combine(homePath, @"../uploads/homepath/meetingPhoto/meetingRoomSmallC.png");
                }

            }
            // If the chosen file does not exist, the handler returns 204 No Content instead of an
            // image.
            if(System.IO.File.Exists(photoPath))
            {
                var fileBytes = System.IO.File.ReadAllBytes(photoPath);
                return File(fileBytes, "image/png", "meetingRoom.png");
            }

            return new NoContentResult();


        }
    }
}
