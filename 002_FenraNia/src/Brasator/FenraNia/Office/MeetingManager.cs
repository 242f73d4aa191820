/*
 * Reads meetings for the user pages and writes a user's minutes of a meeting together with their
 * files. MeetingMinutesManager builds a ClaimsPrincipal from the group and user ids and writes or
 * changes the row through MeetingMinutes. It then moves the temp files and records them all in one
 * Attach row.
 */
using System.Data;
using System.Security.Claims;
using Brasator.FenraNia.Comm;
using Brasator.Framework;

// The meetings as the user pages read them (fl_meeting, over meeting management's tables) and their minutes.
namespace Brasator.FenraNia.Office
{
    public class MeetingManager
    {
        /// <summary>The meetings (fl_meeting a, with b.meetingRoomName) that the condition strWhere ("and ...") keeps, latest first.</summary>
        public DataTable GetDataTable(string strGroupId, string strWhere, params object[] args)
        {
            // strWhere is appended after WHERE 1 = 1, so it must start with "and" and refer to its
            // values as @0, @1 and so on, in args order.
            return SqlDb.Query("SELECT a.*, b.meetingRoomName FROM fl_meeting a LEFT JOIN fl_meeting_room b ON a.meetingRoomId = b.meetingRoomId WHERE 1 = 1 " + strWhere + " ORDER BY a.beginTime DESC", args);
        }
    }

    /// <summary>A user's minutes of a meeting, kept as MeetingMinutes, with the files of the temp area as the meeting's "MeetingMinutes" files.</summary>
    public class MeetingMinutesManager
    {
        /// <summary>
        /// Set only on failure and never cleared, so they hold this instance's last failure;
        /// ERROR02 leaves Message unset.
        /// </summary>
        public string ResultCode;
        public string Message;

        public bool Insert(string strGroupId, long intUserId, long intMeetingId, string strContent, string strTempGuid)
        {
            if (string.IsNullOrWhiteSpace(strContent))
            {
                ResultCode = "ERROR02";
                return false;
            }
            ClaimsPrincipal user = User(strGroupId, intUserId);
            new MeetingMinutes { intForeignId = intMeetingId, strContent = strContent }.insert(user);
            SaveFiles(user, intUserId, intMeetingId, strTempGuid);
            return true;
        }

        public bool Update(string strGroupId, long intUserId, long intMeetingId, string strContent, string strTempGuid)
        {
            if (string.IsNullOrWhiteSpace(strContent))
            {
                ResultCode = "ERROR02";
                return false;
            }
            ClaimsPrincipal user = User(strGroupId, intUserId);
            // Finds the user's minutes by comparing from_user_id with "U" plus the id, the form
            // that insert stores. When there are several, the one with the lowest oid is changed.
            MeetingMinutesData minutes = MeetingMinutes.getMeetingMinutesListById(user, intMeetingId).FirstOrDefault(m => m.strFromUserId == "U" + intUserId);
            if (minutes == null)
            {
                ResultCode = "ERROR01";
                Message = "You have written no minutes of this meeting.";
                return false;
            }
            new MeetingMinutes { oid = minutes.Oid, strContent = strContent }.update(user);
            SaveFiles(user, intUserId, intMeetingId, strTempGuid);
            return true;
        }

        static ClaimsPrincipal User(string strGroupId, long intUserId)
        {
            // Carries only the Sid claim, which MeetingMinutes reads, and DomainName, with a null
            // group given as "".
            return new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Sid, intUserId.ToString()), new Claim("DomainName", strGroupId ?? "")]));
        }

        /// <summary>Moves the temp area's files to {storage}/data/userdata/{client}/office/meeting_mgmt/{file id}.</summary>
        static void SaveFiles(ClaimsPrincipal user, long intUserId, long intMeetingId, string strTempGuid)
        {
            string strAttachFileId = "";
            foreach (string strFile in FileManager.TempFiles(strTempGuid))
            {
                string strFileId = Comm.File.getNewFileId();
                string strPath = global::Code.tbm_meetingMgmt.FilePath(Global.getClientId(user), strFileId);
                // File.Move does not create folders, so the target folder is made first; a target
                // file that already exists makes Move throw.
                Directory.CreateDirectory(Path.GetDirectoryName(strPath));
                System.IO.File.Move(strFile, strPath);
                // Each file adds "id|?|name|!|", so two files give "id1|?|a.pdf|!|id2|?|b.doc|!|",
                // recorded in one Attach row. With no files, no row is written.
                strAttachFileId += strFileId + "|?|" + Path.GetFileName(strFile) + "|!|";
            }
            if (strAttachFileId != "")
                new Attach { strFormName = "MeetingMinutes", intForeignId = intMeetingId, strAttachmentFileId = strAttachFileId, strEditorOrgId = "U" + intUserId, dtEditTime = DateTime.Now }.insert(user);
        }
    }
}
