/*
 * Reads and writes meetings, their minutes, rooms and time slots with SQL through SqlDb, and mails
 * meeting notices. MeetingSchedule checks room clashes and books a meeting together with one slot,
 * which WorkSchedule reads back. Attendees are stored as dash-joined id lists, which
 * MeetingNotifyJob turns into comma lists for sendMeetingNotify. Jobs wait in
 * MeetingJobScheduler's static channel until the hosted service's workers read them, so a job
 * queued before the host starts is kept.
 */
using System.Data;
using System.Net;
using System.Security.Claims;
using System.Threading.Channels;
using Brasator.FenraNia.Data;

// The meetings as the Office layer reads them: the same rows as the Code layer's (tbm_meeting_mgmt and its tables).
namespace Brasator.FenraNia.Office
{
    public class Office
    {
        public static MeetingData getMeetingDataById(ClaimsPrincipal user, long lngMeetingId) => MeetingData.getMeetingDataById(user, lngMeetingId);

        public static List<MeetingMinutesData> getMeetingMinutesList(ClaimsPrincipal user, long lngMeetingId) => MeetingMinutes.getMeetingMinutesListById(user, lngMeetingId);

        /// <summary>
        /// Joins the two times as given, so "09:00" and "10:30" give "09:00 - 10:30". Nothing is
        /// parsed, so any text passes through.
        /// </summary>
        public static string getTimeFormat(string strStartTime, string strEndTime)
        {
            return strStartTime + " - " + strEndTime;
        }
    }

    /// <summary>A meeting; strFromUserId is "U" + user id, strToUserId and strToDeptId are id lists "1-2".</summary>
    public class MeetingData
    {
        public long Id;
        public int intRoomId;
        public string strTitle, strContent, strGuest, strFromUserId, strToUserId, strToDeptId;
        public int intFromDeptId;
        public DateTime dtFromTime, dtStartTime, dtEndTime;

        /// <summary>
        /// Returns null when no row has the id; the DateTime casts need non-null create, start and
        /// end times in the row.
        /// </summary>
        public static MeetingData getMeetingDataById(ClaimsPrincipal user, long lngMeetingId)
        {
            DataTable dtb = SqlDb.Query("SELECT * FROM tbm_meeting_mgmt WHERE meeting_id = @0", lngMeetingId);
            if (dtb.Rows.Count == 0)
                return null;
            DataRow row = dtb.Rows[0];
            return new MeetingData
            {
                Id = lngMeetingId, intRoomId = Convert.ToInt32(row["room_id"]), strTitle = row["title"].ToString(), strContent = row["content"].ToString(), strGuest = row["guest"].ToString(),
                strFromUserId = row["from_user_id"].ToString(), strToUserId = row["attendee"].ToString(), strToDeptId = row["to_content"].ToString(),
                intFromDeptId = Convert.ToInt32(row["from_dept_id"]), dtFromTime = (DateTime)row["create_time"], dtStartTime = (DateTime)row["start_time"], dtEndTime = (DateTime)row["end_time"]
            };
        }

        /// <summary>Mails the notice of the meeting (strKind "Meeting") or of its minutes ("MeetingRecord") to the users listed and the users of the departments listed ("1, 2").</summary>
        public static void sendMeetingNotify(HRMDbContext context, ClaimsPrincipal user, long lngMeetingId, string strUserList, string strDeptList, string strTitle, string strKind)
        {
            // Both lists are split on commas, with spaces trimmed and blanks dropped. Department
            // members are then found with FIND_IN_SET on the list rejoined without spaces, since
            // FIND_IN_SET does not trim entries. For example, users "3, 5" and department "2"
            // whose members are 5 and 7 give 3, 5, 5, 7, and then 3, 5, 7 after Distinct.
            string[] aryDepts = strDeptList.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            // Each id is checked against the users set with its own query, so ids without a users
            // row are dropped before the mail is built.
            List<string> toIds = strUserList.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Concat(SqlDb.Query("SELECT UserId FROM users WHERE FIND_IN_SET(DepartmentId, @0)", string.Join(",", aryDepts)).Rows.Cast<DataRow>().Select(row => row["UserId"].ToString()))
                .Where(strId => context.users.Any(u => u.UserId == strId)).Distinct().ToList();
            if (!toIds.Any())
                return;
            string strSubject = (strKind == "MeetingRecord" ? "Meeting minutes: " : "Meeting notice: ") + strTitle;
            string strContent = "<p><a href=\"/office/mgmt/meeting/mgmt/info?id=" + lngMeetingId + "\">" + WebUtility.HtmlEncode(strTitle) + "</a></p>";
            // The sender is the Sid claim parsed as a long, which throws when the claim is
            // missing. A missing DomainName claim passes null.
            new EmailManager().Insert(user.FindFirst("DomainName")?.Value, long.Parse(user.FindFirst(ClaimTypes.Sid).Value), string.Join(",", toIds), strSubject, strContent, null, 0);
        }
    }

