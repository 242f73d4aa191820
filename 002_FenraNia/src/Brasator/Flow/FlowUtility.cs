using System.Data;
using Brasator.Code;

namespace Brasator.Flow
{
    /// <summary>A flow of flow_type. intFlowSort is 0 for a flow, 1 for a folder (IS_FOLDER).</summary>
    public class FlowTypeModel
    {
        public int intFlowId;
        public int intFlowSort;
        public string strFlowName;
        public string strFlowTypeName;
    }

    public class FlowUtility
    {
        private readonly ClassMng clsMng;
        public List<FlowTypeModel> listData = new List<FlowTypeModel>();

        public FlowUtility(ClassMng cls)
        {
            clsMng = cls;
        }

        /// <summary>Loads the flows into listData, in their order; strAction names the page that asks ("delete": the search and the bin).</summary>
        public void GetLocalFlowTypeData(string strAction)
        {
            listData.Clear();
            foreach (DataRow row in clsMng.GetDataTable("SELECT FLOW_ID, FLOW_NAME, IS_FOLDER FROM flow_type ORDER BY CLASS_ORDER, FLOW_ID").Rows)
                listData.Add(new FlowTypeModel
                {
                    intFlowId = Convert.ToInt32(row["FLOW_ID"]),
                    intFlowSort = Convert.ToInt32(row["IS_FOLDER"]),
                    strFlowName = row["FLOW_NAME"].ToString(),
                    strFlowTypeName = row["FLOW_NAME"].ToString()
                });
        }
    }
}
