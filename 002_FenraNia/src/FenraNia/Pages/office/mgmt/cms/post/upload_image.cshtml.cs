/*
 * Receives one image from an editor upload and answers with JSON: url on success, or error.message
 * on failure. The request body is capped at 20971520 bytes, antiforgery tokens are not checked,
 * and the image is written over one fixed file, image plus its extension, in a single temp folder
 * under ../upload/tmp. An extension must be in the built-in image list and, when the attach
 * setting is not empty, must also appear in that setting.
 */
using System;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using FenraNia;

namespace FenraNia.Pages.office.mgmt.cms.post
{
    [Authorize()]
    [IgnoreAntiforgeryToken]
    [RequestSizeLimit(20971520)]
    [RequestFormLimits(MultipartBodyLengthLimit = 20971520)]
    public partial class upload_imageModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<upload_imageModel> _stringLocalizer;

        public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "type_id", SupportsGet = true)]
        public string? strTypeId{ get; set; }


        #region 上传文件

        public ActionResult OnPost([FromForm] IFormFile upload)
        {
            if(NoPermission())
            {
                // Rights are checked before any folder is created or any file is read.
                return Content("{\"error\":{\"message\":\"" + _stringLocalizer["您没有权限进行该操作！"] + "\"}}");
            }

            // 获取系统设置的允许上传的附件类型
            string? strAttach = SysConfig.GetValue("attach");

            // 允许上传的图片类型
            string strImageTypes = ".jpg|.jpeg|.png|.webp|.gif";

            try
            {
                FileStream fs;
                BinaryReader br;


                // *****临时功能start*****
                // 判断临时目录是否存在，若不存在则创建
                if (!Directory.Exists(AppHelper.NormalizePath(Server.MapPath("../upload/tmp/00000000000000000000000000000000"))))
                {
                    // The temp folder is created on first use, so later uploads find it in place.
                    Directory.CreateDirectory(AppHelper.NormalizePath(Server.MapPath("../upload/tmp/00000000000000000000000000000000")));
                }
                int intIndex = 0;
                // The image list may be split on comma, full-width comma, enumeration comma or
                // bar, and empty entries are dropped.
                foreach (string strI in strImageTypes.Split(new char[] { ',', '，', '、', '|' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string strJ = strI.Trim().ToLower();
                    // Script and page extensions are never written, even if they appear in the
                    // list.
                    if (strJ == "" || strJ == ".asp" || strJ == ".asa" || strJ == ".aspx" || strJ == ".php" || strJ == ".jsp" || strJ == ".htm" || strJ == ".html" || strJ == ".shtml" || strJ == ".cs" || strJ == ".cshtml" || strJ == ".js" || strJ == ".ashx")
                    {
                        continue;
                    }
                    // An entry without a leading dot gets one: jpg becomes .jpg.
                    if (strJ.Substring(0, 1) != ".")
                    {
                        strJ = "." + strJ;
                    }


                    // 上传文件类型不在允许范围内时跳过
                    if (!ComFunc.IsNull(strAttach) && strAttach.IndexOf(strJ) < 0)
                    {
                        // IndexOf is a plain substring search, so the extension only has to occur
                        // somewhere in the attach setting text.
                        continue;
                    }


                    // A missing or empty upload matches no extension and ends in the not-allowed
                    // message.
                    if (upload == null || upload.Length == 0)
                    {
                        continue;
                    }
                    else
                    {
                        // A reader over the upload is opened for each allowed extension before the
                        // file's own extension is compared.
                        br = new BinaryReader(upload.OpenReadStream());
                    }


                    // 获取文件尾缀
                    if (Path.GetExtension(upload.FileName).ToLower() != strJ)
                    {
                        // Only the entry equal to the upload's lower-cased extension is written,
                        // so at most one entry matches.
                        continue;
                    }


                    // Marks that a file was written; if it stays 0, the type is reported as not
                    // allowed.
                    intIndex = 1;
                    // FileMode.Create replaces any earlier image with the same extension, so each
                    // upload overwrites the last one.
                    fs = new FileStream(AppHelper.NormalizePath(Server.MapPath("../upload/tmp/00000000000000000000000000000000/image" + strJ)), FileMode.Create, FileAccess.Write);
                    // The buffer is sized to the whole upload and filled with a single Read call
                    // before being written out.
                    byte[] bytes = new byte[upload.Length];
                    br.Read(bytes, 0, bytes.Length);
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Close();
                }
                // Reached when no extension matched, including the missing-file case.
                if (intIndex == 0)
                {
                    return Content("{\"error\":{\"message\":\"" + _stringLocalizer["系统不允许该类型附件！"] + "\"}}");
                }
                // *****临时功能end*****


                return Content("{\"url\":\"" + ws_attach + "/tmp/00000000000000000000000000000000/image" + Path.GetExtension(upload.FileName).ToLower() + "\"}");
            }
            catch (Exception e)
            {
                // Any exception's message is returned in the same error JSON shape.
                return Content("{\"error\":{\"message\":\"" + e.Message + "\"}}");
            }
        }

        #endregion
    }
}
