namespace FenraNia.Code
{
    /// <summary>Where uploaded files are kept under RootPath, and how large one may be: the app:office:attachment:* settings.</summary>
    public class AppSettings
    {
        public string strAttachPath = Setting("path", "upload/attachment/");
        public string strTempPath = Setting("temp_path", "upload/temp/");

        /// <summary>The largest file in KB that an upload takes: max_size (9999 when unset), default_size (512 when unset) when max_size is 0.</summary>
        public long intMaxFileSizeKB
        {
            get
            {
                if (!int.TryParse(Setting("max_size", ""), out int limit) || limit < 0)
                    limit = 9999;
                if (!int.TryParse(Setting("default_size", ""), out int defaultLimit) || defaultLimit <= 0)
                    defaultLimit = 512;
                return limit == 0 ? defaultLimit : limit;
            }
        }

        static string Setting(string strKey, string strDefault)
        {
            string value = ConfigService.GetConfig("app:office:attachment:" + strKey);
            return value == "" ? strDefault : value;
        }
    }

    /// <summary>
    /// The folders of uploaded files on the local disk, served at the same paths: a user's temp folders, where files
    /// wait until their item is saved, and the folders of the items' files ("cmsPosts/{post id}").
    /// </summary>
    public class FileService(AppSettings settings)
    {
        public string GetTempPath(string strUserId, string strPath)
        {
            return Path.Combine(Global.RootPath, settings.strTempPath, strUserId, strPath);
        }

        public string GetTempUrl(string strUserId, string strPath)
        {
            return "/" + settings.strTempPath + strUserId + "/" + strPath;
        }

        public void DeleteTempFolder(string strUserId, string strPath)
        {
            string path = GetTempPath(strUserId, strPath);
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        /// <summary>The folder of item intId's files in strFolder; a post's files are named by intPostId when it is given.</summary>
        public string GetAttachPath(long intId, string strDeptId, string strFolder, long intPostId = 0)
        {
            return Path.Combine(Global.RootPath, settings.strAttachPath, strFolder, (intPostId > 0 ? intPostId : intId).ToString());
        }

        /// <summary>Moves the files of the user's temp folder strPath into strFolder and removes the temp folder; answers their names.</summary>
        public string[] MoveTempFolder(string strUserId, string strPath, string strFolder)
        {
            string path = GetTempPath(strUserId, strPath);
            if (!Directory.Exists(path))
                return [];
            Directory.CreateDirectory(strFolder);
            string[] names = Directory.GetFiles(path).Select(Path.GetFileName).ToArray();
            foreach (string name in names)
                File.Move(Path.Combine(path, name), Path.Combine(strFolder, name), true);
            Directory.Delete(path, true);
            return names;
        }

        public string GetAttachUrl(long intId, string strFolder, string strFile)
        {
            return "/" + settings.strAttachPath + strFolder + "/" + intId + "/" + Uri.EscapeDataString(strFile);
        }
    }
}
