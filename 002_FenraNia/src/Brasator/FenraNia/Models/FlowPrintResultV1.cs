using static System.Net.Mime.MediaTypeNames;

namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 流程列印結果
    /// </summary>
    public class FlowPrintResultV1
    {
        /// <summary>
        /// 回傳  200:成功,500:發生錯誤
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        /// 流程是否存在
        /// </summary>
        public bool IsExist { get; set; } = true;

        /// <summary>
        /// 生產PDF的finalAttId
        /// </summary>
        public string ReturnAttachId { get; set; }


        /// <summary>
        /// 附件檔名
        /// </summary>
        public string ReturnFileName { get; set; }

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
