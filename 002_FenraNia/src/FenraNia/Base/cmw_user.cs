/*
 * Reads a user's name and sex from the users table by id; GetById fills the card and tells whether
 * the user exists, and it never sets the photo fields.
 */
using System.Data;
using FenraNia.Code;

namespace FenraNia.Base
{
    /// <summary>A user's card: name, sex (1 male, 2 female) and photo (iVarIconSys "03": sVarPhoto is a URL).</summary>
    public class cmw_user
    {
        public string strName;
        public int iVarSex;
        public string iVarIconSys = "";
        public string sVarPhoto = "";

        public bool GetById(long intUserId)
        {
            DataTable dtbUser = SqlDb.Query("SELECT Name, Sex FROM users WHERE UserId = @0", intUserId.ToString());
            // When there is no row, every field keeps its earlier value.
            if (dtbUser.Rows.Count == 0)
                return false;
            strName = Convert.ToString(dtbUser.Rows[0]["Name"]);
            // Any Sex other than "M", including null or empty, gives 2 (female).
            iVarSex = Convert.ToString(dtbUser.Rows[0]["Sex"]) == "M" ? 1 : 2;
            return true;
        }
    }
}
