/*
 * Creates a meeting booking from a form. OnGet fills the room list with the resources in category
 * 2 that the user manages and presets isPublished to true. OnPost rebuilds that list, requires a
 * ToId, and checks that the room is free for the chosen span. It then adds the meeting and moves
 * any files uploaded to the temp folder named by strTempGuid into the client's meeting folder
 * under new file ids. Those files are recorded as one attachment row, the temp folder is deleted,
 * and a notification job is queued. The single-day and multi-day branches repeat the same file
 * steps and differ only in how the end time is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Claims;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using Brasator.FenraNia.Office;


namespace FenraNia.Pages.office.mgmt.meeting.mgmt
{
    /// <summary>
    /// POSTs need a valid antiforgery token and only signed-in users reach the page; every bound
    /// property below reads and writes a private field, so those fields hold the posted form
    /// between binding and OnPost.
    /// </summary>
    [ValidateAntiForgeryToken]
    [Authorize]
    public class newModel : PageModel
    {
        //宣告多國語系
        private readonly IStringLocalizer<newModel> _stringLocalizer;

        //儲存接收者id
        private string _toId;
        //儲存與會人員
        private string _attendee;
        //儲存客戶
        private string _guest;

        //儲存所選會議室
        private int _roomId;
        //儲存會議室
        private List<SelectListItem> _roomList;

        //儲存多公文程序附檔容許檔數量上限
        public long intMaxFileSize;
        //附件檔案大小最大限制
        public string strAttachMaxSize;

        //是否多日會議
        private Boolean _isMultiDay;
        //儲存開始日期
        private string _startDate;
        //儲存開始時間
        private string _startTime;
        //儲存結束時間
        private string _endTime;
        //儲存會議標題
        private string _title;
        //儲存內容
        private string _meetingContent;
        //儲存是否發佈
        private Boolean _isPublished;
        //儲存暫存檔名
        private string _tempGuid;

        // 訊息
        public string strMessage;

        // 是否已送出
        public bool isPost = false;

        // 遠端儲存裝置錯誤訊息
        public string strStorageError;

        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// OnPost only checks that this bound copy is not null, while addMeeting is given
        /// Request.Form["ToId"] read straight from the form.
        /// </summary>
        [BindProperty]
        public string ToId {
            get { return this._toId; }
            set { this._toId = value; }
        }

        [BindProperty]
        public string Attendee
        {
            get { return this._attendee; }
            set { this._attendee = value; }
        }


        [BindProperty]
        public string strGuest
        {
            get { return this._guest; }
            set { this._guest = value; }
        }

        /// <summary>
        /// Bound as an int, so a missing or non-numeric room leaves 0, and 0 is still passed to
        /// checkUsable.
        /// </summary>
        [BindProperty]
        public int intRoomId {
            get { return this._roomId; }
            set { this._roomId = value; }
        }

        /// <summary>
        /// Bound on POST too, but OnPost rebuilds the list from the resource lookup before anything
        /// reads it, so posted items never survive.
        /// </summary>
        [BindProperty]
        public List<SelectListItem> listRoomId
        {
            get { return this._roomList; }
            set { this._roomList = value; }
        }

        /// <summary>
        /// IsMultiDay decides how strEndTime is read: as a full end date or date-time for a
        /// multi-day meeting, or as a time of day joined to strStartDate otherwise.
        /// </summary>
        [BindProperty]
        public Boolean IsMultiDay
        {
            get { return this._isMultiDay; }
            set { this._isMultiDay = value; }
        }
        [BindProperty]
        public String strStartDate {
            get { return this._startDate; }
            set { this._startDate = value; }
        }

        [BindProperty]
        public string strStartTime
        {
            get { return this._startTime; }
            set { this._startTime = value; }
        }

        [BindProperty]
        public string strEndTime
        {
            get { return this._endTime; }
            set { this._endTime = value; }
        }

        [BindProperty]
        public string strTitle
        {
            get { return this._title; }
            set { this._title = value; }
        }

        [BindProperty]
        public string strMeetingContent
        {
            get { return this._meetingContent; }
            set { this._meetingContent = value; }
        }

        /// <summary>
        /// A POST without this field keeps the backing default false; only OnGet presets it to true
        /// for the blank form.
        /// </summary>
        [BindProperty]
        public bool isPublished
        {
            get { return this._isPublished; }
            set { this._isPublished = value; }
        }

        // 暫存檔
        [BindProperty]
        public string strTempGuid
        {
            // The posted guid becomes a folder name under /data/userdata/temp/, and OnPost passes
            // it through isInsideTempFolder before touching that folder.
            get { return this._tempGuid; }
            set { this._tempGuid = value; }
        }


        /// <summary>
        /// Prepares the blank form: the size limits and storage error text for the upload widget,
        /// the room list, and isPublished preset to true.
        /// </summary>
        public void OnGet()
        {
            // 初始化最大複數附檔數量
            intMaxFileSize = 8192000 ;
            // Read only on GET; a POST that redisplays the form leaves strStorageError,
            // intMaxFileSize and strAttachMaxSize at their defaults.
            strStorageError = Global.getStorageError();
            
            strAttachMaxSize = Brasator.FenraNia.Comm.File.getMaxUploadMB() + "MB";

            //會議室
            listRoomId = new List<SelectListItem>();
            // 列出經理人的會議室資源
            List<Brasator.FenraNia.Office.Resource> resourceList = Brasator.FenraNia.Office.Resource.getResourcesByCategoryManager(User, 2, User.FindFirst(ClaimTypes.Sid).Value);
            // Each room the user manages becomes one option, with the resource id as the value and
            // its title as the text.
            foreach (Brasator.FenraNia.Office.Resource resource in resourceList)
            {
                listRoomId.Add(new SelectListItem { Value = resource.Id.ToString(), Text = resource.strTitle });
            }

            isPublished = true;
        }

        /// <summary>
        /// Checks run in a fixed order: no ToId, then a room conflict, then, for multi-day
        /// meetings, an end before the start. Each failure sets isPost false and its own message.
        /// The meeting is stored and files are handled only after all checks pass.
        /// </summary>
        public void OnPost()
        {
            //會議室
            listRoomId = new List<SelectListItem>();
            // 列出經理人的會議室資源
            List<Brasator.FenraNia.Office.Resource> resourceList = Brasator.FenraNia.Office.Resource.getResourcesByCategoryManager(User, 2, User.FindFirst(ClaimTypes.Sid).Value);
            // Rebuilt exactly as in OnGet so the redisplayed form keeps its room options whatever
            // the outcome.
            foreach (Brasator.FenraNia.Office.Resource resource in resourceList)
            {
                listRoomId.Add(new SelectListItem { Value = resource.Id.ToString(), Text = resource.strTitle });
            }

            // Only null counts as no recipient, and an empty posted ToId binds as null because
            // model binding turns empty strings into null by default. The end passed to
            // checkUsable is strEndTime alone for a multi-day meeting and strStartDate plus
            // strEndTime otherwise. Convert.ToDateTime throws FormatException when either text is
            // not a date.
            if (ToId != null)
            {
                // 判斷會議室是否可使用
                bool isUseableMeetingRoom = Brasator.FenraNia.Office.MeetingSchedule.checkUsable(User, intRoomId, Convert.ToDateTime(strStartDate + " " + strStartTime), Convert.ToDateTime(IsMultiDay ? strEndTime : strStartDate + " " + strEndTime), 0);
                // 判斷會議室是否可使用
                if (isUseableMeetingRoom)
                {
                    //多日會議判斷結束日期是否比開始日期晚
                    if (IsMultiDay)
                    {
                        // The start is taken from the date alone, at midnight, so an end on the
                        // same day at any hour passes the order check below.
                        DateTime startDateTime = Convert.ToDateTime(strStartDate);
                        DateTime endDateTime = Convert.ToDateTime(strEndTime);
                        // An end before the start skips everything below, so no meeting is stored
                        // and no files move.
                        if (startDateTime <= endDateTime)
                        {
                            // 產生會議室規劃
                            long intMeetingId = Brasator.FenraNia.Office.MeetingSchedule.addMeeting(User, intRoomId, Convert.ToDateTime(strStartDate + " " + strStartTime), Convert.ToDateTime(strEndTime), strTitle, strMeetingContent, Request.Form["ToId"], isPublished);

                            // Any id above -1, 0 included, is taken as a stored meeting; otherwise
                            // no files move and the failure text is shown.
                            if (intMeetingId > -1)
                            {
                                // 增加檔案暫存目錄
                                string strPath = "/data/userdata/" + Global.getClientId(User) + "/office/meeting_mgmt/";

                                // 暫存檔資料夾路徑
                                string strTempPath = "/data/userdata/temp/" + this.strTempGuid + "/";
                                // A guid whose full path does not lie strictly inside the temp
                                // root, such as one containing "..", is replaced by a new random
                                // folder, which is then created empty.
                                if (!isInsideTempFolder(strTempPath))
                                    strTempPath = "/data/userdata/temp/" + Guid.NewGuid().ToString("N") + "/";
                                // getStorageEnable returning "N" selects strStorageDevice as the
                                // base for both folders, and any other value selects
                                // strApplicationPath. The same choice is repeated in every path
                                // below and in isInsideTempFolder, so they must stay in step.
                                if (Global.getStorageEnable().Equals("N"))
                                {
                                    // 判斷實體路徑是否存在
                                    if (!System.IO.Directory.Exists(Global.strStorageDevice + strTempPath))
                                    {
                                        // Creating the temp folder even when nothing was uploaded
                                        // lets the later GetFiles and recursive Delete run without
                                        // a missing-folder error.
                                        System.IO.Directory.CreateDirectory(Global.strStorageDevice + strTempPath);
                                    }

                                    // 判斷目標實體路徑是否存在
                                    if (!System.IO.Directory.Exists(Global.strStorageDevice + strPath))
                                    {
                                        // The client's meeting_mgmt folder is where the files are
                                        // moved, so it must exist before File.Move runs.
                                        System.IO.Directory.CreateDirectory(Global.strStorageDevice + strPath);
                                    }
                                }
                                else
                                {
                                    if (!System.IO.Directory.Exists(Global.strApplicationPath + strTempPath))
                                    {
                                        System.IO.Directory.CreateDirectory(Global.strApplicationPath + strTempPath);
                                    }

                                    // 判斷目標實體路徑是否存在
                                    if (!System.IO.Directory.Exists(Global.strApplicationPath + strPath))
                                    {
                                        System.IO.Directory.CreateDirectory(Global.strApplicationPath + strPath);
                                    }
                                }

                                // Collects every moved file as fileId|?|name|!|, so two files give
                                // id1|?|a.pdf|!|id2|?|b.doc|!|.
                                string strAttachFileId = "";

                                // 判斷暫存檔實體路徑是否存在
                                if ((Global.getStorageEnable().Equals("N") && System.IO.Directory.Exists(Global.strStorageDevice + strTempPath)) || (!Global.getStorageEnable().Equals("N") && System.IO.Directory.Exists(Global.strApplicationPath + strTempPath)))
                                {
                                    String[] strFiles;
                                    // GetFiles lists only the top level of the temp folder; files
                                    // in subfolders are not moved and are removed with the folder
                                    // at the end.
                                    strFiles = Directory.GetFiles(Global.getStorageEnable().Equals("N") ? Global.strStorageDevice + strTempPath : Global.strApplicationPath + strTempPath);
                                    if (strFiles != null)
                                    {
                                        // One Attach object collects all files, so a single
                                        // attachment row is inserted for the meeting even when the
                                        // folder is empty, and then its id list is empty.
                                        Brasator.FenraNia.Comm.Attach attach = new Brasator.FenraNia.Comm.Attach();
                                        foreach (var item in strFiles)
                                        {
                                            FileInfo fileInfo = new FileInfo(item);
                                            if (fileInfo.Exists)
                                            {
                                                string strFileName = Path.GetFileName(item);
                                                // Each file is stored under a new id from
                                                // getNewFileId with no name or extension, so the
                                                // original name survives only in the id list.
                                                string strFileId = Brasator.FenraNia.Comm.File.getNewFileId();
                                                // File.Move throws IOException if the destination
                                                // already exists; the meeting has already been
                                                // stored by then, so such an error comes after
                                                // addMeeting.
                                                System.IO.File.Move((Global.getStorageEnable().Equals("N") ? Global.strStorageDevice : Global.strApplicationPath) + strTempPath + strFileName, (Global.getStorageEnable().Equals("N") ? Global.strStorageDevice : Global.strApplicationPath) + strPath + strFileId);
                                                strAttachFileId += strFileId + "|?|" + strFileName + "|!|";
                                            }
                                        }
                                        // The files are tied to the meeting id under the form name
                                        // MeetingMinutes, and the editor is recorded as U followed
                                        // by the user's Sid.
                                        attach.strFormName = "MeetingMinutes";
                                        attach.intForeignId = intMeetingId;
                                        attach.strAttachmentFileId = strAttachFileId;
                                        attach.strEditorOrgId = "U" + User.FindFirst(ClaimTypes.Sid).Value;
                                        attach.dtEditTime = Global.getCurrentTime(User); //記錄時間
                                        // The length is the text length plus one for each pipe:
                                        // id1|?|a.pdf|!| is 14 characters with 4 pipes, giving 18.
                                        attach.intAttachmentFileLength = strAttachFileId.Length + strAttachFileId.Count(c => c == '|');
                                        // 判斷是否為大檔案
                                        if (attach.intAttachmentFileLength > (1024 * 1024 * 2))
                                        {
                                            // Lengths above 1024 * 1024 * 2 = 2097152 pass
                                            // COMM_ATTACH_LONG as insert's second argument;
                                            // shorter ones use the one-argument insert.
                                            attach.insert(User, "COMM_ATTACH_LONG");
                                        }
                                        else
                                        {
                                            attach.insert(User);
                                        }
                                    }
                                }
                                // 刪除暫存檔目錄
                                Directory.Delete((Global.getStorageEnable().Equals("N") ? Global.strStorageDevice : Global.strApplicationPath) + strTempPath, true);

                                // 判斷是否為發佈會議記錄
                                if (isPublished)
                                {
                                    // The job carries the meeting reloaded after storing, with
                                    // MeetingRecord as the job type when published and Meeting
                                    // otherwise.
                                    MeetingNotifyJob job = new(User, Brasator.FenraNia.Office.MeetingData.getMeetingDataById(User, intMeetingId), "MeetingRecord");
                                    MeetingJobScheduler.Enqueue(job);
                                    // The worker count is set to 2 after each enqueue, in both
                                    // branches.
                                    MeetingJobScheduler.UpdateWorkerCount(2);
                                }
                                else
                                {
                                    MeetingNotifyJob job = new(User, Brasator.FenraNia.Office.MeetingData.getMeetingDataById(User, intMeetingId), "Meeting");
                                    MeetingJobScheduler.Enqueue(job);
                                    MeetingJobScheduler.UpdateWorkerCount(2);
                                }
                                // isPost true marks success for the view; every failure path sets
                                // it false and writes its own message.
                                this.isPost = true;
                                this.strMessage = "會議申請成功!!";
                            }
                            else
                            {
                                this.isPost = false;
                                this.strMessage = "新增會議申請資料失敗!!";
                            }
                        }
                        else
                        {
                            this.isPost = false;
                            // Shown when the multi-day end date is earlier than the start date.
                            this.strMessage = "次數輸入錯誤!!";
                        }
                    }
                    else
                    {
                        // 產生會議室規劃
                        long intMeetingId = Brasator.FenraNia.Office.MeetingSchedule.addMeeting(User, intRoomId, Convert.ToDateTime(strStartDate + " " + strStartTime), Convert.ToDateTime(strStartDate + " " + strEndTime), strTitle, strMeetingContent, Request.Form["ToId"], isPublished);

                        // Single-day branch: the same steps as the multi-day branch, with the end
                        // built from strStartDate and strEndTime, so any change to the file
                        // handling has to be made in both places.
                        if (intMeetingId > -1)
                        {
                            // 增加檔案暫存目錄
                            string strPath = "/data/userdata/" + Global.getClientId(User) + "/office/meeting_mgmt/";

                            // 暫存檔資料夾路徑
                            string strTempPath = "/data/userdata/temp/" + this.strTempGuid + "/";
                            // Same guard as in the multi-day branch: a guid that leaves the temp
                            // root is replaced by a new, empty folder.
                            if (!isInsideTempFolder(strTempPath))
                                strTempPath = "/data/userdata/temp/" + Guid.NewGuid().ToString("N") + "/";
                            if (Global.getStorageEnable().Equals("N"))
                            {
                                // 判斷實體路徑是否存在
                                if (!System.IO.Directory.Exists(Global.strStorageDevice + strTempPath))
                                {
                                    System.IO.Directory.CreateDirectory(Global.strStorageDevice + strTempPath);
                                }

                                // 判斷目標實體路徑是否存在
                                if (!System.IO.Directory.Exists(Global.strStorageDevice + strPath))
                                {
                                    System.IO.Directory.CreateDirectory(Global.strStorageDevice + strPath);
                                }
                            }
                            else
                            {
                                if (!System.IO.Directory.Exists(Global.strApplicationPath + strTempPath))
                                {
                                    System.IO.Directory.CreateDirectory(Global.strApplicationPath + strTempPath);
                                }

                                // 判斷目標實體路徑是否存在
                                if (!System.IO.Directory.Exists(Global.strApplicationPath + strPath))
                                {
                                    System.IO.Directory.CreateDirectory(Global.strApplicationPath + strPath);
                                }
                            }

                            string strAttachFileId = "";

                            // 判斷暫存檔實體路徑是否存在
                            if ((Global.getStorageEnable().Equals("N") && System.IO.Directory.Exists(Global.strStorageDevice + strTempPath)) || (!Global.getStorageEnable().Equals("N") && System.IO.Directory.Exists(Global.strApplicationPath + strTempPath)))
                            {
                                String[] strFiles;
                                strFiles = Directory.GetFiles(Global.getStorageEnable().Equals("N") ? Global.strStorageDevice + strTempPath : Global.strApplicationPath + strTempPath);
                                if (strFiles != null)
                                {
                                    Brasator.FenraNia.Comm.Attach attach = new Brasator.FenraNia.Comm.Attach();
                                    foreach (var item in strFiles)
                                    {
                                        FileInfo fileInfo = new FileInfo(item);
                                        if (fileInfo.Exists)
                                        {
                                            string strFileName = Path.GetFileName(item);//檔名
                                            string strFileId = Brasator.FenraNia.Comm.File.getNewFileId();//新的檔名
                                            System.IO.File.Move((Global.getStorageEnable().Equals("N") ? Global.strStorageDevice : Global.strApplicationPath) + strTempPath + strFileName, (Global.getStorageEnable().Equals("N") ? Global.strStorageDevice : Global.strApplicationPath) + strPath + strFileId);
                                            strAttachFileId += strFileId + "|?|" + strFileName + "|!|";
                                        }
                                    }
                                    attach.strFormName = "MeetingMinutes";
                                    attach.intForeignId = intMeetingId;
                                    attach.strAttachmentFileId = strAttachFileId;
                                    attach.strEditorOrgId = "U" + User.FindFirst(ClaimTypes.Sid).Value;
                                    attach.dtEditTime = Global.getCurrentTime(User); //記錄時間
                                    // Same length rule as above, text length plus one per pipe,
                                    // checked against 2097152.
                                    attach.intAttachmentFileLength = strAttachFileId.Length + strAttachFileId.Count(c => c == '|');
                                    if (attach.intAttachmentFileLength > (1024 * 1024 * 2))
                                    {
                                        attach.insert(User, "COMM_ATTACH_LONG");
                                    }
                                    else
                                    {
                                        attach.insert(User);
                                    }
                                }
                            }
                            // 刪除暫存檔目錄
                            Directory.Delete((Global.getStorageEnable().Equals("N") ? Global.strStorageDevice : Global.strApplicationPath) + strTempPath, true);

                            // 判斷是否為發佈會議記錄
                            if (isPublished)
                            {
                                MeetingNotifyJob job = new(User, Brasator.FenraNia.Office.MeetingData.getMeetingDataById(User, intMeetingId), "MeetingRecord");
                                MeetingJobScheduler.Enqueue(job);
                                MeetingJobScheduler.UpdateWorkerCount(2);
                            }
                            else
                            {
                                MeetingNotifyJob job = new(User, Brasator.FenraNia.Office.MeetingData.getMeetingDataById(User, intMeetingId), "Meeting");
                                MeetingJobScheduler.Enqueue(job);
                                MeetingJobScheduler.UpdateWorkerCount(2);
                            }
                            this.isPost = true;
                            this.strMessage = "會議申請成功!!";
                        }
                        else
                        {
                            this.isPost = false;
                            this.strMessage = "新增會議申請資料失敗!!";
                        }
                    }
                }
                else
                {
                    this.isPost = false;
                    // Reached when checkUsable reports the room as taken; at this point the
                    // multi-day date order has not yet been checked.
                    this.strMessage = "會議室資源牴觸!!";
                }
            }
            else
            {
                this.isPost = false;
                // Reached when no ToId was posted; no room check, storage or file move happens.
                this.strMessage = "請選擇發送對象!!";
            }
        }

        /// <summary>
        /// Resolves the temp root and the candidate under the active storage base, and accepts the
        /// candidate only if it lies strictly below the root. A guid abc resolves to the root plus
        /// abc/ and passes, while ".." resolves to the folder above the root and fails.
        /// </summary>
        private static bool isInsideTempFolder(string strTempPath)
        {
            string strBase = Global.getStorageEnable().Equals("N") ? Global.strStorageDevice : Global.strApplicationPath;
            string strRoot = Path.GetFullPath(strBase + "/data/userdata/temp/");
            string strFull = Path.GetFullPath(strBase + strTempPath);
            // The ordinal comparison is case-sensitive, so a path that differs from the root only
            // in letter case is rejected.
            return strFull.Length > strRoot.Length && strFull.StartsWith(strRoot, StringComparison.Ordinal);
        }
    }
}
