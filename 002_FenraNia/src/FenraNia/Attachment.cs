namespace FenraNia
{
    /// <summary>A saved file: strFileName in the attachment folder strAttachmentId (see Common).</summary>
    public class Attachment
    {
        public string strAttachmentId;
        public string strFileName;
    }
}
