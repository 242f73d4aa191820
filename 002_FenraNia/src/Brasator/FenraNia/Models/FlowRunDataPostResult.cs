/*
 * Plain result container holding a return code, a workflow id, two flags and several error
 * strings, each left at its default (null, 0, false) until assigned.
 */
namespace Brasator.FenraNia.Models
{
    public class FlowRunDataPostResult
    {
        public string ReturnCode { get; set; }
        public long WorkflowId { get; set; }
        public bool IsExist { get; set; }
        public bool IsHavePostPermission { get; set; }
        public string AttachmentId { get; set; }
        public string DownloadError { get; set; }
        public string DownloadImageError { get; set; }
        public string DownloadFileError { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Timing is kept as text, not a number.
        /// </summary>
        public string TotalMilliseconds { get; set; }
    }
}
