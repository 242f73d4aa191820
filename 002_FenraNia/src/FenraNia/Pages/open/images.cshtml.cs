/*
 * Public, rate-limited endpoint that returns a stored PNG for a numeric file id. It looks up the
 * record's file_path, builds the expected local path and checks that the file exists. It then
 * fetches the bytes through the shared storage download and sends them as image/png. Any failed
 * step answers 404.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using CoreNet.Service;
using System.Web;

namespace FenraNia.Pages.open
{
    using Microsoft.AspNetCore.RateLimiting;
    [EnableRateLimiting("openEndpoints")]
    public class imagesModel : PageModel
    {
        [BindProperty(Name = "id", SupportsGet = true)]
        public string strId { get; set; }
        public ActionResult OnGet()
        {
            if (!long.TryParse(strId, out _))
            {
                return NotFound();
            }
            LibCommon pubCls = new LibCommon(HttpContext);
            string cloudStorageInfo;
            string strStoragePath;
            cloudStorageInfo = pubCls.LoadDataDynamicIntoJson("325", strId, "select file_path from document_file_parameter");
            if (string.IsNullOrEmpty(cloudStorageInfo))
            {
                return NotFound();
            }
            // A path containing the {sign} placeholder names the file directly: {sign}.png becomes
            // the id plus .png.
            if (cloudStorageInfo.IndexOf("{sign}") >= 0)
            {
                strStoragePath = cloudStorageInfo.Replace("{sign}.png", strId + ".png");
            }
            else
            {
                // Otherwise file_path is a folder under sources/1/325, joined with exactly one
                // slash. File_path wallpaper and id 17 give sources/1/325/wallpaper/17.png, the
                // same path the appearance page writes.
                if (cloudStorageInfo.Substring(cloudStorageInfo.Length - 1, 1) == "/")
                {
                    strStoragePath = "sources/1/325/" + cloudStorageInfo + strId + ".png";
                }
                else
                {
                    strStoragePath = "sources/1/325/" + cloudStorageInfo + "/" + strId + ".png";
                }
            }
            FileInfo fi = new FileInfo(PathShareUtility.Map(strStoragePath));
            if (!fi.Exists)
            {
                return NotFound();
            }
            LibStorageModel storageModel;
            storageModel = pubCls.LoadStorageInformation("325", strId, System.Net.Http.HttpMethod.Get);
            List<LibDownloadModel> downloadModelList = new List<LibDownloadModel>
            {
                new LibDownloadModel { record_id = "1", file_name = "1.png", storage_provider = storageModel.storage_provider, storage_path = storageModel.file_path }
            };
            string fileName;
            // The delivered file gets a random four-character name plus .png, which is also used
            // as the header value below.
            fileName = pubCls.GetRandom(4, "L") + ".png";
            byte[] fileBytes = pubCls.createDownloadRequest(1, downloadModelList, "0", fileName);
            if (fileBytes == null || fileBytes.Length == 0)
            {
                return NotFound();
            }
            Response.Headers["Content-Disposition"] = HttpUtility.UrlEncode(fileName);
            return File(fileBytes, "image/png");
        }
    }
}
