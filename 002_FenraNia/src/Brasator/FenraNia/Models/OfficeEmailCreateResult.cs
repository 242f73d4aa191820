/*
 * Carries the outcome of creating an email with the same five string properties as the
 * announcement result.
 */
namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 结果数据结构
    /// </summary>
    public class OfficeEmailCreateResult
    {
        public string ReturnCode { get; set; }
        public string AttachmentId { get; set; }
        public string DownloadError { get; set; }
        public string ErrorMessage { get; set; }
        public string TotalMilliseconds { get; set; }
    }
}
