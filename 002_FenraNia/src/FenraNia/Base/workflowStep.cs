/*
 * Turns a plan's workflow steps into a table and hands it to Common.GetWorkflowStep with the
 * Horizontal block.
 */
using System.Data;

namespace FenraNia.Base
{
    public enum StdStatus { staPlan }

    public class workflowStep
    {
        /// <summary>The steps of plan intId's workflow with their times and manager.</summary>
        public string WorkflowProgressByAction(StdStatus status, long intId)
        {
            DataTable dtbStep = new DataTable();
            foreach (string strColumn in new[] { "Number", "Step", "WorkflowProgress", "StartTime", "LimitTime", "CompleteTime", "Postponements", "Manager", "Status" })
                dtbStep.Columns.Add(strColumn);
            foreach (string strStep in Plan.GetWorkflowList(Plan.GetPlanWorkflow(intId), "en-US").Split('|'))
            {
                // Each step is split on '`' into the nine columns in order, and the eighth, a
                // manager id, is replaced by that user's name. A step with fewer than eight fields
                // throws.
                string[] fields = strStep.Split('`');
                fields[7] = User.GetUserName(fields[7], "en-US");
                dtbStep.Rows.Add(fields);
            }
            return Common.GetWorkflowStep(Common.enumWorkflowBlock.Horizontal, dtbStep, true);
        }
    }
}
