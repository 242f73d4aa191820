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

        public static string GetTypeName(int intTypeId)
        {
            return ComFunc.nvl(SqlDb.Scalar("SELECT TypeName FROM CmsType WHERE TypeId = @0", intTypeId));
        }

        public static string NormalizePath(string strPath)
        {
            return Path.GetFullPath(strPath.Replace('\\', '/'));
        }

        /// <summary>Moves the files that the user uploaded under the temp id (his temp folder cms/{temp id}) to the stored folder cms/{save id}.</summary>
        public static bool MoveAttachments(string strUserId, string strTempGuid, string strSaveGuid)
        {
            AppSettings settings = new AppSettings();
            try
            {
                new FileService(settings).MoveTempFolder(strUserId, "cms/" + strTempGuid, Path.Combine(Global.RootPath, settings.strAttachPath, "cms", strSaveGuid));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
