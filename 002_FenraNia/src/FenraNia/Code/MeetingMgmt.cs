/*
 * Reads and writes meeting rooms, meetings, their schedule slots and attached files, and turns the
 * results into the JSON answers that pages send. Each entity class takes its inputs in public
 * fields that the caller sets before calling a method, and each method runs SQL through SqlDb.
 * Readers wrap their table in a DataSet named by cDB.Set. cDB.RunProcSQLMulti calls several
 * readers by name and merges their tables, and cWeb.generateJsonMessage encodes the merged set
 * through JsonHelper. Deleting a meeting removes its files first, then its slots, then its row.
 */
using System.Data;
using System.Net;
using System.Text;
using System.Text.Json;
using FenraNia.Code;

// The meeting management data layer (namespace Code): rooms, meetings, their slots and files. Id lists are "1-2".
namespace Code
{
    public static class cSite
    {
        /// <summary>
        /// Default page length; cMeetingMgmt.fetch starts from it.
        /// </summary>
        public static int defPageSize = 10;
        public static int defPagerStyle = 0;
    }

    public static class cCommon
    {
        public static string getExceptionMessage(Exception exc)
        {
            // Takes the inner exception first, because MethodInfo.Invoke in RunProcSQLMulti wraps
            // what the called reader threw in a TargetInvocationException whose own message says
            // little.
            return exc.InnerException?.Message ?? exc.Message;
        }
    }

    public static class cKey
    {
        /// <summary>
        /// Expression-bodied, so it reads Global.strLoginUserId on every access rather than once.
        /// </summary>
        public static string strLoginUserId => Global.strLoginUserId;
    }

    /// <summary>The JSON answers of the pages' handlers: {"result":true,"data":{table:[rows]}} or {"result":false,"message":...}.</summary>
    public static class cWeb
    {
        public static string generateJsonMessage(DataSet ds)
        {
            // JsonHelper.Encode already returns JSON, so it is spliced in as raw text; serializing
            // it again would turn it into a quoted string.
            return "{\"result\":true,\"data\":" + JsonHelper.Encode(ds) + "}";
        }

        public static string generateJsonMessage(string strMessage)
        {
            // A success answer that carries text instead of data; errors go through
            // generateErrorJsonMessage with result false.
            return JsonSerializer.Serialize(new { result = true, message = strMessage });
        }

        public static string generateErrorJsonMessage(string strMessage)
        {
            return JsonSerializer.Serialize(new { result = false, message = strMessage });
        }

        /// <summary>Links to the pages 0..intTotal; each calls the script of strTemplate with its number in place of |page.</summary>
        public static string displayJsPager(int intCurrent, int intTotal, string strTemplate, int intStyle)
        {
            StringBuilder sb = new StringBuilder();
            // The bound includes intTotal, so it is the last page index, not the page count. With
            // intCurrent 1, intTotal 2 and template "go(|page)", the output is a link
            // "javascript:go(0)" labelled 1, a bold 2, and a link "javascript:go(2)" labelled 3.
            // HtmlEncode keeps quotes in the script inside the href attribute.
            for (int i = 0; i <= intTotal; i++)
                sb.Append(i == intCurrent ? "<b>" + (i + 1) + "</b> " : "<a href=\"javascript:" + WebUtility.HtmlEncode(strTemplate.Replace("|page", i.ToString())) + "\">" + (i + 1) + "</a> ");
            return sb.ToString();
        }
    }

