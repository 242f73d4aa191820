/*
 * Mutable data classes with no behaviour: FlowCreateResult reports an outcome, FlowCreate carries
 * request fields, and the three item classes describe the text, image and file entries that
 * FlowCreate lists.
 */
namespace Brasator.FenraNia.Models;

public class FlowCreateResult
{

    public string? ReturnCode { get; set; }

    /// <summary>
    /// This is a non-nullable long, so it reads 0 when never assigned, unlike the string fields,
    /// which stay null.
    /// </summary>
    public long WorkflowId { get; set; }


    public string? WorkflowName { get; set; }


    public string? AttachmentId { get; set; }


    public string? DownloadError { get; set; }


    public string? DownloadImageError { get; set; }


    public string? DownloadFileError { get; set; }


    public string? ErrorMessage { get; set; }


    /// <summary>
    /// This is held as a string, and nothing here parses or formats it.
    /// </summary>
    public string? TotalMilliseconds { get; set; }
}

public class FlowCreate
{
    public int FlowId { get; set; }


    public string? CreateUserId { get; set; }


    public string? WorkflowName { get; set; }
    public List<FlowItemData>? ItemDataList { get; set; }


    public List<FlowItemImageData>? ItemImageDataList { get; set; }


    public List<FlowItemFileData>? ItemFileDataList { get; set; }


    public List<string>? AttachmentDownloadURLs { get; set; }


}

public class FlowItemData
{

    public string? ItemId { get; set; }


    public string? ItemName { get; set; }


    public string? ItemData { get; set; }

}

public class FlowItemImageData
{

    public string? ItemId { get; set; }


    public string? ItemName { get; set; }


    public string? ImageDownloadURL { get; set; }

}

public class FlowItemFileData
{

    public string? ItemId { get; set; }


    public string? ItemName { get; set; }


    /// <summary>
    /// A file item may carry several URLs, whereas an image item holds a single ImageDownloadURL.
    /// </summary>
    public List<string>? FileDownloadURLs { get; set; }

}
