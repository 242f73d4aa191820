using System;
using System.Collections.Generic;

namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// Result of looking up one form's fields. Unsuffixed members hold Chinese, suffix 2 Japanese
    /// and suffix 3 English. Both existence flags start true, so a new instance reads as found
    /// until a flag is set false. The field lists have no initializer and stay null unless
    /// assigned.
    /// </summary>
    public class FlowQueryFormsModelResult
    { 
        /// <summary>
        /// Normal：正常
        /// Empty：無該張單號 Id
        /// Other：其他錯誤 (需查看是哪個地方產生的 Exception 訊息)
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        /// 流程 Id
        /// </summary>
        public int FlowId { get; set; }

        /// <summary>
        /// 表單 Id
        /// </summary>
        public long WorkflowId { get; set; }
 
        /// <summary>
        /// 該流程 Id 是否存在
        /// </summary>
        public Boolean IsFlowTypeExist { get; set; } = true;

        /// <summary>
        /// 該表單 Id 是否存在  
        /// </summary>
        public Boolean IsWorkflowExist { get; set; } = true;

        /// <summary>
        /// 單別中文
        /// </summary>
        public string FormName { get; set; }

        /// <summary>
        /// 單別日文
        /// </summary>
        public string FormName2 { get; set; }

        /// <summary>
        /// 單別英文
        /// </summary>
        public string FormName3 { get; set; }

        /// <summary>
        /// 表單欄位內容列表(中文)
        /// </summary>
        public List<FlowFormField> FormModel { get; set; }

        /// <summary>
        /// 表單欄位內容列表(日文)
        /// </summary>
        public List<FlowFormField> FormModel2 { get; set; }

        /// <summary>
        /// 表單欄位內容列表(英文) 
        /// </summary>
        public List<FlowFormField> FormModel3 { get; set; }

        /// <summary>
        /// 錯誤訊息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Elapsed time kept as text, not a number, so it must be parsed before any arithmetic or
        /// comparison. Text order differs from numeric order, for example "900" sorts after "1200".
        /// </summary>
        public string TotalMilliseconds { get; set; }
    }
    
    /// <summary>
    /// 表單欄位格式
    /// </summary>
    public class FlowFormField
    {
        /// <summary>
        /// 是第幾個欄位
        /// </summary>
        public int SequenceId { get; set; }

        /// <summary>
        /// 欄位Id
        /// </summary>
        public string FieldId { get; set; }

        /// <summary>
        /// 欄位名稱
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// 這個欄位的控制項型態
        /// TextBox：文字方塊
        /// CheckBox：勾選框
        /// Combox：下拉方塊
        /// CommussionTable：佣金表
        /// DetailTable：明細表
        /// Date：日期
        /// Number：數字
        /// RadioButton：單選框
        /// MemeoBox：備忘錄(多行文字方塊 1.5 行)
        /// MemoBox2：備忘錄(多行文字方塊 4 行)
        /// MemoBox3：備忘錄(多行文字方塊 7 行)
        /// IssueTable：異常處理單
        /// TermTable：期數表格
        /// SmallBatchTable：溫州小批單(訂單明細)
        /// OrderTable：溫州大額單(訂單佣金標準)
        /// BankTermCheck：溫州開證以 Term 進行檢核 (T)
        /// WenZhou：溫州強制設定
        /// ZhongJue：中覺強制設定
        /// Filter：下拉方塊(可搜尋輸入)
        /// ForceSort: 強制簽核順序X (在正常簽核加簽之間的一種難簽核行為)      
        /// </summary>
        public string ControlType { get; set; }
    }
}
