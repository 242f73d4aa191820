/*
 * Data holders with no logic: a configuration name and value, a file's storage provider and path,
 * and a download record.
 */
namespace CoreNet.Service
{
    public class LibSystemConfigModel
    {
        public string var_name { get; set; }
        public string var_value { get; set; }
    }

    public class LibStorageModel
    {
        /// <summary>The one storage here: the local disk under PathShareUtility.</summary>
        public const string Local = "local";
        public string storage_provider { get; set; }
        public string file_path { get; set; }
    }

    public class LibDownloadModel
    {
        public string record_id { get; set; }
        public string file_name { get; set; }
        public string storage_provider { get; set; }
        public string storage_path { get; set; }
    }
}