    public class MeetingMinutesData
    {
        public long Oid;
        public string strFromUserId, strContent;
        public DateTime dtCreateTime;
    }

    /// <summary>The minutes of a meeting (intForeignId); strContent is their text.</summary>
    public class MeetingMinutes
    {
        public long oid, intForeignId;
        public string strContent;

        /// <summary>
        /// Stores from_user_id as "U" plus the Sid claim, the form that
        /// MeetingMinutesManager.Update compares against, and returns the new oid from
        /// LAST_INSERT_ID.
        /// </summary>
        public long insert(ClaimsPrincipal user)
        {
            return Convert.ToInt64(SqlDb.Scalar("INSERT INTO tbm_meeting_minutes (foreign_id, content, from_user_id) VALUES (@0, @1, @2); SELECT LAST_INSERT_ID()",
                intForeignId, strContent, "U" + user.FindFirst(ClaimTypes.Sid).Value));
        }

        /// <summary>
        /// Changes only the text of the row with this oid and returns the rows affected, which is 0
        /// when no row has it.
        /// </summary>
        public int update(ClaimsPrincipal user)
        {
            return SqlDb.Execute("UPDATE tbm_meeting_minutes SET content = @1 WHERE oid = @0", oid, strContent);
        }

        public static List<MeetingMinutesData> getMeetingMinutesListById(ClaimsPrincipal user, long lngMeetingId)
        {
            // Ordered by oid, so the list runs in insertion order; it is empty when the meeting
            // has no minutes.
            return SqlDb.Query("SELECT * FROM tbm_meeting_minutes WHERE foreign_id = @0 ORDER BY oid", lngMeetingId).Rows.Cast<DataRow>().Select(row => new MeetingMinutesData
            {
                Oid = Convert.ToInt64(row["oid"]), strFromUserId = row["from_user_id"].ToString(), strContent = row["content"].ToString(), dtCreateTime = (DateTime)row["create_time"]
            }).ToList();
        }
    }

    public class MeetingSchedule
    {
        /// <summary>Whether the room is free from dtStart to dtEnd, leaving out the meeting lngExceptId.</summary>
        public static bool checkUsable(ClaimsPrincipal user, int intRoomId, DateTime dtStart, DateTime dtEnd, long lngExceptId)
        {
            // Two bookings clash when an existing one starts before the new end and ends after the
            // new start, so back-to-back meetings do not clash. For example, a 9:00-10:00 booking
            // leaves 10:00-11:00 free, because 10:00 > 10:00 is false.
            return Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM tbm_meeting_mgmt WHERE room_id = @0 AND start_time < @2 AND end_time > @1 AND meeting_id <> @3", intRoomId, dtStart, dtEnd, lngExceptId)) == 0;
        }

