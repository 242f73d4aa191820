namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 公文附件明細檔
    /// </summary>
    public class OfficeFileItem
    {
        /// <summary>
        /// 附件編號
        /// </summary>
        public Int64 AttachId { get; set; }

        /// <summary>
        /// 附件類型
        /// </summary>
        public string? AttachType { get; set; }

        /// <summary>
        /// 檔號
        /// </summary>
        public string? AttachmentId { get; set; }

        /// <summary>
        /// 原來檔名
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// 添加人工號
        /// </summary>
        public string? UserId { get; set; }

        /// <summary>
        /// 添加人姓名
        /// </summary>
        public string? UserName { get; set; }

        /// <summary>
        /// 添加人部門
        /// </summary>
        public string? DeptName { get; set; }

        /// <summary>
        /// 添加時間
        /// </summary>
        public DateTime? AddTime { get; set; }

        /// <summary>
        /// 添加IP位址
        /// </summary>
        public string? AddIp { get; set; }

        /// <summary>
        /// 附檔類型
        /// </summary>
        public string? ContentType { get; set; }

        /// <summary>
        /// 附檔長度
        /// </summary>
        public long? ContentLength { get; set; }

        /// <summary>
        /// 附件GUID
        /// </summary>
        public string? FileGuid { get; set; }

        /// <summary>
        /// 删除FLAG
        /// </summary>
        public bool DeleteFlag { get; set; } = true;
    }
}
