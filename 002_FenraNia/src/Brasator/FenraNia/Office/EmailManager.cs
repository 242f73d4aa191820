using System.Data;
using System.Net;
using Brasator.Framework;

namespace Brasator.FenraNia.Office
{
    /// <summary>
    /// Internal mail in sys_email_inbox and sys_email_outbox. A where condition starts with " and " and may use
    /// @0, the user id. The group is the user's; one group keeps all the mail here. The quota, in bytes of
    /// attached files, is the setting EmailAllocatedSize.
    /// </summary>
    public class EmailManager
    {
        public string Message;

        /// <summary>The inbox a, with b its fl_email_user rows; {0} is the attachment column.</summary>
        const string Inbox = "SELECT a.id AS emailId, a.subject AS title, a.subject, a.readflag AS readFlag, a.send_time AS sendTime, a.content AS emailContent,"
            + " {0} AS attachment, a.from_id AS fromId, a.from_id AS senderId, f.Name AS fromName, t.Name AS toName, '' AS cc,"
            + " (SELECT COALESCE(SUM(s.file_size), 0) FROM sys_file s WHERE s.work_type = 1 AND s.work_id = a.attachment AND a.attachment <> 0) AS size"
            + " FROM sys_email_inbox a JOIN fl_email_user b ON b.emailUserId = a.id LEFT JOIN users f ON f.UserId = a.from_id LEFT JOIN users t ON t.UserId = a.to_id WHERE 1=1";

        static DataTable InboxItems(string strCondition, params object[] args)
        {
            return SqlDb.Query(string.Format(Inbox, "a.attachment") + strCondition, args);
        }

        public DataTable IndexGetTotalNew(string strGroupId, long intUserId)
        {
            return SqlDb.Query("SELECT COUNT(*) FROM sys_email_inbox a JOIN fl_email_user b ON b.emailUserId = a.id WHERE b.userId = @0 AND a.readflag = -1", intUserId);
        }

        public DataTable IndexGetTotalItems(string strGroupId, long intUserId, string strWhere)
        {
            return SqlDb.Query("SELECT COUNT(*) FROM sys_email_inbox a JOIN fl_email_user b ON b.emailUserId = a.id WHERE 1=1" + strWhere, intUserId);
        }

        /// <summary>A page of the inbox, newest first.</summary>
        public DataTable IndexGetItems(string strGroupId, long intUserId, int intOffset, int intLimit, string strWhere)
        {
            return InboxItems(strWhere + " ORDER BY a.id DESC LIMIT " + intLimit + " OFFSET " + intOffset, intUserId);
        }

        /// <summary>The user's inbox, oldest first: the order that item's offsets count in.</summary>
        public DataTable ItemGetTotalItems(string strGroupId, long intUserId)
        {
            return InboxItems(" AND b.userId = @0 ORDER BY a.id", intUserId);
        }

        static DataTable ItemAt(long intUserId, long lngOffset)
        {
            return lngOffset < 0 ? new DataTable() : InboxItems(" AND b.userId = @0 ORDER BY a.id LIMIT 1 OFFSET " + lngOffset, intUserId);
        }

        /// <summary>The mail after the one at lngOffset.</summary>
        public DataTable ItemGetNext(string strGroupId, long intUserId, long lngOffset)
        {
            return ItemAt(intUserId, lngOffset + 1);
        }

        /// <summary>The mail at lngOffset, the one before the current.</summary>
        public DataTable ItemGetPrev(string strGroupId, long intUserId, long lngOffset)
        {
            return ItemAt(intUserId, lngOffset);
        }

        public string ItemGetItem(string strGroupId, long intUserId, long lngOffset)
        {
            DataTable dtbEmail = ItemAt(intUserId, lngOffset);
            return dtbEmail.Rows.Count > 0 ? dtbEmail.Rows[0]["emailId"].ToString() : "";
        }

        public DataTable ItemGetItems(string strGroupId, long intUserId, long intEmailId)
        {
            return InboxItems(" AND b.userId = @0 AND a.id = @1", intUserId, intEmailId);
        }

        /// <summary>A mail to reply to or forward; its attachment is the ids of its files, comma-separated.</summary>
        public DataTable New2GetItem(string strGroupId, long intUserId, long intEmailId)
        {
            return SqlDb.Query(string.Format(Inbox, "(SELECT GROUP_CONCAT(s.id ORDER BY s.id) FROM sys_file s WHERE s.work_type = 1 AND s.deleted = 0 AND s.work_id = a.attachment AND a.attachment <> 0)")
                + " AND b.userId = @0 AND a.id = @1", intUserId, intEmailId);
        }

