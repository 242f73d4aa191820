/*
 * A slimmer result shape: FlowCreateResult's fields without AttachmentId or the three
 * download-error strings.
 */
namespace Brasator.FenraNia.Models;

public class FlowCreateResultV1
{
    public string? ReturnCode { get; set; }


    public long WorkflowId { get; set; }


    public string? WorkflowName { get; set; }


    public string? ErrorMessage { get; set; }

    public string? TotalMilliseconds { get; set; }
}
