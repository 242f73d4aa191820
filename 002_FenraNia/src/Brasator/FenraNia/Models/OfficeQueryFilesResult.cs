/*
 * Carries a file query's outcome with string status fields and a list of OfficeFileItem entries.
 */
using System.Collections.Generic;

namespace Brasator.FenraNia.Models
{
    /// <summary>
    /// 结果数据结构
    /// </summary>
    public class OfficeQueryFilesResult
    {
        public string ReturnCode { get; set; }
        /// <summary>
        /// Null until assigned, since no empty list is created.
        /// </summary>
        public List<OfficeFileItem> OfficeFilesList { get; set; }
        public string ErrorMessage { get; set; }
        public string TotalMilliseconds { get; set; }
    }
}
