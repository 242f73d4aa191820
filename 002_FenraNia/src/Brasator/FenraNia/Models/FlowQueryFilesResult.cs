using System.Collections.Generic;
using static System.Net.Mime.MediaTypeNames;

namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 流程相關檔案查詢結果
    /// </summary>
    public class FlowQueryFilesResult
    {
        /// <summary>
        /// 回傳  200:成功,500:發生錯誤
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        /// 檔案列表
        /// </summary>
        public List<FlowFileItem> FlowFilesList { get; set; }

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
