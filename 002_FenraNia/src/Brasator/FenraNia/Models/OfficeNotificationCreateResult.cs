/*
 * Carries a notification's creation outcome; unlike the other create results it has no attachment
 * fields.
 */
namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 结果数据结构
    /// </summary>
    public class OfficeNotificationCreateResult
    {
        public string ReturnCode { get; set; }
        public string ErrorMessage { get; set; }
        public string TotalMilliseconds { get; set; }
    }
}
