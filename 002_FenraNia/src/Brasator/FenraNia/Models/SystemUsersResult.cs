using System.Collections.Generic;

namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// Result envelope for a user list. ReturnUsers starts null and stays null unless set, so check
    /// ReturnCode before reading it. TotalMilliseconds is carried as a string, not a number.
    /// </summary>
    public class SystemUsersResult
    {
        /// <summary>
        /// 回傳代號，SUCCESS：成功、ERROR：失敗
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        /// 使用者清單
        /// </summary>
        public List<SystemUserModel> ReturnUsers { get; set; }

        /// <summary>
        /// 回傳訊息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 程序執行時間，單位：毫秒
        /// </summary>
        public string TotalMilliseconds { get; set; }
    }

    /// <summary>
    /// An unset DeptId reads as 0 and Disabled as false, so an unfilled user looks enabled.
    /// </summary>
    public class SystemUserModel
    {
        /// <summary>
        /// 使用者ID
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 使用者編號
        /// </summary>
        public string UserNo { get; set; }

        /// <summary>
        /// 使用者姓名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 部門代號
        /// </summary>
        public int DeptId { get; set; }

        /// <summary>
        /// 部門名稱
        /// </summary>
        public string DeptName { get; set; }

        /// <summary>
        /// 職稱
        /// </summary>
        public string Position { get; set; }

        /// <summary>
        /// 停用
        /// </summary>
        public bool Disabled { get; set; }
    }
}
