/*
 * Mirrors FlowToDoResult property for property but is a distinct type, so edits to one don't reach
 * the other.
 */
using System.Collections.Generic;

namespace Brasator.FenraNia.Models
{
    public class FlowToDoResultV1
    {
        public string ReturnCode { get; set; }
        public List<FlowToDo> FlowToDoList { get; set; }
        public string ErrorMessage { get; set; }
        public string TotalMilliseconds { get; set; }
    }
}
