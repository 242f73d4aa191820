using System.Data;
using FenraNia.Code;
using FenraNia.Identity;

namespace FenraNia.Flow
{
    /// <summary>The work on a user's step of a run: complete, delegate, forward (the monitor pages and their mobile twins).</summary>
    public static partial class FlowRun
    {
        /// <summary>Null when the run is open and its latest step of the user is in hand, else the key of what stops it; dvwPassed the user's steps.</summary>
        public static string OpenStep(long intRunId, TUser user, out DataView dvwPassed)
        {
            dvwPassed = GetPassedPrcs((int)intRunId, user.UserId);
            Tuple<int, int, bool> result = CheckFlowRun((int)intRunId, user);
            if (!result.Item3)
                return "the_workflow_does_not_exist";
            if (result.Item1 == 2)
                return "the_workflow_has_ended";
            if (result.Item1 == 1)
                return "this_workflow_has_been_delegated_to";
            return dvwPassed.Count > 0 && Convert.ToInt32(dvwPassed[0]["PRCS_FLAG"]) <= 2 ? null : "there_are_no_statement_options_to_configure_for_this_step";
        }

        /// <summary>The run's current step that the user holds: FLOW_ID, FLOW_MODEL, PRCS_ID, FLOW_PRCS, PRCS_NAME, RUN_NAME, BEGIN_USER; none once the run ended.</summary>
        public static DataView CurrentStep(long intRunId, int intUserId) =>
            SqlDb.Query("SELECT R.FLOW_ID, R.FLOW_MODEL, R.PRCS_ID, P.FLOW_PRCS, S.PRCS_NAME, R.RUN_NAME, R.BEGIN_USER FROM flow_run R" +
                " JOIN flow_run_process P ON P.RUN_ID = R.RUN_ID AND P.PRCS_ID = R.PRCS_ID LEFT JOIN flow_process S ON S.FLOW_ID = R.FLOW_ID AND S.PRCS_ID = P.FLOW_PRCS" +
                " WHERE R.RUN_ID = @0 AND R.END_TIME = @1 AND P.USER_ID = @2 AND P.PRCS_FLAG IN (1, 2)", intRunId, SystemValue.Date0, intUserId.ToString()).DefaultView;

        /// <summary>Ends the run at its current step, which the user holds: the steps and the run PRCS_FLAG 4 with END_TIME. False when it ended already.</summary>
        public static bool Complete(long intRunId, int intUserId)
        {
            if (CurrentStep(intRunId, intUserId).Count == 0)
                return false;
            SqlDb.BeginTransaction();
            try
            {
                SqlDb.Execute("UPDATE flow_run SET PRCS_FLAG = 4, END_TIME = NOW() WHERE RUN_ID = @0", intRunId);
                SqlDb.Execute("UPDATE flow_run_process SET PRCS_FLAG = 4, END_TIME = NOW(), DELIVER_TIME = NOW() WHERE RUN_ID = @0 AND PRCS_FLAG <> 3", intRunId);
                SqlDb.EndTransaction(true);
                return true;
            }
            catch
            {
                SqlDb.EndTransaction(false);
                throw;
            }
        }

        /// <summary>Hands the user's step in hand to another user and logs it (OP_FLAG 3). False when there is none.</summary>
        public static bool Entrust(long intRunId, string strUserId, string strToUserId)
        {
            int intCount = SqlDb.Execute("UPDATE flow_run_process SET USER_ID = @0 WHERE RUN_ID = @1 AND USER_ID = @2 AND PRCS_FLAG IN (1, 2)" +
                " AND EXISTS (SELECT 1 FROM users WHERE UserId = @0)", strToUserId, intRunId, strUserId);
            if (intCount > 0)
            {
                SqlDb.Execute("UPDATE flow_run SET TO_ID = @0 WHERE RUN_ID = @1 AND TO_ID = @2", strToUserId, intRunId, strUserId);
                SqlDb.Execute("INSERT INTO flow_run_log (RUN_ID, FLOW_ID, OP_FLAG, USER_ID, TO_USER) SELECT RUN_ID, FLOW_ID, 3, @0, @1 FROM flow_run WHERE RUN_ID = @2",
                    strUserId, strToUserId, intRunId);
            }
            return intCount > 0;
        }

        /// <summary>The steps of the flow's definition that follow a step, and whether their first user is chosen by default.</summary>
        public static DataView NextSteps(int intFlowId, int intFlowPrcs) =>
            SqlDb.Query("SELECT PRCS_ID, PRCS_NAME, TOP_DEFAULT FROM flow_process WHERE FLOW_ID = @0 AND PARENT_PRCS = @1 ORDER BY PRCS_ID",
                intFlowId, intFlowPrcs).DefaultView;

