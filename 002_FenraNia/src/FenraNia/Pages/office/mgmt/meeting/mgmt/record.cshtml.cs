/*
 * Records minutes for one meeting and files its attachments. OnGet loads the meeting, its existing
 * minutes, the upload limit and any storage error for the page. OnPost takes the rich-text
 * minutes, moves each inline image still in the temp upload area into the meeting's attachment
 * folder, rewrites its src and saves the minutes. It then moves every file uploaded into the
 * strTempGuid temp folder the same way, records all files in one attachment row and queues a
 * MeetingRecord notification job. Every step picks its storage root from the storage-enable flag,
 * so that flag must read the same throughout one post.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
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
    /// Posts must carry an antiforgery token, and the user must be signed in.
    /// </summary>
    [ValidateAntiForgeryToken]
    [Authorize]
    public class recordModel : PageModel
    {
        //宣告多國語系
        private readonly IStringLocalizer<recordModel> _stringLocalizer;

        // 會議ID
        private long _meetingId;

        // 記錄內容
        private string _recordContent;

        /// <summary>
        /// Filled by OnGet for display; OnPost reloads the meeting separately when it builds the
        /// notification job.
        /// </summary>
        public Brasator.FenraNia.Office.MeetingData meetingData;

        /// <summary>
        /// Minutes already saved for this meeting, loaded by OnGet.
        /// </summary>
        public List<Brasator.FenraNia.Office.MeetingMinutesData> listRecord;

        //會議名稱
        public string strMeetingTitle;
        //發起部門名稱
        public string strDeptName;
        //發起人
        public string strUserName;
        //發起時間
        public string strCreateTime;

        // 暫存檔路徑
        private string _tempGuid;

        //是否已發佈會議記錄
        public Boolean isPosted;

        // 附檔容許最大檔案大小
        public long intMaxFileSize;

        //附件得檔案大小最大限制
        public string strAttachMaxSize;

        // 遠端儲存裝置錯誤訊息
        public string strStorageError;

        //訊息顯示
        public string strMessage;

        public recordModel(IStringLocalizer<recordModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from the "id" route or query value on both GET and POST, so the posted form must
        /// keep it.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intMeetingId
        {
            get { return this._meetingId; }
            set { this._meetingId = value; }
        }

        /// <summary>
        /// ConvertEmptyStringToNull = false keeps an empty editor as "" rather than null, so the
        /// Length check in OnPost sees 0 instead of a null reference.
        /// </summary>
        [BindProperty]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string strRecordContent
        {
            get { return this._recordContent; }
            set { this._recordContent = value; }
        }
        // 暫存檔路徑
        [BindProperty]
        public string strTempGuid
        {
            // Names the temp folder whose files OnPost attaches; a value that resolves outside the
            // temp root is replaced by a fresh GUID folder.
            get { return this._tempGuid; }
            set { this._tempGuid = value; }
        }
        /// <summary>
        /// Loads what the form shows; isPosted starts false so the page shows the entry form rather
        /// than a result.
        /// </summary>
        public void OnGet()
        {
            strAttachMaxSize = Brasator.FenraNia.Comm.File.getMaxUploadMB() + "MB";
            strStorageError = Global.getStorageError();

            //取會議資訊
            meetingData = Office.getMeetingDataById(User, intMeetingId);

            //取會議記錄
            listRecord = Brasator.FenraNia.Office.MeetingMinutes.getMeetingMinutesListById(User, intMeetingId);

            this.isPosted = false;
        }

        public void OnPost()
        {
            // Working buffer that holds the rest of the content after the current src=" while
            // scanning.
            String strContentHtml = ""; //紀錄內容

            // An empty submission skips all file work and only sets the content error message.
            if (strRecordContent.Length > 0)
            {
                // 遠端儲存裝置是否啟用
                if (Global.getStorageEnable().Equals("N"))
                {
                    // 增加檔案目錄
                    string strPath = "/data/userdata/" + Global.getClientId(User) + "/office/meeting_mgmt/";

                    // 判斷實體路徑是否存在
                    if (!System.IO.Directory.Exists(Global.strStorageDevice + strPath))
                    {
                        // The meeting attachment folder must exist before the image loop, which
                        // moves a file only when this folder is present.
                        System.IO.Directory.CreateDirectory(Global.strStorageDevice + strPath);
                    }
                }
                else
                {
                    // 增加檔案目錄
                    string strPath = "/data/userdata/" + Global.getClientId(User) + "/office/meeting_mgmt/";

                    // 判斷實體路徑是否存在
                    if (!System.IO.Directory.Exists(Global.strApplicationPath + strPath))
                    {
                        System.IO.Directory.CreateDirectory(Global.strApplicationPath + strPath);
                    }
                }
                string strAttachFileId = "";
                // 檢查富文字內容裡是否有暫存路徑的檔案，如果有表示為內容插圖，則需要轉移至附件表 且變更圖片路徑
                if (strRecordContent.IndexOf("/data/userdata/temp/") > -1)
                {
                    // 逐一檢查裡面的圖檔
                    bool isPass = false;
                    int intCount = 1;
                    int intFrom = 0;
                    // Scans every src="..." in order: intFrom moves 5 characters past the start of
                    // the one just handled so IndexOf finds the next, and the loop ends when no
                    // src=" or no closing quote remains.
                    while (isPass == false)
                    {
                        // 找出開頭位置
                        int start = strRecordContent.IndexOf("src=\"", intFrom);
                        if (start > -1)
                        {
                            // 切除參數之前部分
                            strContentHtml = strRecordContent.Substring(start + 5);

                            // 找出結束位置
                            int end = strContentHtml.IndexOf("\"");
                            if (end > -1)
                            {
                                // 取得完整路徑
                                string strSrc = strContentHtml.Substring(0, end);
                                string[] arrSrc1 = strSrc.Split("?");
                                // Drops the query string and keeps the path from "temp/" on, e.g.
                                // "/data/userdata/temp/webapp/abc/pic.png?v=1" becomes
                                // "temp/webapp/abc/pic.png", which splits into temp, webapp, abc
                                // and pic.png.
                                string strSrc1 = arrSrc1[0].Substring(arrSrc1[0].IndexOf("/temp/") + 1);

                                // 出現官方網站繞過圖片不備份
                                if (strSrc.IndexOf("/images/logo.png") > -1)
                                {
                                    // The site logo is left where it is and not copied into the
                                    // attachments.
                                    intCount++;
                                    intFrom = start + 5;
                                }
                                else
                                {
                                    if (strSrc.IndexOf("data/userdata/temp") > -1)
                                    {
                                        string strPath = "/data/userdata/temp/webapp/";

                                        // 遠端儲存裝置是否啟用
                                        if (!Global.getStorageEnable().Equals("N"))
                                            strPath = "/temp/webapp/";

                                        // 再按照 / 分割 : [0]為temp [1]為webapp [2]為暫存資料夾 [3]為檔名
                                        var arrPath = strSrc1.Split('/');
                                        // isFileNamePart limits the folder and file segments to
                                        // single names, so the move source stays inside the temp
                                        // webapp folder.
                                        if (arrPath[3] != null && isFileNamePart(arrPath[2]) && isFileNamePart(arrPath[3]))
                                        {


                                            // 判斷附件路徑是否存在
                                            if (System.IO.Directory.Exists((Global.getStorageEnable().Equals("N") ? Global.strStorageDevice : Global.strApplicationPath) + "/data/userdata/" + Global.getClientId(User) + "/office/meeting_mgmt/"))
                                            {
                                                //檔名加入OID 判斷目標路徑是否有同名檔
                                                string strFileId = Brasator.FenraNia.Comm.File.getNewFileId() + Path.GetExtension(arrPath[3]);//新的檔名
                                                // The image gets a new file id with its original
                                                // extension and is moved into the meeting folder; it
                                                // is then appended to strAttachFileId as
                                                // "newId|?|originalName|!|", where |?| separates the
                                                // two names and |!| ends the entry.
                                                System.IO.File.Move((Global.getStorageEnable().Equals("N") ? Global.strStorageDevice : Global.strApplicationPath) + strPath + arrPath[2] + "/" + arrPath[3], (Global.getStorageEnable().Equals("N") ? Global.strStorageDevice : Global.strApplicationPath) + "/data/userdata/" + Global.getClientId(User) + "/office/meeting_mgmt/" + strFileId);
                                                strAttachFileId += strFileId + "|?|" + arrPath[3] + "|!|";
                                                // 替換成附檔路徑
                                                strRecordContent = strRecordContent.Replace("/data/userdata/temp/webapp/" + arrPath[2] + "/" + arrPath[3], "/data/userdata/" + Global.getClientId(User) + "/office/meeting_mgmt/" + strFileId);
                                                intFrom = start + 5;
                                            }
                                        }
                                        else
                                        {
                                            intFrom = start + 5;
                                        }
                                    }
                                    else
                                    {
                                        intFrom = start + 5;
                                        intCount++;
                                    }
                                }
                            }
                            else
                            {
                                isPass = true;
                            }
                        }
                        else
                        {
                            isPass = true;
                        }
                    }
                }

                // 記錄內容
                // 寫入session
                this.HttpContext.Session.SetString("RecordContent", strRecordContent);

                // 若無實際附檔須先剔除附檔編號 || 若有實際附檔須附加附檔編號
                if (strAttachFileId.IndexOf("|?|") > -1)
                {
                    // When any file was collected, a line saying the minutes are in the attachment
                    // is added after every closing paragraph tag.
                    strRecordContent = strRecordContent.Replace("</p>", "<br /><p>會議記錄內容如附檔!!</p>");
                }
                else
                {
                    strRecordContent = strRecordContent.Remove(strRecordContent.Length - 1, 1);
                }

                // 增加會議記錄
                Brasator.FenraNia.Office.MeetingMinutes minutes = new Brasator.FenraNia.Office.MeetingMinutes();
                minutes.intForeignId = intMeetingId;
                minutes.strContent = strRecordContent;
                // insert returns the new record id; only a positive id goes on to attachments,
                // notification and clearing the session.
                long intLocalInfoId = minutes.insert(User);
                if (intLocalInfoId > 0)
                {
                    // 增加檔案暫存目錄
                    string strPath = "/data/userdata/" + Global.getClientId(User) + "/office/meeting_mgmt/";

                    // 暫存檔資料夾路徑
                    string strTempPath = "/data/userdata/temp/" + this.strTempGuid + "/";
                    // A strTempGuid that is empty or resolves outside the temp root is replaced by
                    // a new, empty GUID folder, so files are only ever collected from under
                    // /data/userdata/temp/.
                    if (!isInsideTempFolder(strTempPath))
                        strTempPath = "/data/userdata/temp/" + Guid.NewGuid().ToString("N") + "/";
                    // The temp folder is created if missing, so GetFiles and the final Delete
                    // always have a directory to work on.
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
                        // 判斷實體路徑是否存在
                        if (!System.IO.Directory.Exists(Global.strApplicationPath + strTempPath))
                        {
                            System.IO.Directory.CreateDirectory(Global.strApplicationPath + strTempPath);
                        }
                    }

                    // 判斷暫存檔實體路徑是否存在
                    if ((Global.getStorageEnable().Equals("N") && System.IO.Directory.Exists(Global.strStorageDevice + strTempPath)) || (!Global.getStorageEnable().Equals("N") && System.IO.Directory.Exists(Global.strApplicationPath + strTempPath)))
                    {

                        String[] strFiles;

                        // 取得暫存檔目錄內所有檔案
                        strFiles = Directory.GetFiles((Global.getStorageEnable().Equals("N") ? Global.strStorageDevice : Global.strApplicationPath) + strTempPath);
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
                            // One row holds both the inline images and the uploaded files, because
                            // strAttachFileId already carries the images' entries.
                            attach.strAttachmentFileId = strAttachFileId;
                            // The editor id is "U" followed by the Sid claim.
                            attach.strEditorOrgId = "U" + User.FindFirst(ClaimTypes.Sid).Value;
                            attach.dtEditTime = Global.getCurrentTime(User); //記錄時間
                            // Counts every character plus each '|' once more, e.g. "a|?|b.png|!|"
                            // has 12 characters and four bars, giving 16.
                            attach.intAttachmentFileLength = strAttachFileId.Length + strAttachFileId.Count(c => c == '|');
                            // Above 2 MB (2,097,152) the row goes through insert with
                            // "COMM_ATTACH_LONG".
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
                    System.IO.Directory.Delete((Global.getStorageEnable().Equals("N") ? Global.strStorageDevice : Global.strApplicationPath) + strTempPath, true);
                    this.strMessage = "新增會議記錄成功!!";

                    // The notification job is built from a fresh read of the meeting and queued
                    // with the "MeetingRecord" kind, then UpdateWorkerCount(2) is called on the
                    // scheduler.
                    MeetingNotifyJob job = new(User, Office.getMeetingDataById(User, intMeetingId), "MeetingRecord");
                    MeetingJobScheduler.Enqueue(job);
                    MeetingJobScheduler.UpdateWorkerCount(2);

                    //session清空
                    this.HttpContext.Session.Remove("RecordContent");
                }
                else
                {
                    this.strMessage = "新增會議記錄失敗!!";
                }
                // isPosted is set whether the insert succeeded or failed, so the page shows
                // strMessage either way.
                this.isPosted = true;
            }
            else
            {
                this.strMessage = "新增會議記錄內容錯誤!!";
            }
        }

        /// <summary>
        /// Resolves both paths to full form and requires the temp path to lie strictly under the
        /// temp root: "abc/" passes, while an empty guid (the root itself) or "../x/" does not.
        /// </summary>
        private static bool isInsideTempFolder(string strTempPath)
        {
            string strBase = Global.getStorageEnable().Equals("N") ? Global.strStorageDevice : Global.strApplicationPath;
            string strRoot = Path.GetFullPath(strBase + "/data/userdata/temp/");
            string strFull = Path.GetFullPath(strBase + strTempPath);
            return strFull.Length > strRoot.Length && strFull.StartsWith(strRoot, StringComparison.Ordinal);
        }

        private static bool isFileNamePart(string strName)
        {
            // Accepts only a single path segment; empty, ".", ".." and anything with a directory
            // separator are rejected, the last because Path.GetFileName returns a shorter string
            // for it.
            return !string.IsNullOrEmpty(strName) && strName != "." && strName != ".." && Path.GetFileName(strName) == strName;
        }


    }
}
