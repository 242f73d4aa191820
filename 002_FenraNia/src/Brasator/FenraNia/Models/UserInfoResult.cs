namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// IsUserExist is kept apart from ReturnCode, so a call that returns SUCCESS may still have
    /// found no user. ReturnUserInfo stays null unless set.
    /// </summary>
    public class UserInfoResult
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
        /// 使用者資訊
        /// </summary>
        public UserInfoModel ReturnUserInfo { get; set; }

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
    /// Unset ints read as 0, which the field comments map to Sex unknown and NavbarView horizontal;
    /// NotificationAutoPop and Disabled start false. RoleId holds a single int, while several roles
    /// travel in RoleIdString joined by '|', so roles 3 and 7 become "3|7". UserNamePosition takes
    /// either the "name-position" form or the name alone.
    /// </summary>
    public class UserInfoModel
    {
        /// <summary>
        /// 使用者代號
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 使用者姓名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 職稱
        /// </summary>
        public string Position { get; set; }

        /// <summary>
        /// 姓名或職稱，Ex.：姓名-職稱，Ex.：姓名
        /// </summary>
        public string UserNamePosition { get; set; }

        /// <summary>
        /// 部門代號
        /// </summary>
        public int DeptId { get; set; }

        /// <summary>
        /// 部門名稱
        /// </summary>
        public string DeptName { get; set; }

        /// <summary>
        /// 部門階層名稱，Ex.：部門名稱-部門名稱-部門名稱
        /// </summary>
        public string LongDeptName { get; set; }

        /// <summary>
        /// 角色代號，陣列使用 JSON 格式
        /// </summary>
        public int RoleId { get; set; }

        /// <summary>
        /// 角色名稱，陣列使用 JSON 格式
        /// </summary>
        public string RoleName { get; set; }

        /// <summary>
        /// 角色代號，陣列使用|連結
        /// </summary>
        public string RoleIdString { get; set; }
        
        /// <summary>
        /// 保密前綴字，Ex.：(VIP客戶)
        /// </summary>
        public string SecurePrefix { get; set; }

        /// <summary>
        /// 保密手機號碼，Ex.：0912XXXXXX
        /// </summary>
        public string SecureMobile { get; set; }

        /// <summary>
        /// 手機號碼，Ex.：0912000000
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// 部門分機
        /// </summary>
        public string TelDept { get; set; }

        /// <summary>
        /// 電子信箱
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 性別，0：未知、1：男、2：女
        /// </summary>
        public int Sex { get; set; }

        /// <summary>
        /// Base64大頭貼
        /// </summary>
        public string Base64PhotoAvatar { get; set; }

        /// <summary>
        /// 預設選單
        /// </summary>
        public string DefaultMenu { get; set; }

        /// <summary>
        /// 選單位置，0：橫向選單、1：直向選單
        /// </summary>
        public int NavbarView { get; set; }

        /// <summary>
        /// 通知自動開啟
        /// </summary>
        public bool NotificationAutoPop { get; set; }

        /// <summary>
        /// 綁定 IP 位置
        /// </summary>
        public string BindIp { get; set; }

        /// <summary>
        /// 停用
        /// </summary>
        public bool Disabled { get; set; }

        /// <summary>
        /// 語系，Ex.：zh-TW、en-US
        /// </summary>
        public string Culture { get; set; }
    }
}
