/*
 * Reads and changes the signed-in user's rows of calendar_events, and walks the departments table
 * by ParentId to list a department's children and its users' names. Every event query filters on
 * Global.strLoginUserId, so an id belonging to another user matches no row. All SQL goes through
 * SqlDb with positional @0, @1 parameters, so the arguments after the SQL must follow that
 * numbering.
 */
using System.Data;
using System.Net;
using MySqlConnector;

namespace FenraNia.Code
{
    /// <summary>The signed-in user's calendar events, and the department tree of the managed calendars.</summary>
    public static class CalendarFunc
    {
        public class Result
        {
            public bool IsSuccessful { get; set; }
        }

        /// <summary>
        /// Aliases the columns to the lowercase names id, title, start, end and allDay carried by
        /// the event rows, with end backquoted so it reads as a column name. The trailing WHERE
        /// lets callers append AND or ORDER BY.
        /// </summary>
        const string strSelectEvents = "SELECT Id AS id, Title AS title, StartTime AS start, EndTime AS `end`, AllDay AS allDay FROM calendar_events WHERE UserId = @0";

        public static object GetEventsList()
        {
            return SqlDb.Rows(SqlDb.Query(strSelectEvents + " ORDER BY StartTime", Global.strLoginUserId));
        }

        /// <summary>The user's event, or null when the user has no event of that id.</summary>
        public static object SelectEvent(long longEventId)
        {
            return SqlDb.Rows(SqlDb.Query(strSelectEvents + " AND Id = @1", Global.strLoginUserId, longEventId)).FirstOrDefault();
        }

        /// <summary>Keeps the event; a start or end that is no date fails.</summary>
        public static Result AddEvent(Event oEvent, out long longNewEventId)
        {
            // Set first so the out value is 0 whenever the insert throws.
            longNewEventId = 0;
            try
            {
                // The insert and SELECT LAST_INSERT_ID() run as one command, so the id read back
                // is the one generated for this row.
                longNewEventId = Convert.ToInt64(SqlDb.Scalar("INSERT INTO calendar_events (UserId, Title, StartTime, EndTime, AllDay) VALUES (@0, @1, @2, @3, @4); SELECT LAST_INSERT_ID()",
                    Global.strLoginUserId, oEvent.title, oEvent.start, oEvent.end, oEvent.allDay));
                return new Result { IsSuccessful = true };
            }
            catch (MySqlException)
            {
                // Only MySqlException becomes a failed result; any other exception reaches the
                // caller.
                return new Result { IsSuccessful = false };
            }
        }

        /// <summary>Changes the user's event; it fails for another user's event.</summary>
        public static Result UpdateEvent(long longEventId, Event oEvent, out long longNewEventId)
        {
            longNewEventId = longEventId;
            try
            {
                // Success means a row matched both the user (@0) and the event id (@5), following
                // the argument order below.
                return new Result { IsSuccessful = SqlDb.Execute("UPDATE calendar_events SET Title = @1, StartTime = @2, EndTime = @3, AllDay = @4 WHERE UserId = @0 AND Id = @5",
                    Global.strLoginUserId, oEvent.title, oEvent.start, oEvent.end, oEvent.allDay, longEventId) > 0 };
            }
            catch (MySqlException)
            {
                return new Result { IsSuccessful = false };
            }
        }

        public static Result DeleteEvent(long longEventId)
        {
            // A database error propagates here; a missing or foreign id just gives false.
            return new Result { IsSuccessful = SqlDb.Execute("DELETE FROM calendar_events WHERE UserId = @0 AND Id = @1", Global.strLoginUserId, longEventId) > 0 };
        }

        /// <summary>The departments under deptId: intDeptId, intDeptDepth (levels below the root), intIfLeaf, strDeptName.</summary>
        public static DataTable ChildDepartment(int deptId)
        {
            DataTable dtb = new DataTable();
            dtb.Columns.Add("intDeptId", typeof(int));
            dtb.Columns.Add("intDeptDepth", typeof(int));
            dtb.Columns.Add("intIfLeaf", typeof(int));
            dtb.Columns.Add("strDeptName", typeof(string));
            // Children sit one level below deptId: Depth gives 0 for the root, so the root's
            // children get 1.
            int intDepth = Depth(deptId) + 1;
            // leaf is 1 when no department names this one as its parent, otherwise 0.
            foreach (DataRow row in SqlDb.Query("SELECT d.DepartmentId, d.Name, NOT EXISTS (SELECT 1 FROM departments c WHERE c.ParentId = d.DepartmentId) AS leaf FROM departments d WHERE d.ParentId = @0 ORDER BY d.DepartmentId", deptId.ToString()).Rows)
                dtb.Rows.Add(Convert.ToInt32(row["DepartmentId"]), intDepth, Convert.ToInt32(row["leaf"]), row["Name"]);
            return dtb;
        }

        static int Depth(int deptId)
        {
            // Climbs one ParentId per query until the root. A department two levels down gives 1 +
            // 1 + 0 = 2.
            return deptId == SysPara.RootDeptId ? 0 : 1 + Depth(Convert.ToInt32(SqlDb.Scalar("SELECT ParentId FROM departments WHERE DepartmentId = @0", deptId.ToString())));
        }

        /// <summary>The names of the department's users, as a list.</summary>
        public static string GetUserNames(int deptId)
        {
            // Names are HTML-encoded before being wrapped in li elements; a department with no
            // users gives an empty ul.
            return "<ul>" + string.Concat(SqlDb.Query("SELECT Name FROM users WHERE DepartmentId = @0 ORDER BY UserId", deptId.ToString()).Rows.Cast<DataRow>()
                .Select(row => "<li>" + WebUtility.HtmlEncode(row["Name"].ToString()) + "</li>")) + "</ul>";
        }
    }
}
