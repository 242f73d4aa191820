/*
 * Loads, stores, exports and imports flow types with SQL through SqlDb. An instance is keyed by
 * FlowId. GetFlowType fills the properties, and EditFlowType or AddFlowType writes them back
 * through Values, whose order must match Columns. Flags posted by the static Set* methods and the
 * result of SetXml live in the request's HttpContext.Items, so they must be set in the same
 * request, before the write that uses them. GetXml exports the flow and its step templates, and
 * SetXml writes such content back inside one transaction.
 */
using System.Data;
using System.Xml.Linq;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace FenraNia
{
    /// <summary>
    /// A flow type: a flow_type row (FLOW_SORT its category, FLOW_MODEL its kind, FORM_ID/2/3 its three forms, the rights)
    /// and its steps, the flow_process rows without a run. The static Set* flags and PostingResult belong to the current request.
    /// </summary>
    public class ClsFlowType
    {
        // The columns of the rights, which an import takes only with its users.
        static readonly string[] UserColumns = { "TOP_NEW_PRIV", "NEW_PRIV", "NEW_PRIV_DEPT", "NEW_PRIV_ROLE", "MANAGE_USER_ID", "QUERY_USER" };
        /// <summary>
        /// The order matches the Set* methods, the Flags array and the last seven names in Columns,
        /// so changing one means changing all.
        /// </summary>
        static readonly string[] FlagColumns = { "DOCX_SPLIT_PRINT", "PDF_SPLIT_PRINT", "PRINT_SIGNATURE", "PRINT_ATTACH", "PRINT_COMMENT", "PRINT_DIAGRAM", "QUERY_EXCEL" };

        public string DomainName { get; set; }
        public int FlowId { get; set; }
        public string FlowName { get; set; }
        public string FlowNo { get; set; }
        public string FlowDoc { get; set; }
        public string FlowDesc { get; set; }
        public string AutoName { get; set; }
        public string AutoCounter { get; set; }
        public int AutoLen { get; set; }
        public string AutoEdit { get; set; }
        public string FlowType { get; set; }
        public string FlowTypeName { get; set; }
        public string SortId { get; set; }
        public string TopNewPriv { get; set; }
        public string NewPriv { get; set; }
        public string NewPrivDept { get; set; }
        public string NewPrivRole { get; set; }
        public string ManagePriv { get; set; }
        public string QueryPriv { get; set; }
        public string RuleOther { get; set; }
        public int FormId { get; set; }
        public int FormId2 { get; set; }
        public int FormId3 { get; set; }
        /// <summary>The print and Excel flags, in the order of FlagColumns.</summary>
        public bool[] Flags { get; set; } = new bool[FlagColumns.Length];

        /// <summary>
        /// Per-request storage: it needs a current HttpContext, and what it holds is gone after the
        /// request.
        /// </summary>
        static IDictionary<object, object> Items => Global.HttpContextAccessor.HttpContext.Items;

        static void SetFlag(int index, bool value) => Items["ClsFlowType." + FlagColumns[index]] = value;

        /// <summary>
        /// Null when the request set no value for that flag, so Values falls back to the loaded
        /// Flags.
        /// </summary>
        static bool? PostedFlag(int index) => Items.TryGetValue("ClsFlowType." + FlagColumns[index], out object value) ? (bool)value : null;

        /// <summary>"" when the request's last flow type change went well, else what failed.</summary>
        public static string PostingResult() => Items.TryGetValue("ClsFlowType.PostingResult", out object value) ? (string)value : "";

        public static void SetDocxSplitPrint(bool value) => SetFlag(0, value);
        public static void SetPdfSplitPrint(bool value) => SetFlag(1, value);
        public static void SetPrintTemplateSignature(bool value) => SetFlag(2, value);
        public static void SetPrintTemplateAttach(bool value) => SetFlag(3, value);
        public static void SetPrintTemplateComment(bool value) => SetFlag(4, value);
        public static void SetPrintTemplateDiagram(bool value) => SetFlag(5, value);
        public static void SetQueryExcel(bool value) => SetFlag(6, value);

        /// <summary>The order and rule-user columns are made by db/flowtype.sql: nothing is left to update.</summary>
        public static void UpdateColumnOrder() { }
        public static void UpdateColumnRuleUsers() { }

        /// <summary>
        /// Queries the table on every call and gives null when no flow has FlowId.
        /// </summary>
        DataRow Row()
        {
            DataTable dtb = SqlDb.Query("SELECT * FROM flow_type WHERE FLOW_ID = @0", FlowId);
            return dtb.Rows.Count > 0 ? dtb.Rows[0] : null;
        }

        public string GetFlowName() => Row()?["FLOW_NAME"].ToString() ?? "";

        /// <summary>The flow exists.</summary>
        public bool IsUsed() => Row() != null;

        /// <summary>Runs of the flow exist, so its kind is not offered for change.</summary>
        public bool IsUsedByOthers() => Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM flow_run WHERE FLOW_ID = @0", FlowId)) > 0;

        /// <summary>
        /// Throws when no row has FlowId. Form ids and rights are not loaded, so EditFlowType
        /// writes whatever those properties hold. A flag is true only when its column is 1.
        /// </summary>
        public void GetFlowType()
        {
            DataRow row = Row();
            FlowName = row["FLOW_NAME"].ToString();
            FlowNo = row["FLOW_NO"].ToString();
            FlowDoc = row["FLOW_DOC"].ToString();
            FlowDesc = row["FLOW_DESC"].ToString();
            AutoName = row["AUTO_NAME"].ToString();
            AutoCounter = row["AUTO_COUNTER"].ToString();
            AutoLen = Convert.ToInt32(row["AUTO_LEN"]);
            AutoEdit = row["AUTO_EDIT"].ToString();
            FlowType = row["FLOW_MODEL"].ToString();
            SortId = row["FLOW_SORT"].ToString();
            RuleOther = row["RULE_OTHER"].ToString();
            for (int i = 0; i < FlagColumns.Length; i++)
                Flags[i] = Convert.ToInt32(row[FlagColumns[i]]) == 1;
        }

        /// <summary>The next free number.</summary>
        public void GetMaxFlowNo() =>
            FlowNo = SqlDb.Scalar("SELECT COALESCE(MAX(CAST(FLOW_NO AS UNSIGNED)), 0) + 1 FROM flow_type").ToString();

        /// <summary>
        /// The selected item follows FlowType: "1" is fixed and "2" is free, and any other value
        /// selects neither.
        /// </summary>
        public List<SelectListItem> GetTypeList() => new List<SelectListItem>
        {
            new SelectListItem("Fixed flow", "1", FlowType == "1"),
            new SelectListItem("Free flow", "2", FlowType == "2")
        };

        /// <summary>
        /// Items come in ORDER_NO order, with the one whose id equals SortId selected.
        /// </summary>
        public List<SelectListItem> GetSortList()
        {
            return SqlDb.Query("SELECT FLOW_TYPE_ID, FLOW_TYPE_NAME FROM T_FLOW_TYPE ORDER BY ORDER_NO").Rows.Cast<DataRow>()
                .Select(r => new SelectListItem(r["FLOW_TYPE_NAME"].ToString(), r["FLOW_TYPE_ID"].ToString(), r["FLOW_TYPE_ID"].ToString() == SortId)).ToList();
        }

        /// <summary>The names of the users of a comma list of ids.</summary>
        public string GetUserNames(string ids) => User.GetUserNames(ids, ",");

        /// <summary>Who may start the flow: the users', departments' and roles' names.</summary>
        public string GetNewPriv(string strNewUser, string strNewDept, string strNewRole) =>
            string.Join(",", new[] { GetUserNames(strNewUser), Dept.GetDeptNames(strNewDept, ","), strNewRole ?? "" }
                .Where(s => s != ""));

        object[] Values()
        {
            // A flag posted in this request wins over the loaded one.
            bool Flag(int i) => PostedFlag(i) ?? Flags[i];
            // The array follows Columns, with FlowId last at @27. An unparsable SortId becomes 0,
            // an unparsable FlowType becomes 1, and null text becomes "".
            return new object[] { FlowName ?? "", int.TryParse(SortId, out int sort) ? sort : 0, int.TryParse(FlowType, out int model) ? model : 1, FlowNo ?? "",
                FlowDoc ?? "", FlowDesc ?? "", AutoName ?? "", AutoCounter ?? "", AutoLen, AutoEdit ?? "", FormId, FormId2, FormId3,
                TopNewPriv ?? "", NewPriv ?? "", NewPrivDept ?? "", NewPrivRole ?? "", ManagePriv ?? "", QueryPriv ?? "", RuleOther ?? "",
                Flag(0), Flag(1), Flag(2), Flag(3), Flag(4), Flag(5), Flag(6), FlowId };
        }

        const string Columns = "FLOW_NAME, FLOW_SORT, FLOW_MODEL, FLOW_NO, FLOW_DOC, FLOW_DESC, AUTO_NAME, AUTO_COUNTER, AUTO_LEN, AUTO_EDIT, FORM_ID, FORM_ID2, FORM_ID3, "
            + "TOP_NEW_PRIV, NEW_PRIV, NEW_PRIV_DEPT, NEW_PRIV_ROLE, MANAGE_USER_ID, QUERY_USER, RULE_OTHER, " + "DOCX_SPLIT_PRINT, PDF_SPLIT_PRINT, PRINT_SIGNATURE, PRINT_ATTACH, PRINT_COMMENT, PRINT_DIAGRAM, QUERY_EXCEL";

        /// <summary>Stores the flow with the request's flags; a kind that is not posted stays.</summary>
        public bool EditFlowType()
        {
            // A kind that was not posted is reloaded from the row, which throws when the flow does
            // not exist.
            if (string.IsNullOrEmpty(FlowType))
                FlowType = Row()["FLOW_MODEL"].ToString();
            string[] cols = Columns.Split(", ");
            // Builds SET FLOW_NAME = @0, ..., QUERY_EXCEL = @26 WHERE FLOW_ID = @27, and succeeds
            // only when Execute reports exactly one row.
            return SqlDb.Execute("UPDATE flow_type SET " + string.Join(", ", cols.Select((c, i) => c + " = @" + i)) + " WHERE FLOW_ID = @" + cols.Length, Values()) == 1;
        }

        /// <summary>Adds the flow (under FlowId where one is given) and sets FlowId.</summary>
        public bool AddFlowType()
        {
            int count = Columns.Split(", ").Length;
            // The last value, FlowId, is sent as null when it is 0 or less, so the database picks
            // the id; otherwise the given id is inserted.
            object id = SqlDb.Scalar("INSERT INTO flow_type (" + Columns + ", FLOW_ID) VALUES (" + string.Join(", ", Enumerable.Range(0, count + 1).Select(i => "@" + i))
                + "); SELECT LAST_INSERT_ID()", Values().Select((v, i) => i == count && FlowId <= 0 ? null : v).ToArray());
            FlowId = Convert.ToInt32(id);
            return FlowId > 0;
        }

        /// <summary>
        /// Makes one child per column holding its text, with DBNull as empty. The listed columns
        /// and those starting with art_ are left out.
        /// </summary>
        static XElement Element(string name, DataRow row, params string[] skip) =>
            new XElement(name, row.Table.Columns.Cast<DataColumn>().Where(c => !skip.Contains(c.ColumnName) && !c.ColumnName.StartsWith("art_"))
                .Select(c => new XElement(c.ColumnName, row[c].ToString())));

        /// <summary>The flow and its steps as a FlowXml element.</summary>
        public string GetXml()
        {
            XElement xml = Element("FlowXml", Row(), "FLOW_ID");
            // Only step templates, the rows without a run_id, are exported, in PRCS_ID order. ID,
            // FLOW_ID and run_id are left out, so the XML can be imported under another flow.
            foreach (DataRow row in SqlDb.Query("SELECT * FROM flow_process WHERE FLOW_ID = @0 AND run_id IS NULL ORDER BY PRCS_ID", FlowId).Rows)
                xml.Add(Element("Process", row, "ID", "FLOW_ID", "run_id"));
            return xml.ToString();
        }

        /// <summary>
        /// Imports the inside of a FlowXml element into the flow (a new one when flowId is 0 or unknown) and replaces its steps; the
        /// rights only when userOn, the category from sortId where it is a number. PostingResult tells how it went.
        /// </summary>
        public static void SetXml(int flowId, string xml, bool userOn, string sortId)
        {
            SqlDb.BeginTransaction();
            bool done = false;
            try
            {
                // The text must be the children only. A whole FlowXml element would nest inside
                // this root, yield no FLOW_NAME and fail with FormatException.
                XElement root = XElement.Parse("<FlowXml>" + xml + "</FlowXml>");
                HashSet<string> flowColumns = ColumnsOf("flow_type");
                // Only elements that name a real flow_type column are kept, never FLOW_ID, and the
                // rights only when userOn. A repeated element name makes ToDictionary throw
                // ArgumentException, which is not among the caught types.
                var values = root.Elements().Where(e => e.Name != "Process" && flowColumns.Contains(e.Name.LocalName) && e.Name != "FLOW_ID"
                    && (userOn || !UserColumns.Contains(e.Name.LocalName))).ToDictionary(e => e.Name.LocalName, e => (object)e.Value);
                if (int.TryParse(sortId, out int sort))
                    values["FLOW_SORT"] = sort;
                if (!values.ContainsKey("FLOW_NAME"))
                    throw new FormatException("no FLOW_NAME");
                // An id that matches no flow creates a new row from FLOW_NAME, and Update then
                // sets the remaining values on it.
                if (new ClsFlowType { FlowId = flowId }.Row() == null)
                    flowId = Convert.ToInt32(SqlDb.Scalar("INSERT INTO flow_type (FLOW_NAME) VALUES (@0); SELECT LAST_INSERT_ID()", values["FLOW_NAME"]));
                Update("flow_type", values, "FLOW_ID", flowId);
                // Old templates are deleted while the rows of runs are kept. Each imported step is
                // inserted with its flow, its PRCS_ID (0 when absent) and its name, then given its
                // other columns by its new ID.
                SqlDb.Execute("DELETE FROM flow_process WHERE FLOW_ID = @0 AND run_id IS NULL", flowId);
                HashSet<string> stepColumns = ColumnsOf("flow_process");
                foreach (XElement step in root.Elements("Process"))
                {
                    long id = Convert.ToInt64(SqlDb.Scalar("INSERT INTO flow_process (FLOW_ID, PRCS_ID, PRCS_NAME) VALUES (@0, @1, @2); SELECT LAST_INSERT_ID()",
                        flowId, (int?)step.Element("PRCS_ID") ?? 0, (string)step.Element("PRCS_NAME") ?? ""));
                    Update("flow_process", step.Elements().Where(e => stepColumns.Contains(e.Name.LocalName) && e.Name != "ID" && e.Name != "FLOW_ID" && e.Name != "run_id")
                        .ToDictionary(e => e.Name.LocalName, e => (object)e.Value), "ID", id);
                }
                Items["ClsFlowType.PostingResult"] = "";
                // done turns true only after every statement has run, and EndTransaction in
                // finally receives it even when an exception escapes.
                done = true;
            }
            catch (Exception ex) when (ex is System.Xml.XmlException || ex is FormatException || ex is MySqlConnector.MySqlException)
            {
                // Malformed XML, a non-numeric PRCS_ID and database errors become the
                // PostingResult message; other exceptions propagate.
                Items["ClsFlowType.PostingResult"] = ex.Message;
            }
            finally
            {
                SqlDb.EndTransaction(done);
            }
        }

        /// <summary>
        /// LIMIT 0 returns no rows but still gives the table's column names.
        /// </summary>
        static HashSet<string> ColumnsOf(string table) =>
            SqlDb.Query("SELECT * FROM " + table + " LIMIT 0").Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToHashSet();

        static void Update(string table, Dictionary<string, object> values, string key, object id)
        {
            if (values.Count == 0)
                return;
            List<string> cols = values.Keys.ToList();
            // For example, FLOW_NAME and FLOW_NO give UPDATE flow_type SET FLOW_NAME = @0, FLOW_NO
            // = @1 WHERE FLOW_ID = @2. An empty set returns before any SQL is run.
            SqlDb.Execute("UPDATE " + table + " SET " + string.Join(", ", cols.Select((c, i) => c + " = @" + i)) + " WHERE " + key + " = @" + cols.Count,
                cols.Select(c => values[c]).Append(id).ToArray());
        }
    }
}
