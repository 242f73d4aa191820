namespace Brasator.FenraNia.Models 
{
    /// <summary>
    /// This uses the same envelope as the other results. ReturnUserManagementScope stays null
    /// unless set, and TotalMilliseconds is a string.
    /// </summary>
    public class UserManagementScopeResult
    {
        /// <summary>
        /// 回傳代號，SUCCESS：成功、ERROR：失敗
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        /// 是否查詢到使用者
        /// </summary>
        public bool IsUserExist { get; set; }

        /// <summary>
        /// 使用者管理範圍
        /// </summary>
        public UserManagementScopeModel ReturnUserManagementScope{ get; set; }

        /// <summary>
        /// 回傳訊息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 程序執行時間
        /// </summary>
        public string TotalMilliseconds { get; set; }
    }
}