    public static class JsonHelper
    {
        public static string Encode(DataSet ds)
        {
            // Each table becomes a key holding a list of column-to-value objects; DBNull becomes
            // null, and a DateTime becomes "yyyy-MM-dd HH:mm:ss" text. Two tables with the same
            // name would make ToDictionary throw, which AddCopy's renaming prevents for merged
            // sets.
            return JsonSerializer.Serialize(ds.Tables.Cast<DataTable>().ToDictionary(t => t.TableName,
                t => t.Rows.Cast<DataRow>().Select(r => t.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c] == DBNull.Value ? null : r[c] is DateTime dt ? dt.ToString("yyyy-MM-dd HH:mm:ss") : r[c]))));
        }
    }

    public static class cDB
    {
        /// <summary>Runs obj.method() of each entry: its tables go into the entry's DataSet, and all of them, in order, into the answer.</summary>
        public static DataSet RunProcSQLMulti(List<(bool isFunction, dynamic obj, string method, DataSet dsResult)> list)
        {
            DataSet dsTotal = new DataSet();
            foreach (var (isFunction, obj, method, dsResult) in list)
            {
                // GetMethod looks up a public method by name, and Invoke calls it with no
                // arguments; a name that matches nothing leaves a null method and fails here.
                DataSet ds = (DataSet)((object)obj).GetType().GetMethod(method).Invoke(obj, null);
                foreach (DataTable table in ds.Tables)
                {
                    // Copies are needed because a DataTable belongs to one DataSet at a time, and
                    // ds already owns this one.
                    AddCopy(dsResult, table);
                    AddCopy(dsTotal, table);
                }
            }
            return dsTotal;
        }

        static void AddCopy(DataSet ds, DataTable table)
        {
            DataTable copy = table.Copy();
            // A clashing name gets the set's current table count appended; a second
            // "tbm_meeting_mgmt" added to a set of two tables becomes "tbm_meeting_mgmt2". The
            // same table may therefore be named differently in dsResult and dsTotal.
            if (ds.Tables.Contains(copy.TableName))
                copy.TableName += ds.Tables.Count;
            ds.Tables.Add(copy);
        }

        public static DataSet Set(string strTable, DataTable table)
        {
            // Renames the caller's own table, which then belongs to the new set, so it must be
            // copied before it is added anywhere else.
            table.TableName = strTable;
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }
    }

    public class cMeetingRoomMgmt
    {
        public int intRoomId;
        public string strRoomName, strCity, strLocation, strEquipmentChecklist, strDescription;
        /// <summary>
        /// intCreatedBy is written only by AddRoom and intPublisherId only by EditRoom.
        /// </summary>
        public int intUsageStatus, intCreatedBy, intPublisherId;
        public long lngCapacity, lngOpeningHours;

        /// <summary>The room intRoomId, or every room when it is 0.</summary>
        public DataSet withReader()
        {
            // "@0 = 0 OR room_id = @0" lets one statement serve both a single room and the whole
            // list.
            return cDB.Set("tbm_meeting_room", SqlDb.Query("SELECT * FROM tbm_meeting_room WHERE @0 = 0 OR room_id = @0 ORDER BY room_id", intRoomId));
        }

        public void AddRoom()
        {
            SqlDb.Execute("INSERT INTO tbm_meeting_room (room_name, usage_status, capacity, opening_hours, city, location, equipment_checklist, description, created_by) VALUES (@0, @1, @2, @3, @4, @5, @6, @7, @8)",
                strRoomName, intUsageStatus, lngCapacity, lngOpeningHours, strCity, strLocation, strEquipmentChecklist, strDescription, intCreatedBy);
        }

        public void EditRoom()
        {
            SqlDb.Execute("UPDATE tbm_meeting_room SET room_name = @1, usage_status = @2, capacity = @3, opening_hours = @4, city = @5, location = @6, equipment_checklist = @7, description = @8, publisher_id = @9 WHERE room_id = @0",
                intRoomId, strRoomName, intUsageStatus, lngCapacity, lngOpeningHours, strCity, strLocation, strEquipmentChecklist, strDescription, intPublisherId);
        }

        public void DeleteRoom()
        {
            // Only the room row goes; meetings that name this room_id stay, and the LEFT JOIN in
            // WithoutAuthReader lists them with a null room_name.
            SqlDb.Execute("DELETE FROM tbm_meeting_room WHERE room_id = @0", intRoomId);
        }
    }

    public class cMeetingMgmt
    {
        public string sorting = "meeting_id";
        public long offset, fetch = cSite.defPageSize;
        public long meeting_id;
        public string meeting_attendee, meeting_attendee_name, to_content, to_name, meeting_guest, meeting_start_date, meeting_start, meeting_end, meeting_title, meeting_agenda, meeting_content, meeting_richtext;
        public bool is_other_location;
        public int room_id, is_multi_day, is_publish;
        public long max_meeting_id;

        public DataSet WithoutAuthReaderCount()
        {
            // Total for the pager, returned as column count in table tbm_meeting_mgmt_count.
            return cDB.Set("tbm_meeting_mgmt_count", SqlDb.Query("SELECT COUNT(*) AS count FROM tbm_meeting_mgmt"));
        }

        /// <summary>A page of the meetings in the order of sorting; schedule is filled by the page.</summary>
        public DataSet WithoutAuthReader()
        {
            // The derived table t lets ORDER BY name the joined room_name as well as meeting
            // columns.
            return cDB.Set(tbm_meetingMgmt._tbm_meetingMgmt, SqlDb.Query("SELECT * FROM (SELECT m.*, r.room_name, '' AS schedule FROM tbm_meeting_mgmt m LEFT JOIN tbm_meeting_room r ON r.room_id = m.room_id) t ORDER BY " + sorting + " LIMIT @0, @1", offset, fetch));
        }

        public DataSet withReader()
        {
            // Adds an empty strSchedule column for the page to fill.
            return cDB.Set(tbm_meetingMgmt._tbm_meetingMgmt, SqlDb.Query("SELECT *, '' AS strSchedule FROM tbm_meeting_mgmt WHERE meeting_id = @0", meeting_id));
        }

        public bool isValidTempGuid(string strTempGuid)
        {
            // Checks only that the text parses as a GUID in any of the accepted formats; nothing
            // is looked up.
            return Guid.TryParse(strTempGuid, out _);
        }

        public void editMeetingMgmt()
        {
            // Null attendee, recipient and guest texts are stored as empty strings; the bool is
            // stored as 1 or 0.
            SqlDb.Execute("UPDATE tbm_meeting_mgmt SET attendee = @1, attendee_name = @2, to_content = @3, to_name = @4, guest = @5, is_other_location = @6, room_id = @7, is_multi_day = @8,"
                + " start_date = @9, start_time = @10, end_time = @11, title = @12, agenda = @13, content = @14, richtext = @15, is_publish = @16 WHERE meeting_id = @0",
                meeting_id, meeting_attendee ?? "", meeting_attendee_name ?? "", to_content ?? "", to_name ?? "", meeting_guest ?? "", is_other_location ? 1 : 0, room_id, is_multi_day,
                meeting_start_date, meeting_start, meeting_end, meeting_title, meeting_agenda, meeting_content, meeting_richtext, is_publish);
            // Leaves the edited meeting's id in max_meeting_id for the caller.
            max_meeting_id = meeting_id;
        }

        /// <summary>Deletes the meeting with its slots and files.</summary>
        public void deleteMeetingMgmt()
        {
            // Files go first, one by one, through deleteMeetingFile, which removes the disk file
            // before its row. If one of them throws, the slots and the meeting are left in place.
            foreach (DataRow row in SqlDb.Query("SELECT attach_id FROM tbm_meeting_mgmt_attach WHERE foreign_id = @0", meeting_id).Rows)
                new tbm_meetingMgmt { intAttachId = Convert.ToInt64(row["attach_id"]), intMeetingId = meeting_id }.deleteMeetingFile();
            SqlDb.Execute("DELETE FROM tbm_meeting_mgmt_Schedule WHERE meeting_id = @0", meeting_id);
            SqlDb.Execute("DELETE FROM tbm_meeting_mgmt WHERE meeting_id = @0", meeting_id);
        }
    }

    public class cMeetingScheduleMgmt
    {
        public long meeting_id, schedule_id;
        public string date, start_time, end_time, schedule_agenda;

        /// <summary>The slot schedule_id, else the slots of meeting_id, else every slot; the table names its parent key.</summary>
        public DataSet withReader()
        {
            // With schedule_id 0 and meeting_id 7, this returns meeting 7's slots. DATE_FORMAT
            // sends date as plain text, so the JSON shows no time part.
            DataSet ds = cDB.Set("tbm_meeting_mgmt_Schedule", SqlDb.Query("SELECT schedule_id, meeting_id, DATE_FORMAT(date, '%Y-%m-%d') AS date, start_time, end_time, schedule_agenda FROM tbm_meeting_mgmt_Schedule"
                + " WHERE (@0 > 0 AND schedule_id = @0) OR (@0 = 0 AND (@1 = 0 OR meeting_id = @1)) ORDER BY date, start_time", schedule_id, meeting_id));
            // Records that this table's meeting_id column refers to tbm_meeting_mgmt.meeting_id.
            ds.Tables[0].ExtendedProperties["ParentRelationName"] = "meeting_id";
            ds.Tables[0].ExtendedProperties["ParentPrimaryKeyRef"] = tbm_meetingMgmt._tbm_meetingMgmt + ".meeting_id";
            return ds;
        }

        public void AddSchedule()
        {
            // The meeting's own start and end times are not touched here; AppendMeetingTime
            // recomputes them from the slots.
            SqlDb.Execute("INSERT INTO tbm_meeting_mgmt_Schedule (meeting_id, date, start_time, end_time, schedule_agenda) VALUES (@0, @1, @2, @3, @4)", meeting_id, date, start_time, end_time, schedule_agenda);
        }

        public void editSchedule()
        {
            SqlDb.Execute("UPDATE tbm_meeting_mgmt_Schedule SET date = @1, start_time = @2, end_time = @3, schedule_agenda = @4 WHERE schedule_id = @0", schedule_id, date, start_time, end_time, schedule_agenda);
        }

        public void deleteSchedule()
        {
            SqlDb.Execute("DELETE FROM tbm_meeting_mgmt_Schedule WHERE schedule_id = @0", schedule_id);
        }

        /// <summary>Sets the meeting's time from the first start and the last end of its slots.</summary>
        public void AppendMeetingTime(long lngMeetingId)
        {
            // Each slot's date and time are joined into one text so that MIN and MAX pick the
            // first start and last end across days. The inner join means a meeting with no slots
            // gets no row from s, so its times are left unchanged.
            SqlDb.Execute("UPDATE tbm_meeting_mgmt m JOIN (SELECT meeting_id, MIN(CONCAT(date, ' ', start_time)) AS first_start, MAX(CONCAT(date, ' ', end_time)) AS last_end FROM tbm_meeting_mgmt_Schedule WHERE meeting_id = @0 GROUP BY meeting_id) s"
                + " ON s.meeting_id = m.meeting_id SET m.start_time = s.first_start, m.end_time = s.last_end", lngMeetingId);
        }
    }

    public class tbm_user_mgmt
    {
        public string strUserIds;

        public DataSet withReader()
        {
            // "3-1" becomes "3,1" for FIND_IN_SET, and null becomes "", which matches no one.
            // Names come back in UserId order, not the order given, and a repeated id yields one
            // row.
            return cDB.Set("users", SqlDb.Query("SELECT Name AS name FROM users WHERE FIND_IN_SET(UserId, REPLACE(@0, '-', ',')) ORDER BY UserId", strUserIds ?? ""));
        }
    }

    public class tbm_dept_mstr
    {
        public string strDeptCodes;

        public DataSet withReader()
        {
            // Same as the user lookup: a dash-joined id list, answered in DepartmentId order.
            return cDB.Set("departments", SqlDb.Query("SELECT Name AS dept_name FROM departments WHERE FIND_IN_SET(DepartmentId, REPLACE(@0, '-', ',')) ORDER BY DepartmentId", strDeptCodes ?? ""));
        }
    }

    public class tbs_token
    {
        public string strTableName, strRefName, strToken;
        public long lngIndKey;
    }

    public class cToken
    {
        public void EditToken(tbs_token objToken)
        {
            // REPLACE INTO deletes any row that clashes on a primary or unique key before
            // inserting, so a repeated key leaves one row with the newest token.
            SqlDb.Execute("REPLACE INTO tbs_token (table_name, ref_name, ind_key, token) VALUES (@0, @1, @2, @3)", objToken.strTableName, objToken.strRefName, objToken.lngIndKey, objToken.strToken);
        }
    }

    /// <summary>The meeting table's name, and its files: a row of tbm_meeting_mgmt_attach each.</summary>
    public class tbm_meetingMgmt
    {
        public const string _tbm_meetingMgmt = "tbm_meeting_mgmt";
        public long intAttachId, intMeetingId;

        public static string FilePath(string strClientId, string strFileId)
        {
            // Path.GetFileName keeps only the last segment of strFileId, so "a/b.pdf" becomes
            // "b.pdf"; strClientId is used as given.
            return Global.strStorageDevice + "/data/userdata/" + strClientId + "/office/meeting_mgmt/" + Path.GetFileName(strFileId);
        }

        public void deleteMeetingFile()
        {
            // Both ids must match, so a file is removed only through the meeting it belongs to;
            // otherwise KeyNotFoundException is thrown.
            DataTable dtb = SqlDb.Query("SELECT client_id, file_id FROM tbm_meeting_mgmt_attach WHERE attach_id = @0 AND foreign_id = @1", intAttachId, intMeetingId);
            if (dtb.Rows.Count == 0)
                throw new KeyNotFoundException("Data not found");
            // File.Delete raises no error for a file that is already gone from an existing folder,
            // so such a row is still removed.
            File.Delete(FilePath(dtb.Rows[0]["client_id"].ToString(), dtb.Rows[0]["file_id"].ToString()));
            SqlDb.Execute("DELETE FROM tbm_meeting_mgmt_attach WHERE attach_id = @0", intAttachId);
        }

        /// <summary>The meeting's files as "attach_id|?|file name|!|" each.</summary>
        public static string getMeetingFiles(long lngMeetingId)
        {
            // Rows (5, "a.pdf") and (6, "b.doc") give "5|?|a.pdf|!|6|?|b.doc|!|"; a meeting
            // without files gives "".
            return string.Concat(SqlDb.Query("SELECT attach_id, file_name FROM tbm_meeting_mgmt_attach WHERE foreign_id = @0 ORDER BY attach_id", lngMeetingId).Rows.Cast<DataRow>()
                .Select(row => row["attach_id"] + "|?|" + row["file_name"] + "|!|"));
        }
    }

    /// <summary>Keeps a posted file of the meeting that the request's id names.</summary>
    public class cFilesUpload
    {
        /// <summary>
        /// strDir is stored as form_name, and strTableName names the table that gets the row.
        /// </summary>
        public string strDir, strTableName, strTempGuid, strAllowableExtensions;
        public long intMaxFileSize = 8192000;
        public string strAttachMaxSize = Brasator.FenraNia.Comm.File.getMaxUploadMB() + "MB";

        public void saveFile(HttpRequest request, IFormFile file)
        {
            string strName = Path.GetFileName(file.FileName);
            // Path.GetExtension keeps the dot, and the entries are compared exactly, so the list
            // must read like ".pdf,.doc" in lower case with no spaces. "Report.PDF" gives ".pdf".
            if (!strAllowableExtensions.Split(',').Contains(Path.GetExtension(strName).ToLower()))
                throw new InvalidDataException(strName);
            string strClientId = Global.getClientId(request.HttpContext.User);
            // A new id names the file on disk, while the user's name is kept only in the file_name
            // column.
            string strFileId = Brasator.FenraNia.Comm.File.getNewFileId();
            // CreateDirectory builds every missing folder in the path and does nothing if they
            // exist.
            Directory.CreateDirectory(Path.GetDirectoryName(tbm_meetingMgmt.FilePath(strClientId, strFileId)));
            using (FileStream stream = File.Create(tbm_meetingMgmt.FilePath(strClientId, strFileId)))
                file.CopyTo(stream);
            // The meeting id comes from the query's "id"; if it doesn't parse as a number, this
            // throws after the file is already on disk.
            SqlDb.Execute("INSERT INTO " + strTableName + " (form_name, foreign_id, file_id, file_name, client_id, editor_org_id) VALUES (@0, @1, @2, @3, @4, @5)",
                strDir, Convert.ToInt64(request.Query["id"].ToString()), strFileId, strName, strClientId, "U" + Global.strLoginUserId);
        }
    }
}
