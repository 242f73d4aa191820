/*
 * Result holder that pairs a return code and error text with a FlowToDo list, which stays null
 * until set.
 */
using System.Collections.Generic;

namespace Brasator.FenraNia.Models
{
    public class FlowToDoResult
    {
        public string ReturnCode { get; set; }
        public List<FlowToDo> FlowToDoList { get; set; }
        public string ErrorMessage { get; set; }
        public string TotalMilliseconds { get; set; }
    }
}
