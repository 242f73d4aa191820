namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 系統組織資料回傳
    /// </summary>

    public class SystemDepartmentsResult
    {
        /// <summary>
        /// 回傳代碼：空白時為正常執行結果, 有值時是有錯誤發生了
        /// </summary>
        public string? ReturnCode { get; set; }

        /// <summary>
        /// Ldap組織資料清單
        /// </summary>
        public List<SystemDepartmentModel>? ReturnDepartments { get; set; }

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
    /// 系統組織資料回傳model
    /// </summary>
    public class SystemDepartmentModel
    {
        /// <summary>
        /// 部門編號
        /// </summary>
        public int DeptId { get; set; }

        /// <summary>
        /// 部門代號
        /// </summary>
        public string? DeptNo { get; set; }

        /// <summary>
        /// 上層部門
        /// </summary>
        public int ParentDept { get; set; }

        /// <summary>
        /// 部門名稱
        /// </summary>
        public string? DeptName { get; set; }

        /// <summary>
        /// 該部門的管理者工號
        /// </summary>
        public string? Manager { get; set; }

        /// <summary>
        /// 該部門的領導者工號
        /// </summary>
        public string? Leader { get; set; }

        /// <summary>
        /// 部門電話號碼
        /// </summary>
        public string? TelNo { get; set; }

        /// <summary>
        /// 部門功能
        /// </summary>
        public string? DeptFunc { get; set; }
    }
}
