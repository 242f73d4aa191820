namespace FenraNia.Storage
{
    /// <summary>The storage device: the local disk, under RootPath's attachment folder.</summary>
    public class clsStorageService(IServiceProvider services)
    {
        /// <summary>
        /// Makes the folder of a storage category and answers it (the "mission" that an upload stores into). Files
        /// are named by their ids, so the files of every guid of a category share its folder.
        /// </summary>
        public string MkDir(string strStorageCategory, string strStorageGuid)
        {
            string strMission = new AppSettings().strAttachPath + Path.GetFileName(strStorageCategory) + "/";
            Directory.CreateDirectory(Path.Combine(Global.RootPath, strMission));
            return strMission;
        }
    }
}
