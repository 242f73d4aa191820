using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace FenraNia.Pages.office.mgmt.meeting.mgmt
{
    [RequestFormLimits(MultipartBodyLengthLimit = 20971520)] // 20MB
    [RequestSizeLimit(20971520)]
    [IgnoreAntiforgeryToken]
    [Authorize]
    public class upload_imageModel : PageModel
    {
        //宣告多國語系
        private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

        public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public ActionResult OnPost(IFormFile upload)
        {
            var file = Request.Form.Files.Count > 0 ? Request.Form.Files[0] : null;
            string strPath = "/data/userdata/temp/webapp";
            // 遠端儲存裝置是否啟用
            if (!Global.getStorageEnable().Equals("N"))
                strPath = "/temp/webapp";
            if (file != null)
            {
                var strGuid = Guid.NewGuid().ToString("N");
                // 遠端儲存裝置是否啟用
                if (Global.getStorageEnable().Equals("N"))
                {
                    if (!System.IO.Directory.Exists(Global.strStorageDevice + strPath))
                    {
                        System.IO.Directory.CreateDirectory(Global.strStorageDevice + strPath);
                    }

                    // 判斷實體路徑是否存在
                    if (!System.IO.Directory.Exists(Global.strStorageDevice + strPath + "/" + strGuid))
                    {
                        System.IO.Directory.CreateDirectory(Global.strStorageDevice + strPath + "/" + strGuid);
                    }
                }
                else
                {
                    if (!System.IO.Directory.Exists(Global.strApplicationPath + strPath))
                    {
                        System.IO.Directory.CreateDirectory(Global.strApplicationPath + strPath);
                    }

                    // 判斷實體路徑是否存在
                    if (!System.IO.Directory.Exists(Global.strApplicationPath + strPath + "/" + strGuid))
                    {
                        System.IO.Directory.CreateDirectory(Global.strApplicationPath + strPath + "/" + strGuid);
                    }
                }
                // 遠端儲存裝置是否啟用
                if (Global.getStorageEnable().Equals("N"))
                {
                    using (var fileStream = new FileStream(Global.strStorageDevice + strPath + "/" + strGuid + "/" + System.IO.Path.GetFileName(file.FileName), FileMode.Create, FileAccess.Write))
                    {
                        Task tastk = file.CopyToAsync(fileStream);
                        Task.WaitAll(tastk); //等待非同步寫入完成
                    }
                }
                else
                {
                    using (var fileStream = new FileStream(Global.strApplicationPath + strPath + "/" + strGuid + "/" + System.IO.Path.GetFileName(file.FileName), FileMode.Create, FileAccess.Write))
                    {
                        Task tastk = file.CopyToAsync(fileStream);
                        Task.WaitAll(tastk); //等待非同步寫入完成
                    }
                }
                string strUrl = strPath + "/" + strGuid + "/" + file.FileName;
                // 若遠端寫入服務未啟動，會導致圖片無法正常顯示
                // 遠端儲存裝置是否啟用
                if (!Global.getStorageEnable().Equals("N"))
                    strUrl = "/data" + strUrl;
                string CKEditorFuncNum = Request.Query["CKEditorFuncNum"];
                string url = @"<script>window.parent.CKEDITOR.tools.callFunction(" + CKEditorFuncNum + @", '" + strUrl + @"', '檔案上傳成功!!')</script>";
                return Content(url, "text/html");
            }
            else
            {
                string CKEditorFuncNum = Request.Query["CKEditorFuncNum"];
                string url = @"<script>window.parent.CKEDITOR.tools.callFunction(" + CKEditorFuncNum + @", null, '無圖片!!')</script>";
                return Content(url, "text/html");
            }
        }
    }
}
