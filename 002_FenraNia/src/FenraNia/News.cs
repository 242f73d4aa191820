/*
 * Reads and writes news items, their comments and their viewers. List and count methods add the
 * caller's SQL condition after "WHERE 1=1" and add a page limit from Limit. Each field getter
 * fetches one column of one item by id. Updating or deleting an item also removes its cached
 * preview file, so that the next read writes a fresh one.
 */
using System.Data;
using FenraNia.Code;

namespace FenraNia
{
    /// <summary>
    /// News items, their comments and viewers. A condition is SQL that starts with " AND ".
    /// </summary>
    public static class News
    {
        public enum enumNewsReaders { Public, AllUsers, Department }

        /// <summary>args are bound in order to @0, @1, ... in strCondition.</summary>
        public static long GetNewsCount(string strCondition, params object[] args)
        {
            // "1=1" lets every condition start with " AND "; an empty condition counts all items.
            return Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM news WHERE 1=1" + strCondition, args));
        }

        /// <summary>One page of items, newest first; a size of 0 gives them all.</summary>
        public static DataTable GetNewsList(long intPage, int intPageSize, string strCondition, params object[] args)
        {
            return SqlDb.Query("SELECT Id, PublishId, DeptId, Subject, Attachment, Readers, IsDisplay, IsReview, Type, Hits, CreateTime FROM news WHERE 1=1" + strCondition + " ORDER BY CreateTime DESC, Id DESC" + Limit(intPage, intPageSize), args);
        }

        static string Limit(long intPage, int intPageSize)
        {
            // Page 3 of size 10 gives " LIMIT 10 OFFSET 20"; a page below 1 counts as 1.
            return intPageSize > 0 ? " LIMIT " + intPageSize + " OFFSET " + (Math.Max(intPage, 1) - 1) * intPageSize : "";
        }

        static object GetNewsField(long intNewsId, string strColumn)
        {
            // strColumn is spliced in as a column name; the getters below pass fixed names.
            return SqlDb.Scalar("SELECT " + strColumn + " FROM news WHERE Id = @0", intNewsId);
        }

        public static string GetNewsSubject(long intNewsId) => Convert.ToString(GetNewsField(intNewsId, "Subject"));
        public static string GetNewsContent(long intNewsId) => Convert.ToString(GetNewsField(intNewsId, "Content"));
        public static string GetNewsAttachment(long intNewsId) => Convert.ToString(GetNewsField(intNewsId, "Attachment"));
        public static string GetNewsReaders(long intNewsId) => Convert.ToString(GetNewsField(intNewsId, "Readers"));
        public static int GetNewsType(long intNewsId) => Convert.ToInt32(GetNewsField(intNewsId, "Type"));
        public static string GetNewsHits(long intNewsId) => Convert.ToString(GetNewsField(intNewsId, "Hits"));
        public static long GetNewsDeptId(long intNewsId) => Convert.ToInt64(GetNewsField(intNewsId, "DeptId"));
        public static string GetNewsPublishId(long intNewsId) => Convert.ToString(GetNewsField(intNewsId, "PublishId"));
        public static DateTime GetNewsCreateTime(long intNewsId) => Convert.ToDateTime(GetNewsField(intNewsId, "CreateTime"));

        /// <summary>Counts one more hit on top of strHits and gives the new count.</summary>
        public static string IncreaseNewsHits(long intNewsId, string strHits)
        {
            // The count is derived from the caller's strHits, not re-read from the column: "41" is
            // written back as "42". Text that isn't a number throws FormatException.
            strHits = (Convert.ToInt64(strHits) + 1).ToString();
            SqlDb.Execute("UPDATE news SET Hits = @1 WHERE Id = @0", intNewsId, strHits);
            return strHits;
        }

        public static void AddViewer(long intNewsId, string strHits, string strUserId)
        {
            // Adds a row for every view, stamped with the hit number it produced.
            SqlDb.Execute("INSERT INTO news_viewers (NewsId, UserId, Hits, ViewTime) VALUES (@0, @1, @2, NOW())", intNewsId, strUserId, strHits);
        }

        public static long GetNewsCommentCount(string strCondition)
        {
            // No arguments are bound, so strCondition can't use @ placeholders here.
            return Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM news_comments WHERE 1=1" + strCondition));
        }

        public static DataTable GetNewsCommentList(long intNewsId, string strLanguageId, int intPage, int intPageSize, string strCondition)
        {
            // Oldest comments come first. The LEFT JOIN keeps comments whose user is gone, with a
            // null UserName. Only @0 is bound.
            return SqlDb.Query("SELECT c.Id, c.CommentId, c.UserId, u.Name AS UserName, c.Content, c.CreateTime FROM news_comments c LEFT JOIN users u ON u.UserId = c.UserId WHERE c.NewsId = @0" + strCondition + " ORDER BY c.CreateTime, c.Id" + Limit(intPage, intPageSize), intNewsId);
        }

        public static void AddNewsComment(long intNewsId, long intCommentId, string strUserId, string strContent)
        {
            SqlDb.Execute("INSERT INTO news_comments (NewsId, CommentId, UserId, Content, CreateTime) VALUES (@0, @1, @2, @3, NOW())", intNewsId, intCommentId, strUserId, strContent);
        }

        public static long AddNews(string strSubject, string strContent, int intType, string strReaders, string strAttachment, string strPublishId, string strDeptId)
        {
            // The insert and LAST_INSERT_ID run as one batch, so the new item's Id is returned.
            return Convert.ToInt64(SqlDb.Scalar("INSERT INTO news (Subject, Content, Type, Readers, Attachment, PublishId, DeptId, CreateTime) VALUES (@0, @1, @2, @3, @4, @5, @6, NOW()); SELECT LAST_INSERT_ID()", strSubject, strContent, intType, strReaders, strAttachment, strPublishId, strDeptId));
        }

        public static void UpdateNews(long intNewsId, string strSubject, string strContent, int intType, string strReaders, string strAttachment)
        {
            SqlDb.Execute("UPDATE news SET Subject = @1, Content = @2, Type = @3, Readers = @4, Attachment = @5 WHERE Id = @0", intNewsId, strSubject, strContent, intType, strReaders, strAttachment);
            DeletePreview(intNewsId);
        }

        public static void DeleteNews(long intNewsId)
        {
            // Comments and viewers are removed before the item in one batch.
            SqlDb.Execute("DELETE FROM news_comments WHERE NewsId = @0; DELETE FROM news_viewers WHERE NewsId = @0; DELETE FROM news WHERE Id = @0", intNewsId);
            DeletePreview(intNewsId);
        }

        /// <summary>The preview that office/news/read writes at an item's first read shows it as it was then.</summary>
        static void DeletePreview(long intNewsId)
        {
            // The file name comes from Global.Encrypt of the id, so it matches the name used when
            // the preview was written.
            string strPreview = Global.RootPath + "/preview/news/" + Global.Encrypt(intNewsId.ToString(), "sys") + ".htm";
            // An item that has never been read has no preview, and then nothing is deleted.
            if (File.Exists(strPreview))
                File.Delete(strPreview);
        }
    }
}
