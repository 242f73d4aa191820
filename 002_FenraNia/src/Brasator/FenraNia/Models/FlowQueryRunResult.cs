using System;

namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 流程查詢與RunFlow的首次回傳基本類
    /// </summary>
    public class FlowQueryRunResult
    {
        /// <summary>
        /// 回傳代碼
        /// </summary>
        public string ReturnCode { get; set; }
        /// <summary>
        /// 文件是否存在
        /// </summary>
        public bool IsExist { get; set; } = true;
        /// <summary>
        /// 是否有檢視或列印權限
        /// </summary>
        public bool IsHaveViewOrPrintPermissions { get; set; } = true;

        /// <summary>
        /// 是否可列印為DOCX
        /// </summary>
        public bool DocxSplitPrint { get; set; } = true;

        /// <summary>
        /// 是否可列印為PDF
        /// </summary>
        public bool PdfSplitPrint { get; set; } = true;
        /// <summary>
        /// 錯誤訊息
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// 執行毫秒數
        /// </summary>
        public string TotalMilliseconds { get; set; }
        /// <summary>
        /// 流程ID
        /// </summary>
        public long WorkflowId { get; set; }
        /// <summary>
        /// 流程名稱
        /// </summary>
        public string WorkflowName { get; set; }
        /// <summary>
        /// 流水號
        /// </summary>
        public long AutoCounter { get; set; }

        /// <summary>
        /// 流程類型編號
        /// </summary>
        public int FlowId { get; set; }
        /// <summary>
        /// 流程類型名稱
        /// </summary>
        public string FlowName { get; set; }

        /// <summary>
        /// 流程分類
        /// (0:流程;1:會議;2:海報欄;3:部門工作紀錄;10:自定義)
        /// </summary>
        public int FlowType { get; set; } = 0;
        /// <summary>
        /// 表單名稱
        /// </summary>
        public string FormName { get; set; }
        /// <summary>
        /// 表單名稱2
        /// </summary>
        public string FormName2 { get; set; }
        /// <summary>
        /// 表單名稱3
        /// </summary>
        public string FormName3 { get; set; }

        /// <summary>
        /// 發起人工號
        /// </summary>
        public string BeginUser { get; set; }
        /// <summary>
        /// 發起人
        /// </summary>
        public string BeginUserName { get; set; }
        /// <summary>
        /// 發起人部門名稱
        /// </summary>
        public string BeginDeptName { get; set; }

        /// <summary>
        /// 執行時間
        /// </summary>
        public DateTime RunTime { get; set; } = DateTime.Now;
        /// <summary>
        /// 結束時間
        /// </summary>
        public DateTime? EndTime { get; set; }
        /// <summary>
        /// 執行端IP
        /// </summary>
        public string RunIp { get; set; }
        /// <summary>
        /// 附件ID
        /// </summary>
        public string AttachmentId { get; set; }
        /// <summary>
        /// 流程狀態 (1:已執行 9:已完成 10:已中止 19:已歸檔 20:已註銷
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 刪除狀態 (1:已刪除)
        /// </summary>
        public int DelFlag { get; set; }
        /// <summary>
        /// 歸檔時間
        /// </summary>
        public DateTime? ArchiveTime { get; set; }
    }
}
