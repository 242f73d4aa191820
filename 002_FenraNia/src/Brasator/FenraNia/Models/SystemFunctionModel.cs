namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// NewTarget starts as true, so a function built without setting it opens in a new window.
    /// </summary>
    public class SystemFunctionModel
    {
        /// <summary>
        /// 菜單代號
        /// </summary>
        public string MenuId { get; set; }

        /// <summary>
        /// 功能名稱
        /// </summary>
        public string FuncName { get; set; }

        /// <summary>
        /// 功能代號
        /// </summary>
        public string FuncCode { get; set; }

        /// <summary>
        /// 功能路徑
        /// </summary>
        public string FuncUrl { get; set; }

        /// <summary>
        /// 開啟於新視窗
        /// </summary>
        public bool NewTarget { get; set; } = true;
    }
}
