namespace Brasator.Attachment
{
    /// <summary>Where an upload goes: the folder under the upload root, whether it may be made, and whether thumbnails go with a deletion.</summary>
    public class ClsFileUploadParam
    {
        public string RelativeFolderPath { get; set; }
        public bool isCanCreateFolder { get; set; }
        public bool DeleteThumbnail { get; set; }
    }
}
