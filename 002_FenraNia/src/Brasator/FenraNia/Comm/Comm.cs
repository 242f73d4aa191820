using System.Security.Claims;

// Shared office parts: files, attachment lists and the names of chosen signers.
namespace Brasator.FenraNia.Comm
{
    public class File
    {
        public static long getMaxUploadMB() => Global.digFileSize;

        public static string getNewFileId() => Guid.NewGuid().ToString("N");
    }

    /// <summary>A list of files "file id|?|name|!|..." of a form's row (intForeignId): a row of tbm_meeting_mgmt_attach each.</summary>
    public class Attach
    {
        public string strFormName, strAttachmentFileId, strEditorOrgId;
        public long intForeignId;
        public DateTime dtEditTime;
        public int intAttachmentFileLength;

        public void insert(ClaimsPrincipal user, string strTable = null)
        {
            foreach (string strFile in strAttachmentFileId.Split("|!|", StringSplitOptions.RemoveEmptyEntries))
            {
                string[] aryFile = strFile.Split("|?|");
                SqlDb.Execute("INSERT INTO tbm_meeting_mgmt_attach (form_name, foreign_id, file_id, file_name, client_id, editor_org_id, edit_time) VALUES (@0, @1, @2, @3, @4, @5, @6)",
                    strFormName, intForeignId, aryFile[0], aryFile[1], Global.getClientId(user), strEditorOrgId, dtEditTime);
            }
        }
    }

    public class Signer
    {
        /// <summary>The names of the users of an id list "1-2".</summary>
        public static string getSelectedName(ClaimsPrincipal user, string strIds)
        {
            return global::FenraNia.User.GetUserNames(strIds.Replace('-', ','));
        }
    }
}
