/*
 * Holds the input for an office email as settable properties with no defaults.
 */
using System.Collections.Generic;

namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 发送办公室邮件数据结构
    /// </summary>
    public class OfficeEmailModel
    {
        public string UserId { get; set; }
        public string ToUserId { get; set; }
        /// <summary>
        /// Several ids share one string here, unlike the URL list below.
        /// </summary>
        public string ToIds { get; set; }
        public string Subject { get; set; }
        public string EmailContent { get; set; }
        public List<string> AttachmentDownloadURLs { get; set; }
    }
}
