/*
 * Holds the input for an office announcement as settable properties, with nullable dates, an
 * importance flag defaulting to false and a list of URLs.
 */
using System;
using System.Collections.Generic;

namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 发送办公室公告数据结构
    /// </summary>
    public class OfficeAnnouncementModel
    {
        public string UserId { get; set; }
        public string ToId { get; set; }
        public string ToUser { get; set; }
        public string Subject { get; set; }
        public string AnnouncementContent { get; set; }
        /// <summary>
        /// Both dates are nullable, so null marks a bound that was not given.
        /// </summary>
        public DateTime? BeginDate { get; set; }
        public DateTime? EndDate { get; set; }

        public bool Important { get; set; } = false;
        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        public List<string> AttachmentDownloadURLs { get; set; }
    }

}
