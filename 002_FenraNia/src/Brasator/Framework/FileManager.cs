using System.Data;

namespace Brasator.Framework
{
    /// <summary>
    /// A form's files wait in a temp area, RootPath/temp/{temp guid}/. Saved, they move to
    /// RootPath/upload/{area}/{user id}/{temp guid}/ and each gets a sys_file row that names its path.
    /// </summary>
    public static class FileManager
    {
        public static string RootUrl = "/";

        public static string TempFolder(string strTempGuid)
        {
            return Path.Combine(Global.RootPath, "temp", Path.GetFileName(strTempGuid ?? ""));
        }

        public static string[] TempFiles(string strTempGuid)
        {
            string strFolder = TempFolder(strTempGuid);
            return Path.GetFileName(strTempGuid) is null or "" || !Directory.Exists(strFolder) ? [] : Directory.GetFiles(strFolder).Order().ToArray();
        }

        public static long SizeInBytes(string strGroupId, string strArea, string strTempGuid)
        {
            return TempFiles(strTempGuid).Sum(strFile => new FileInfo(strFile).Length);
        }

        /// <summary>Copies a stored file of the current user into the temp area.</summary>
        public static bool AddFile(string strGroupId, string strArea, string strAttachmentId, string strToGroupId, string strTempGuid)
        {
            DataTable dtbFile = SqlDb.Query("SELECT file_name, file_path FROM fl_file WHERE attachmentId = @0 AND sys_user_id = @1", strAttachmentId, BasePage.CurrentUser.UserId);
            if (dtbFile.Rows.Count == 0)
                return false;
            Directory.CreateDirectory(TempFolder(strTempGuid));
            File.Copy(Path.Combine(Global.RootPath, dtbFile.Rows[0]["file_path"].ToString()), Path.Combine(TempFolder(strTempGuid), Path.GetFileName(dtbFile.Rows[0]["file_name"].ToString())), true);
            return true;
        }

        /// <summary>Keeps the temp area's files as the user's, of one work; gives the work id, the first file's id, or 0.</summary>
        public static long SaveTempFiles(string strArea, long intUserId, string strTempGuid, int intWorkType)
        {
            string[] aryFiles = TempFiles(strTempGuid);
            if (aryFiles.Length == 0)
                return 0;
            long[] arySizes = aryFiles.Select(strFile => new FileInfo(strFile).Length).ToArray();
            string strFolder = Path.Combine("upload", strArea, intUserId.ToString(), Path.GetFileName(strTempGuid));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Global.RootPath, strFolder)));
            Directory.Move(TempFolder(strTempGuid), Path.Combine(Global.RootPath, strFolder));
            long lngWorkId = 0;
            for (int i = 0; i < aryFiles.Length; i++)
            {
                string strName = Path.GetFileName(aryFiles[i]);
                long lngId = Convert.ToInt64(SqlDb.Scalar("INSERT INTO sys_file (file_name, file_size, file_path, sys_user_id, work_type, work_id, create_time) VALUES (@0, @1, @2, @3, @4, @5, NOW()); SELECT LAST_INSERT_ID()",
                    strName, arySizes[i], Path.Combine(strFolder, strName), intUserId, intWorkType, lngWorkId));
                if (lngWorkId == 0)
                {
                    lngWorkId = lngId;
                    SqlDb.Execute("UPDATE sys_file SET work_id = @0 WHERE id = @0", lngId);
                }
            }
            return lngWorkId;
        }
    }
}
