using System.Data;
using FenraNia.Code;
using FenraNia.Identity;

namespace FenraNia.Flow
{
    /// <summary>The rights of a user on a run.</summary>
    public class TFlowService
    {
        public static class fields
        {
            public const string BEGIN_USER = "BEGIN_USER";
            public const string FLOW_MODEL = "FLOW_MODEL";
        }

        public TFlowService(int intUnused)
        {
        }

        static bool Any(string strSql, params object[] args) => Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM " + strSql, args)) > 0;

        internal static bool IsAdmin(int intUserId) => Any("users WHERE UserId = @0 AND IsAdmin = 1", intUserId.ToString());

        /// <summary>A run can be retracted while it is open and no handler after the first step has done his part.</summary>
        public bool IsReBackPriv(int intUserId, long intRunId) =>
            !Any("flow_run_process WHERE RUN_ID = @0 AND PRCS_ID > 1 AND PRCS_FLAG > 2", intRunId)
            && !Any("flow_run WHERE RUN_ID = @0 AND END_TIME <> @1", intRunId, SystemValue.Date0);

        /// <summary>The administrator ends runs.</summary>
        public bool IsFinishPriv(int intUserId, long intRunId) => IsAdmin(intUserId);

        public bool IsDeletePriv(int intUserId, long intRunId) => IsAdmin(intUserId) || Any("flow_run WHERE RUN_ID = @0 AND BEGIN_USER = @1", intRunId, intUserId.ToString());

        /// <summary>The administrator and the run's handlers.</summary>
        public bool IsRunExecutePriv(int intUserId, long intRunId) => IsAdmin(intUserId) || Any("flow_run_process WHERE RUN_ID = @0 AND USER_ID = @1", intRunId, intUserId.ToString());

        /// <summary>The SQL text of a time expression, the empty date when it is null.</summary>
        public string compareTime(string strExpression) => $"COALESCE(DATE_FORMAT({strExpression}, '%Y-%m-%d %H:%i:%s'), '{SystemValue.Date0}')";
    }

    public static class TFlowProcessService
    {
        public static class fields
        {
            public const string PRCS_ID = "PRCS_ID";
            public const string PRCS_NAME = "PRCS_NAME";
        }
    }

    public static class TFlowRunPrcsService
    {
        public static class fields
        {
            public const string RUN_NAME = "RUN_NAME";
            public const string FLOW_PRCS = "FLOW_PRCS";
            public const string PRCS_NAME = "PRCS_NAME";
        }
    }

    public static partial class FlowRun
    {
        /// <summary>(0 in hand, 1 delegated by the user, 2 ended; the user it was delegated to; the run exists).</summary>
        public static Tuple<int, int, bool> CheckFlowRun(int intRunId, TUser user)
        {
            DataTable dtbRun = SqlDb.Query("SELECT END_TIME FROM flow_run WHERE RUN_ID = @0", intRunId);
            if (dtbRun.Rows.Count == 0)
                return Tuple.Create(0, 0, false);
            if (Convert.ToDateTime(dtbRun.Rows[0]["END_TIME"]) != DateTime.MinValue)
                return Tuple.Create(2, 0, true);
            object objToUser = SqlDb.Scalar("SELECT TO_USER FROM flow_run_log WHERE RUN_ID = @0 AND USER_ID = @1 AND OP_FLAG = 3 ORDER BY ID DESC LIMIT 1", intRunId, user.UserId.ToString());
            bool blHolds = Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM flow_run_process WHERE RUN_ID = @0 AND USER_ID = @1 AND PRCS_FLAG IN (1, 2)", intRunId, user.UserId.ToString())) > 0;
            return objToUser != null && !blHolds ? Tuple.Create(1, GeneralTool.StrToInt(objToUser.ToString()), true) : Tuple.Create(0, 0, true);
        }

        /// <summary>The user's steps of the run, the latest first.</summary>
        public static DataView GetPassedPrcs(int intRunId, int intUserId) =>
            SqlDb.Query("SELECT R.RUN_NAME, R.FLOW_MODEL, P.PRCS_ID, P.FLOW_PRCS, P.PRCS_FLAG, S.PRCS_NAME FROM flow_run_process P JOIN flow_run R ON R.RUN_ID = P.RUN_ID" +
                " LEFT JOIN flow_process S ON S.FLOW_ID = P.FLOW_ID AND S.PRCS_ID = P.FLOW_PRCS WHERE P.RUN_ID = @0 AND P.USER_ID = @1 ORDER BY P.PRCS_ID DESC",
                intRunId, intUserId.ToString()).DefaultView;

        /// <summary>A time taken in days, hours and minutes, each part that is not 0 (the monitor's and the mobile diagram's).</summary>
        public static string TimeSpanFormat(TimeSpan span, Microsoft.Extensions.Localization.IStringLocalizer _stringLocalizer)
        {
            string RtStr = "";
            if (span.Days != 0)
                RtStr = RtStr + span.Days + _stringLocalizer["day"] + _stringLocalizer["time_unit_"];

            if (span.Hours != 0)
                RtStr = RtStr + span.Hours + _stringLocalizer["hour"] + _stringLocalizer["time_unit_"];

            if (span.Minutes != 0)
                RtStr = RtStr + span.Minutes + _stringLocalizer["minute"] + _stringLocalizer["time_unit_"];
            return RtStr;
        }
    }
}
