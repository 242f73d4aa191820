namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 系統目錄來源清單
    /// </summary>
    public class SystemMenuResult
    {
        /// <summary>
        /// 回傳代碼：空白時為正常執行結果, 有值時是有錯誤發生了
        /// </summary>
        public string? ReturnCode { get; set; }

        /// <summary>
        /// 系統目錄清單
        /// </summary>
        public List<SystemMenuModel>? ReturnSystemMenu { get; set; }

        /// <summary>
        /// 系統目錄功能清單
        /// </summary>
        public List<SystemFunctionModel>? ReturnSystemFunction { get; set; }

        /// <summary>
        /// 回傳錯誤訊息：ReturnCode 沒有成功時的説明
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// 執行時間(毫秒)
        /// </summary>
        public string? TotalMilliseconds { get; set; }
    }

    /// <summary>
    /// 系統目錄清單
    /// </summary>
    public class SystemMenuModel
    {
        /// <summary>
        /// 功能編號
        /// </summary>
        public string? MenuId { get; set; }

        /// <summary>
        /// 功能名稱
        /// </summary>
        public string? MenuName { get; set; }
    }
}
