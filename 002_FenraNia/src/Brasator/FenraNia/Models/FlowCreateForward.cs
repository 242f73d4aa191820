/*
 * Mutable request data with no logic: it has every property of FlowCreate plus ForwardHost and
 * ForwardCC, and everything except FlowId may be null.
 */
namespace Brasator.FenraNia.Models;

public class FlowCreateForward
{
    public int FlowId { get; set; }


    public string? CreateUserId { get; set; }


    public string? WorkflowName { get; set; }
    public List<FlowItemData>? ItemDataList { get; set; }


    public List<FlowItemImageData>? ItemImageDataList { get; set; }


    public List<FlowItemFileData>? ItemFileDataList { get; set; }


    public List<string>? AttachmentDownloadURLs { get; set; }


    public string? ForwardHost { get; set; }


    public string? ForwardCC { get; set; }

}