        /// <summary>The users that a step of the definition allows (USER_ID, USER_NAME, DEPT_ID, DEPT_NAME), its filter applied for a user of the department.</summary>
        public static DataView StepUsers(int intFlowId, int intFlowPrcs, int intDeptId) =>
            SqlDb.Query("SELECT U.UserId AS USER_ID, U.Name AS USER_NAME, U.DepartmentId AS DEPT_ID, D.Name AS DEPT_NAME FROM flow_process S JOIN users U" +
                " LEFT JOIN departments D ON D.DepartmentId = U.DepartmentId WHERE S.FLOW_ID = @0 AND S.PRCS_ID = @1" +
                " AND ((S.PRCS_USER = '' AND S.PRCS_DEPT = '' AND S.PRCS_PRIV = '') OR FIND_IN_SET(U.UserId, S.PRCS_USER) OR FIND_IN_SET(U.DepartmentId, S.PRCS_DEPT) OR FIND_IN_SET(U.RoleId, S.PRCS_PRIV))" +
                " AND (S.USER_FILTER <> 1 OR U.DepartmentId = @2) ORDER BY U.DepartmentId, U.UserId", intFlowId, intFlowPrcs, intDeptId.ToString()).DefaultView;

        /// <summary>
        /// Hands the run from the user's current step to the step intFlowPrcsTo of the definition (a free flow: any number) and the handlers
        /// strToUserIds (comma-separated; strHostUserId the host, else the first); logs it (OP_FLAG 1) and mails the handlers, the creator
        /// and all the run's handlers as asked. False when the user holds no step of an open run or no handler is given.
        /// </summary>
        public static bool Forward(long intRunId, int intUserId, int intFlowPrcsTo, string strToUserIds, string strHostUserId,
            bool isNotification, bool isNoticeCreateUser, bool isNoticeAllUser, string strText)
        {
            DataView dvStep = CurrentStep(intRunId, intUserId);
            string[] aryToIds = (strToUserIds ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();
            if (dvStep.Count == 0 || aryToIds.Length == 0)
                return false;
            string strHost = aryToIds.Contains(strHostUserId) ? strHostUserId : aryToIds[0];
            int intPrcsId = Convert.ToInt32(dvStep[0]["PRCS_ID"]);
            SqlDb.BeginTransaction();
            try
            {
                SqlDb.Execute("UPDATE flow_run_process SET PRCS_FLAG = 4, DELIVER_TIME = NOW(), END_TIME = NOW() WHERE RUN_ID = @0 AND PRCS_ID = @1 AND USER_ID = @2",
                    intRunId, intPrcsId, intUserId.ToString());
                foreach (string strToId in aryToIds)
                    SqlDb.Execute("INSERT INTO flow_run_process (RUN_ID, PRCS_ID, FLOW_ID, FLOW_PRCS, USER_ID, PARENT_ID, OP_FLAG, PRCS_FLAG, PRE_USER, TIMEOUT)" +
                        " SELECT @0, @1, @2, @3, @4, 0, @5, 1, @6, COALESCE((SELECT TIMEOUT FROM flow_process WHERE FLOW_ID = @2 AND PRCS_ID = @3 LIMIT 1), 0)",
                        intRunId, intPrcsId + 1, dvStep[0]["FLOW_ID"], intFlowPrcsTo, strToId, strToId == strHost ? 1 : 2, intUserId.ToString());
                SqlDb.Execute("UPDATE flow_run SET PRCS_ID = @1, FLOW_PRCS = @2, PRCS_FLAG = 1, TO_ID = @3 WHERE RUN_ID = @0", intRunId, intPrcsId + 1, intFlowPrcsTo, strHost);
                SqlDb.Execute("INSERT INTO flow_run_log (RUN_ID, FLOW_ID, PRCS_ID, FROM_PRCS, FLOW_PRCS, OP_FLAG, USER_ID, TO_USER) VALUES (@0, @1, @2, @3, @4, 1, @5, @6)",
                    intRunId, dvStep[0]["FLOW_ID"], intPrcsId, dvStep[0]["FLOW_PRCS"], intFlowPrcsTo, intUserId.ToString(), strHost);
                SqlDb.EndTransaction(true);
            }
            catch
            {
                SqlDb.EndTransaction(false);
                throw;
            }
            List<string> listMailTo = new();
            if (isNotification)
                listMailTo.AddRange(aryToIds);
            if (isNoticeCreateUser)
                listMailTo.Add(Convert.ToString(dvStep[0]["BEGIN_USER"]));
            if (isNoticeAllUser)
                listMailTo.AddRange(SqlDb.Query("SELECT DISTINCT USER_ID FROM flow_run_process WHERE RUN_ID = @0", intRunId).Rows.Cast<DataRow>().Select(row => Convert.ToString(row["USER_ID"])));
            if (listMailTo.Count > 0)
                new global::Brasator.FenraNia.Office.EmailManager().Insert("", intUserId, string.Join(",", listMailTo.Distinct()), $"{dvStep[0]["RUN_NAME"]}: {strText}", $"{dvStep[0]["RUN_NAME"]}: {strText}", "", 0);
            return true;
        }
    }
}
