/*
 * Carries the outcome of creating an announcement as plain string properties.
 */
namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 结果数据结构
    /// </summary>
    public class OfficeAnnouncementCreateResult
    {
        public string ReturnCode { get; set; }
        public string AttachmentId { get; set; }
        public string DownloadError { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Elapsed time is kept as text, not as a number.
        /// </summary>
        public string TotalMilliseconds { get; set; }
    }
}
