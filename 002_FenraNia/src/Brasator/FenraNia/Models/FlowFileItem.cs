using System;

namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 單筆附件項目
    /// 對應「附件設定 → 檔案清單 → 單列附件」
    /// </summary>
    public class FlowFileItem
    {
        /// <summary>
        /// 附件 Id（GetFlowWorkFileAttachment）
        /// </summary>
        public long AttachId { get; set; } 

        /// <summary>
        /// 附件類型代碼
        /// </summary>
        public string AttachType { get; set; }

        /// <summary>
        /// 附件識別碼（流水號 / 子表單用）
        /// </summary>
        public string AttachmentId { get; set; }

        /// <summary>
        /// 附件檔案名稱
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 上傳人工號
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 上傳人姓名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 上傳人部門
        /// </summary>
        public string DeptName { get; set; }

        /// <summary>
        /// 上傳時間
        /// </summary>
        public DateTime? AddTime { get; set; }

        /// <summary>
        /// 上傳來源 IP
        /// </summary>
        public string AddIp { get; set; }

        /// <summary>
        /// 備註
        /// </summary>
        public string AddRemark { get; set; }

        /// <summary>
        /// HTTP ContentType
        /// 例如：
        /// image/png
        /// application/pdf
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// HTTP ContentLength
        /// 注意：service 回傳 number，可能為 null → 用 long?
        /// </summary>
        public long? ContentLength { get; set; }

        /// <summary>
        /// 實際檔案在 IIS 檔案伺服器的 Guid
        /// 對應 service：filesGuid
        /// </summary>
        public string FileGuid { get; set; }

        /// <summary>
        /// 刪除 UI 顯示用
        /// （原始輸出編號檔案否）
        /// </summary>
        public bool DeleteFlag { get; set; } = true;
    }
}