        /// <summary>Books the room with one slot; strToId lists "D"+id for a department, ["U"]+id for a user. Gives the meeting id, -1 on failure.</summary>
        public static long addMeeting(ClaimsPrincipal user, int intRoomId, DateTime dtStart, DateTime dtEnd, string strTitle, string strContent, string strToId, bool isPublished)
        {
            // Splits on commas, dashes and spaces. Entries starting with D are departments; all
            // others are users with any leading U removed. For example, "D3,U5 7" gives users
            // "5-7" and departments "3".
            string[] aryTo = (strToId ?? "").Split(',', '-', ' ').Where(s => s != "").ToArray();
            string strUsers = string.Join("-", aryTo.Where(s => !s.StartsWith('D')).Select(s => s.TrimStart('U')));
            string strDepts = string.Join("-", aryTo.Where(s => s.StartsWith('D')).Select(s => s.Substring(1)));
            string strUserId = user.FindFirst(ClaimTypes.Sid).Value;
            try
            {
                // The row comes from INSERT ... SELECT over the creator's users row, which
                // supplies from_dept_id, so nothing is inserted for a creator without one. Names
                // are joined with ';' in id order, or '' when none match. @7 fills both content
                // and richtext, and is_multi_day is 1 when the end falls on a later date.
                long lngId = Convert.ToInt64(SqlDb.Scalar("INSERT INTO tbm_meeting_mgmt (room_id, attendee, attendee_name, to_content, to_name, start_date, start_time, end_time, title, content, richtext, is_multi_day, is_publish, from_user_id, from_dept_id)"
                    + " SELECT @0, @1, COALESCE((SELECT GROUP_CONCAT(Name ORDER BY UserId SEPARATOR ';') FROM users WHERE FIND_IN_SET(UserId, REPLACE(@1, '-', ','))), ''), @2,"
                    + " COALESCE((SELECT GROUP_CONCAT(Name ORDER BY DepartmentId SEPARATOR ';') FROM departments WHERE FIND_IN_SET(DepartmentId, REPLACE(@2, '-', ','))), ''),"
                    + " @3, @4, @5, @6, @7, @7, @8, @9, @10, DepartmentId FROM users WHERE UserId = @11; SELECT LAST_INSERT_ID()",
                    intRoomId, strUsers, strDepts, dtStart.Date, dtStart, dtEnd, strTitle, strContent, dtEnd.Date > dtStart.Date ? 1 : 0, isPublished ? 1 : 0, "U" + strUserId, strUserId));
                // One slot is always written, on the start date with HH:mm times, even for a
                // meeting that spans several days.
                SqlDb.Execute("INSERT INTO tbm_meeting_mgmt_Schedule (meeting_id, date, start_time, end_time, schedule_agenda) VALUES (@0, @1, @2, @3, '')", lngId, dtStart.Date, dtStart.ToString("HH:mm"), dtEnd.ToString("HH:mm"));
                return lngId;
            }
            catch (Exception exc)
            {
                // Any failure is logged and reported as -1 in place of an id.
                global::FenraNia.Code.Global.Logger.LogError(exc, "addMeeting");
                return -1;
            }
        }

        /// <summary>The meetings from dtBegin to dtEnd whose title has strTitle, in the room intRoomId or in all (-1).</summary>
        public static DataTable getMeetingDataByManager(ClaimsPrincipal user, int intRoomId, DateTime dtBegin, DateTime dtEnd, string strTitle, string strFlag)
        {
            // The overlap test here is inclusive, unlike checkUsable. A room of -1 takes every
            // room, and a null title becomes "", which LIKE '%%' matches on every row.
            return SqlDb.Query("SELECT * FROM tbm_meeting_mgmt WHERE (@0 = -1 OR room_id = @0) AND start_time <= @2 AND end_time >= @1 AND title LIKE CONCAT('%', @3, '%') ORDER BY start_time",
                intRoomId, dtBegin, dtEnd, strTitle ?? "");
        }
    }

    /// <summary>A bookable resource; the rooms are category 2.</summary>
    public class Resource
    {
        public int Id { get; set; }
        public string strTitle { get; set; }

