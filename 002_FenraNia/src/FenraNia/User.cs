using FenraNia.Code;

namespace FenraNia
{
    public class User
    {
        public static string GetUserName(string strUserId, string strLanguageId)
        {
            return Convert.ToString(SqlDb.Scalar("SELECT Name FROM users WHERE UserId = @0", strUserId));
        }
    }
}
