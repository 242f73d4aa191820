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
        public int intFormId;
        public int intFormId2;
        public int intFormId3;
        public int tmFormTitle1Width;
        public string strFlowDeptData;
        public string strFormTitle1Content;
        public string strFormTitle2Content;
        public string strFormTitle3Content;
    }

    public class FlowTypeUtility
    {
        private readonly ClassMng clsMng;

        public FlowTypeUtility(ClassMng cls)
        {
            clsMng = cls;
        }

        /// <summary>The flow with its forms and managing departments; null when there is no such flow.</summary>
        public FlowTypeModel GetFlowTypeDataById(string strId)
        {
            DataTable dtb = clsMng.GetFlowTypeDataTableByFlowId(int.TryParse(strId, out int id) ? id : 0);
            if (dtb.Rows.Count == 0)
                return null;
            DataRow row = dtb.Rows[0];
            return new FlowTypeModel
            {
                intFlowId = id, strFlowName = row["FLOW_NAME"].ToString(), strFlowTypeName = row["FLOW_NAME"].ToString(),
                intFlowSort = Convert.ToInt32(row["IS_FOLDER"]), strFlowDeptData = row["MANAGE_DEPT_ID"].ToString(),
                intFormId = Convert.ToInt32(row["FORM_ID"]), intFormId2 = Convert.ToInt32(row["FORM_ID2"]), intFormId3 = Convert.ToInt32(row["FORM_ID3"])
            };
        }

        /// <summary>The comma list of title fields as a URL query value.</summary>
        public string FlowTitleFieldToUrl(string strFields) => System.Net.WebUtility.UrlEncode(strFields ?? "");
    }

    public class FlowUtility
    {
        private readonly ClassMng clsMng;
        public List<FlowTypeModel> listData = new List<FlowTypeModel>();

        public FlowUtility(ClassMng cls)
        {
            clsMng = cls;
        }

        /// <summary>The users of the departments that manage the flow.</summary>
        public DataTable GetFlowDeptEmpData(int intFlowId) =>
            SqlDb.Query("SELECT U.USER_ID, U.USER_NAME FROM T_USER U JOIN flow_type F ON FIND_IN_SET(U.DEPT_ID, F.MANAGE_DEPT_ID) WHERE F.FLOW_ID = @0", intFlowId);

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
