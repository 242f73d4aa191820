// Stand-in for the remote serverless platform that runs the flows' functions (it can't be had here): it keeps the
// functions that were deleted on it, by key and version.
namespace Serverless
{
    public static class Platform
    {
        public static readonly List<string> Deleted = new List<string>();

        public static bool Delete(string key, string version)
        {
            lock (Deleted)
                Deleted.Add(key + "@" + version);
            return true;
        }
    }
}
