using System.Collections.Concurrent;
using System.Data;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace FenraNia
{
    /// <summary>
    /// One of a flow's three forms (FlowType 0, 1, 2: FORM_ID, FORM_ID2, FORM_ID3 of flow_type), its items (form_item) and the
    /// flow's rights. Setting QueryItem/2/3 stores the query/Excel columns of that form; PostingResult answers that save.
    /// </summary>
    public class ClsFormPriv
    {
        public string DomainName { get; set; }
        public int FlowId { get; set; }
        public int FlowType { get; set; }
        public string QueryItem { get => GetColumn("QUERY_ITEM"); set => Store("QUERY_ITEM", value); }
        public string QueryItem2 { get => GetColumn("QUERY_ITEM2"); set => Store("QUERY_ITEM2", value); }
        public string QueryItem3 { get => GetColumn("QUERY_ITEM3"); set => Store("QUERY_ITEM3", value); }

        static IDictionary<object, object> Items => Global.HttpContextAccessor.HttpContext.Items;

        public static string PostingResult() => Items.TryGetValue("ClsFormPriv.PostingResult", out object value) ? (string)value : "";

        void Store(string column, string value)
        {
            if (SqlDb.Execute("UPDATE flow_type SET " + column + " = @0 WHERE FLOW_ID = @1", value ?? "", FlowId) == 0)
                Items["ClsFormPriv.PostingResult"] = "no flow " + FlowId;
        }

        /// <summary>A column of the flow's row, "" when there is none.</summary>
        public string GetColumn(string column) => SqlDb.Scalar("SELECT " + column + " FROM flow_type WHERE FLOW_ID = @0", FlowId)?.ToString() ?? "";

        string Suffix => FlowType == 0 ? "" : (FlowType + 1).ToString();

        public string GetFormId() => GetColumn("FORM_ID" + Suffix);

        public string GetFormName() => GetFormName(int.TryParse(GetFormId(), out int id) ? id : 0);

        public string GetFormName(int formId) => SqlDb.Scalar("SELECT FORM_NAME FROM form WHERE FORM_ID = @0", formId)?.ToString() ?? "";

        public string GetTopNew() => GetColumn("TOP_NEW_PRIV");
        public string GetNewPriv() => GetColumn("NEW_PRIV");
        public string GetManageUser() => GetColumn("MANAGE_USER_ID");
        public string GetQueryUser() => GetColumn("QUERY_USER");

        /// <summary>The forms, the form of this slot chosen.</summary>
        public List<SelectListItem> GetFormList()
        {
            string strFormId = GetFormId();
            return SqlDb.Query("SELECT FORM_ID, FORM_NAME FROM form ORDER BY FORM_ID").Rows.Cast<DataRow>()
                .Select(r => new SelectListItem(r["FORM_NAME"].ToString(), r["FORM_ID"].ToString(), r["FORM_ID"].ToString() == strFormId)).ToList();
        }

        /// <summary>The items of this slot's form, those among its query columns chosen.</summary>
        public List<SelectListItem> GetItemList()
        {
            int formId = int.TryParse(GetFormId(), out int id) ? id : 0;
            string[] chosen = GetColumn("QUERY_ITEM" + Suffix).Split(',');
            return ClsFlowCache.Items(FlowId, FlowType, formId).Select(i => new SelectListItem(i.Value, i.Key, chosen.Contains(i.Key))).ToList();
        }

        /// <summary>The items of a form, id and name.</summary>
        public static List<KeyValuePair<string, string>> FormItems(int formId) =>
            SqlDb.Query("SELECT ITEM_ID, ITEM_NAME FROM form_item WHERE FORM_ID = @0 ORDER BY ITEM_ID", formId).Rows.Cast<DataRow>()
                .Select(r => new KeyValuePair<string, string>(r["ITEM_ID"].ToString(), r["ITEM_NAME"].ToString())).ToList();
    }

    /// <summary>The items of the flows' forms, by flow, slot and form.</summary>
    public static class ClsFlowCache
    {
        static readonly ConcurrentDictionary<(int, int, int), List<KeyValuePair<string, string>>> forms = new();

        public static List<KeyValuePair<string, string>> Items(int flowId, int slot, int formId) =>
            forms.GetOrAdd((flowId, slot, formId), _ => ClsFormPriv.FormItems(formId));

        public static void ClearFormCache(int flowId, int slot)
        {
            foreach (var key in forms.Keys.Where(k => k.Item1 == flowId && k.Item2 == slot))
                forms.TryRemove(key, out _);
        }
    }

    /// <summary>The flow settings of the configuration (section Flow). This is the plain edition: no enterprise features, no PDF printing.</summary>
    public class ClsConfig
    {
        public string WebConfigFilePath { get; set; }

        public void SettingDomainGuid(string appPath, string domainName) => WebConfigFilePath = appPath;

        public bool IsWithESignature() => ConfigService.Configuration.GetValue("Flow:WithESignature", false);
        public bool IsServerless() => ConfigService.Configuration.GetValue("Flow:Serverless", false);
        public bool IsEnterpriseEdition() => false;
        public bool IsPrintToPdfSupported() => false;

        public string GetValue(string key) => ConfigService.Configuration["Flow:" + key] ?? "";
    }

    /// <summary>Tells a change: writes the request's time and the text to the file that the setting names (none when unset).</summary>
    public static class ClsNotify
    {
        public static void SetNow() => Global.HttpContextAccessor.HttpContext.Items["ClsNotify.Now"] = DateTime.Now;

        public static void Notify(string path, string text)
        {
            if (!string.IsNullOrEmpty(path))
                File.WriteAllText(path, Global.HttpContextAccessor.HttpContext.Items["ClsNotify.Now"] + " " + text);
        }
    }

    /// <summary>A department of T_DEPARTMENT.</summary>
    public class ClsDept
    {
        public int DeptId { get; set; }
        public string DeptName { get; set; }
        public int DeptParent { get; set; }

        public void GetDeptName()
        {
            DataTable dtb = SqlDb.Query("SELECT DEPT_NAME, DEPT_PARENT FROM T_DEPARTMENT WHERE DEPT_ID = @0", DeptId);
            if (dtb.Rows.Count == 0)
                return;
            DeptName = dtb.Rows[0]["DEPT_NAME"].ToString();
            DeptParent = Convert.ToInt32(dtb.Rows[0]["DEPT_PARENT"]);
        }
    }
}
