using static System.Net.Mime.MediaTypeNames;

namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 流程建立暨轉呈回傳結果
    /// </summary>
    public class FlowCreateForwardResult
    {
        /// <summary>
        /// 回傳  200:成功,500:發生錯誤
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        /// 流程ID
        /// </summary>
        public long WorkflowId { get; set; }

        /// <summary>
        /// 流程名稱
        /// </summary>
        public string WorkflowName { get;  set; }
        /// <summary>
        /// 附件ID
        /// </summary>
        public string AttachmentId { get; set; }

        /// <summary>
        /// 下載失敗原因
        /// </summary>
        public string DownloadError { get; set; }

        /// <summary>
        /// 觸及事項圖檔下載失敗原因
        /// </summary>
        public string DownloadImageError { get; set; }

        /// <summary>
        /// 試算表下載失敗原因
        /// </summary>
        public string DownloadFileError { get; set; }

        /// <summary>
        /// 發生錯誤時顯示
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 執行時間(milliseconds)
        /// </summary>
        public string TotalMilliseconds { get; set; }
    }
}
