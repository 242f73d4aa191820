namespace FenraNia.Code
{
    public class CmsService
    {
        /// <summary>
        /// The URL of image strPrefix + strFileName of item intId in strFolder (under RootPath), or of
        /// strDefaultImage among the site's images when there is no such file.
        /// </summary>
        public object Image(long intId, string strFolder, string strFileName, string strPrefix, string strDefaultImage)
        {
            string strPath = strFolder + "/" + intId + "/" + Path.GetFileName(strPrefix + strFileName);
            return File.Exists(Global.RootPath + "/" + strPath) ? "/" + strPath : Global.strImagePath + strDefaultImage;
        }
    }
}