        public bool readEmail(string strGroupId, long intUserId, long intEmailId)
        {
            return SqlDb.Execute("UPDATE sys_email_inbox SET readflag = 0, readtime = NOW() WHERE id = @0 AND to_id = @1 AND readflag = -1", intEmailId, intUserId) > 0;
        }

        bool Changed(int intRows)
        {
            if (intRows == 0)
                Message = "The mail was not found.";
            return intRows > 0;
        }

        /// <summary>Moves the mail to the recycled inbox.</summary>
        public bool DeleteInboxMail(string strGroupId, long intUserId, long intEmailId)
        {
            return Changed(SqlDb.Execute("UPDATE sys_email_inbox SET deleted = 1 WHERE id = @0 AND to_id = @1 AND deleted = 0", intEmailId, intUserId));
        }

        public bool DeleteRecycleInboxMail(string strGroupId, long intUserId, long intEmailId)
        {
            return Changed(SqlDb.Execute("DELETE FROM sys_email_inbox WHERE id = @0 AND to_id = @1 AND deleted = 1", intEmailId, intUserId));
        }

        public bool DeleteOutboxMail(string strGroupId, long intUserId, long intEmailId)
        {
            return Changed(SqlDb.Execute("UPDATE sys_email_outbox SET deleted = 1 WHERE id = @0 AND from_id = @1 AND deleted = 0", intEmailId, intUserId));
        }

        public long AllocatedSize(string strGroupId)
        {
            return Global.HttpContextAccessor.HttpContext.RequestServices.GetRequiredService<IConfiguration>().GetValue<long>("EmailAllocatedSize");
        }

        /// <summary>The share of the quota that the kept files and lngSize bytes more take.</summary>
        public double SizePercentage(string strGroupId, long lngSize)
        {
            long lngUsed = Convert.ToInt64(SqlDb.Scalar("SELECT COALESCE(SUM(file_size), 0) FROM sys_file WHERE work_type = 1 AND deleted = 0"));
            return (double)(lngUsed + lngSize) / AllocatedSize(strGroupId);
        }

        static object DeptName(string strUserId)
        {
            return SqlDb.Scalar("SELECT d.Name FROM users u JOIN departments d ON d.DepartmentId = u.DepartmentId WHERE u.UserId = @0", strUserId);
        }

        /// <summary>
        /// Sends the mail to each user of strToIds (comma-separated) with the files of the temp area: an outbox
        /// row and an inbox row for each. The subject is kept HTML-encoded, the content sanitized.
        /// </summary>
        public bool Insert(string strGroupId, long intUserId, string strToIds, string strSubject, string strContent, string strTempGuid, long lngTotalSize)
        {
            string[] aryToIds = (strToIds ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            if (aryToIds.Length == 0 || aryToIds.Any(strToId => DeptName(strToId) == null))
            {
                Message = "Choose an addressee.";
                return false;
            }
            string strFromDept = DeptName(intUserId.ToString()).ToString();
            string strInfo = string.Join(", ", FileManager.TempFiles(strTempGuid).Select(Path.GetFileName));
            long lngAttachment = FileManager.SaveTempFiles("office_email", intUserId, strTempGuid, 1);
            strSubject = WebUtility.HtmlEncode(strSubject ?? "");
            strContent = new global::FenraNia.TextChecker().CheckText(strContent, true, int.MaxValue, "");
            foreach (string strToId in aryToIds)
            {
                object objOutboxId = SqlDb.Scalar("INSERT INTO sys_email_outbox (subject, content, send_time, attachment, attachmentinfo, to_id, to_deptname, from_id, from_deptname)"
                    + " VALUES (@0, @1, NOW(), @2, @3, @4, @5, @6, @7); SELECT LAST_INSERT_ID()", strSubject, strContent, lngAttachment, strInfo, strToId, DeptName(strToId), intUserId, strFromDept);
                SqlDb.Execute("INSERT INTO sys_email_inbox (outbox_id, subject, content, send_time, attachment, attachmentinfo, to_id, to_deptname, from_id, from_deptname)"
                    + " SELECT id, subject, content, send_time, attachment, attachmentinfo, to_id, to_deptname, from_id, from_deptname FROM sys_email_outbox WHERE id = @0", objOutboxId);
            }
            return true;
        }

        public string GetUsername(long intUserId, long intOtherId)
        {
            return global::FenraNia.User.GetUserName(intOtherId.ToString(), "");
        }
    }
}
