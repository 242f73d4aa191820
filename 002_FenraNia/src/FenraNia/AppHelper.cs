using System.Data.Common;
using MySqlConnector;

namespace FenraNia
{
    public static class AppHelper
    {
        /// <summary>
        /// Starts a transaction on the connection: closing it without CommitTransaction rolls it back. It reads what
        /// is committed meanwhile, such as the work of helpers on connections of their own.
        /// </summary>
        public static void BeginTransaction(DbConnection conn)
        {
            SqlDb.Execute((MySqlConnection)conn, "SET TRANSACTION ISOLATION LEVEL READ COMMITTED; START TRANSACTION");
        }

        public static void CommitTransaction(DbConnection conn)
        {
            SqlDb.Execute((MySqlConnection)conn, "COMMIT");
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
