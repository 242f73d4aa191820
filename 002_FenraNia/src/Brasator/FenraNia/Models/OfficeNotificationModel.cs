/*
 * Holds the input for an office notification: string fields plus a workflow id and a flags value,
 * both defaulting to zero.
 */
namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 发送办公室通知数据结构
    /// </summary>
    public class OfficeNotificationModel
    {
        public string UserId { get; set; }
        public string ToUserId { get; set; }
        public string ToEmail { get; set; }
        public string NotificationType { get; set; }
        public string NotificationContent { get; set; }
        public string NotificationUrl { get; set; }

        /// <summary>
        /// Stays zero unless the caller assigns a value.
        /// </summary>
        public long WorkflowId { get; set; } = 0;
        public int ExtensionFlags { get; set; } = 0;
    }

}
