using FenraNia.Code;
using FenraNia.Data;
using FenraNia.Identity;

namespace FenraNia.Flow
{
    /// <summary>The flows that the signed-in user may watch.</summary>
    public static class TDeptPrivMent
    {
        public static class fields
        {
            public const string FLOW_ID = "FLOW_ID";
            public const string FLOW_SORT = "FLOW_SORT";
        }

        static System.Security.Claims.ClaimsPrincipal User => Global.HttpContextAccessor.HttpContext.User;

        /// <summary>"ALL", or the ids of the flows the user manages, comma-separated; read once a request.</summary>
        public static string OwnFlows => (string)(Global.HttpContextAccessor.HttpContext.Items["TDeptPrivMent.OwnFlows"] ??=
            new TDeptPriv(0, User.GetUserId(), User.GetDeptId(), User.GetUserRoleId(), SystemConfig.DBA).Flows);

        /// <summary>1 all flows (the administrator), 4 only the user's own.</summary>
        public static int ScopeMonitor(int intUserId) => TFlowService.IsAdmin(intUserId) ? 1 : 4;
    }

    /// <summary>A user's rights on flows: the administrator's on all, the others' on those whose managers name them, their department or role.</summary>
    public class TDeptPriv(int intUnused, int intUserId, int intDeptId, int intRoleId, DbAccess dba)
    {
        string flows;

        public string Flows => flows ??= TDeptPrivMent.ScopeMonitor(intUserId) != 4 ? "ALL" : string.Join(",", dba.GetDataView(
            "SELECT FLOW_ID FROM flow_type WHERE FIND_IN_SET(@0, MANAGE_USER_ID) OR FIND_IN_SET(@1, MANAGE_DEPT_ID) OR FIND_IN_SET(@2, MANAGE_PRIV_ID) ORDER BY FLOW_ID",
            intUserId.ToString(), intDeptId.ToString(), intRoleId.ToString()).Cast<System.Data.DataRowView>().Select(row => row["FLOW_ID"]));

        public bool HasFlowPriv(string strFlowId) => Flows == "ALL" || Flows.Split(',').Contains(strFlowId);
    }
}
