using System.Globalization;

namespace FenraNia.Code
{
    /// <summary>Site parameters: the client's culture, the groups of users, the attachment settings.</summary>
    public static class SysPara
    {
        /// <summary>Whether the signed-in user is a member of the group (table sysGroupMember).</summary>
        public static bool ValidGroupMember(string strGroupCode)
        {
            return Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM sysGroupMember WHERE GroupCode = @0 AND UserId = @1", strGroupCode, Global.strLoginUserId)) > 0;
        }

        /// <summary>An attachment setting: PhysicalApplicationPath is the writable web root, with a closing "/".</summary>
        public static string FetchAttaElement(string strKey)
        {
            return strKey == "PhysicalApplicationPath" ? Global.RootPath.TrimEnd('/') + "/" : ConfigService.GetConfig("app:office:attachment:" + strKey);
        }

        public static ParaClient GetClientPara()
        {
            return new ParaClient { strDefaultCulture = CultureInfo.CurrentUICulture.Name };
        }
    }
}
