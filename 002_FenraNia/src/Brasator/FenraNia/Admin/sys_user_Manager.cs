using System.Data;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Brasator.FenraNia.Admin
{
    /// <summary>A user as the pages know it; the group and the client are the user's domain.</summary>
    public class sys_user
    {
        public int UserId { get; set; }
        public string GroupId { get; set; }
        public string ClientId { get; set; }
        public string RoleIdString { get; set; }
        public List<SelectListItem> Roles { get; set; }
    }

    public class sys_user_Manager
    {
        public sys_user GetItem_fromCache(long intUserId)
        {
            return GetItem_fromCache(intUserId.ToString());
        }

        /// <summary>The user of that id, or null.</summary>
        public sys_user GetItem_fromCache(string strUserId)
        {
            DataTable dtbUser = SqlDb.Query("SELECT UserId, RoleId, DomainName FROM users WHERE UserId = @0", strUserId);
            if (dtbUser.Rows.Count == 0)
                return null;
            DataRow row = dtbUser.Rows[0];
            return new sys_user { UserId = int.Parse(row["UserId"].ToString()), GroupId = row["DomainName"].ToString(), ClientId = row["DomainName"].ToString(), RoleIdString = row["RoleId"].ToString(), Roles = [new SelectListItem(row["RoleId"].ToString(), row["RoleId"].ToString())] };
        }
    }

    /// <summary>The names that the attendee lists show: a user id's name.</summary>
    public class TreeRoleDataManager
    {
        public string GetRoleName(string strUserId)
        {
            return global::FenraNia.User.GetUserName(strUserId, "");
        }
    }

    /// <summary>A department as a group.</summary>
    public class GroupManager
    {
        public (string GroupName, string GroupId) GetItem(string strClientId, string strGroupId)
        {
            return (global::FenraNia.Dept.GetDeptNames(strGroupId), strGroupId);
        }
    }
}
