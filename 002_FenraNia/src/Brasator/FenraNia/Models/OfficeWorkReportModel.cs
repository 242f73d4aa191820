namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 發送公文工作報告Polling
    /// </summary>
    public class OfficeWorkReportModel
    {
        /// <summary>
        /// 發文人工號
        /// </summary>
        public string? UserId { get; set; }

        /// <summary>
        /// 收文人工號
        /// </summary>
        public string? ToUserId { get; set; }

        /// <summary>
        /// 工作報告主旨
        /// </summary>
        public string? ReportTitle { get; set; }

        /// <summary>
        /// 工作報告内容種類（0: 文字, 1: 圖片, 2: FLOW網址, 3: 連結網址）
        /// </summary>
        public string? ReportType { get; set; }

        /// <summary>
        /// 工作報告内容
        /// </summary>
        public string? ReportContent { get; set; }

        /// <summary>
        /// 重要公文
        /// </summary>
        public bool Important { get; set; }

        /// <summary>
        /// 附件下載URL
        /// </summary>
        public List<string>? AttachmentDownloadURLs { get; set; }
    }

    /// <summary>
    /// 發送公文工作報告執行結果
    /// </summary>
    public class OfficeWorkReportCreateResult
    {
        /// <summary>
        /// 回傳代碼：空白時為正常執行結果, 有值時是有錯誤發生了
        /// </summary>
        public string? ReturnCode { get; set; }

        /// <summary>
        /// 回傳檔號：附件下載有失敗時為flow檔號
        /// </summary>
        public string? AttachmentId { get; set; }

        /// <summary>
        /// 回傳附件下載錯誤訊息：附件下載失敗的錯誤訊息
        /// </summary>
        public string? DownloadError { get; set; }

        /// <summary>
        /// 回傳錯誤訊息：ReturnCode 沒有成功時的説明
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// 執行時間(毫秒)
        /// </summary>
        public string? TotalMilliseconds { get; set; }
    }
}