        public static List<Resource> getResourcesByCategoryManager(ClaimsPrincipal user, int intCategory, string strUserId)
        {
            if (intCategory != 2)
                return new List<Resource>();
            return SqlDb.Query("SELECT room_id, room_name FROM tbm_meeting_room ORDER BY room_id").Rows.Cast<DataRow>()
                .Select(row => new Resource { Id = Convert.ToInt32(row["room_id"]), strTitle = row["room_name"].ToString() }).ToList();
        }

        public static string getResourceTitleById(ClaimsPrincipal user, int intId)
        {
            return Convert.ToString(SqlDb.Scalar("SELECT room_name FROM tbm_meeting_room WHERE room_id = @0", intId));
        }
    }

    public class Programs
    {
        /// <summary>A slot of a meeting (its calendar).</summary>
        public class WorkSchedule
        {
            public long Id { get; set; }
            public string Date { get; set; }
            public string StartTime { get; set; }
            public string EndTime { get; set; }
            public string Agenda { get; set; }

            public static List<WorkSchedule> getScheduleByCalendarId(ClaimsPrincipal user, long lngMeetingId)
            {
                return SqlDb.Query("SELECT * FROM tbm_meeting_mgmt_Schedule WHERE meeting_id = @0 ORDER BY date, start_time", lngMeetingId).Rows.Cast<DataRow>().Select(row => new WorkSchedule
                {
                    Id = Convert.ToInt64(row["schedule_id"]), Date = ((DateTime)row["date"]).ToString("yyyy-MM-dd"), StartTime = row["start_time"].ToString(), EndTime = row["end_time"].ToString(), Agenda = row["schedule_agenda"].ToString()
                }).ToList();
            }
        }
    }

    /// <summary>The notice of a meeting ("Meeting") or of its minutes ("MeetingRecord") to its addressees.</summary>
    public class MeetingNotifyJob(ClaimsPrincipal user, MeetingData meeting, string strKind)
    {
        public void Run()
        {
            // The job opens its own context and disposes it after the mail, since it runs on a
            // worker outside the request. The stored "1-2" lists become "1, 2" for
            // sendMeetingNotify.
            using (var context = global::FenraNia.Controllers.ContextFactory.CreateFlowDbContext(user))
                MeetingData.sendMeetingNotify(context, user, meeting.Id, meeting.strToUserId.Replace("-", ", "), meeting.strToDeptId.Replace("-", ", "), meeting.strTitle, strKind);
        }
    }

    /// <summary>The hosted worker that runs the queued notices, with as many readers as UpdateWorkerCount asked for.</summary>
    public class MeetingJobScheduler : BackgroundService
    {
        /// <summary>
        /// Static, so one queue and one worker count serve the whole process; unbounded, so
        /// TryWrite accepts every job while the writer is open.
        /// </summary>
        static readonly Channel<MeetingNotifyJob> queue = Channel.CreateUnbounded<MeetingNotifyJob>();
        static int intWorkers;
        static CancellationToken stopping;

        public static void Enqueue(MeetingNotifyJob job)
        {
            queue.Writer.TryWrite(job);
        }

        /// <summary>
        /// Only ever adds workers: the count rises to intCount and never falls, and the lock keeps
        /// two callers from starting the same ones. For example, a count of 1 raised to 3 starts
        /// two more workers.
        /// </summary>
        public static void UpdateWorkerCount(int intCount)
        {
            lock (queue)
                for (; intWorkers < intCount; intWorkers++)
                    Task.Run(Work);
        }

        /// <summary>
        /// Stores the host's token before starting the first worker, because each worker reads
        /// stopping when it begins reading. The method returns at once while the workers keep
        /// running.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken token)
        {
            stopping = token;
            UpdateWorkerCount(1);
            return Task.CompletedTask;
        }

        static async Task Work()
        {
            // A failing job is logged and the worker moves on to the next one; cancelling the
            // host's token ends the loop and the worker.
            await foreach (MeetingNotifyJob job in queue.Reader.ReadAllAsync(stopping))
            {
                try
                {
                    job.Run();
                }
                catch (Exception exc)
                {
                    global::FenraNia.Code.Global.Logger.LogError(exc, "MeetingNotifyJob");
                }
            }
        }
    }
}
