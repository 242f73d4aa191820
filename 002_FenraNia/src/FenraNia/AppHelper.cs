using System.Data.Common;

namespace FenraNia
{
    public static class AppHelper
    {
        /// <summary>Starts the transaction that the statements of this flow of work join, until CommitTransaction or until conn closes without it.</summary>
        public static void BeginTransaction(DbConnection conn)
        {
            SqlDb.BeginTransaction();
        }

        public static void CommitTransaction(DbConnection conn)
        {
            SqlDb.EndTransaction(true);
        }

        public static string NewTempGuid()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>A new save id: 32 hex digits.</summary>
        public static string NewSaveGuid()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>Deletes the file or folder, if there is one.</summary>
        public static void DeletePath(string strPath)
        {
            if (Directory.Exists(strPath))
                Directory.Delete(strPath, true);
            else
                File.Delete(strPath);
        }

        public static string GetTypeName(int intTypeId)
        {
            return ComFunc.nvl(SqlDb.Scalar("SELECT TypeName FROM CmsType WHERE TypeId = @0", intTypeId));
        }

        public static string NormalizePath(string strPath)
        {
            return Path.GetFullPath(strPath.Replace('\\', '/'));
        }

        /// <summary>Moves the files that the user uploaded under the temp id (his temp folder cms/{temp id}, the id written as events/upload_image writes it) to strFolder, by default the stored folder cms/{save id}.</summary>
        public static bool MoveAttachments(string strUserId, string strTempGuid, string strSaveGuid, string strFolder = null)
        {
            AppSettings settings = new AppSettings();
            try
            {
                new FileService(settings).MoveTempFolder(strUserId, "cms/" + (Guid.TryParse(strTempGuid, out Guid guid) ? guid.ToString() : strTempGuid), strFolder ?? Path.Combine(Global.RootPath, settings.strAttachPath, "cms", strSaveGuid));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
