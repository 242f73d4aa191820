using System.Collections.Generic;
using static System.Net.Mime.MediaTypeNames;

namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 流程查詢結果
    /// </summary>
    public class FlowListResult
    {
        /// <summary>
        /// 回傳  200:成功,500:發生錯誤
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        /// 總比數
        /// </summary>
        public long TotalItems { get; set; }

        /// <summary>
        /// 流程暫存列表
        /// </summary>
        public List<FlowRunBase> FlowList { get; set; }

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
