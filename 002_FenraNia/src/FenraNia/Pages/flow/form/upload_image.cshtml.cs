using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Localization;
using System.Security.Cryptography;
using System.Resources;
using FenraNia.Base;
using Microsoft.AspNetCore.Authorization;

namespace FenraNia.Pages.flow.form
{
	/// <summary>
	/// 20971520 bytes is 20 × 1024 × 1024, and it caps both the whole request and the multipart
	/// body; antiforgery validation is skipped for this handler.
	/// </summary>
	[RequestSizeLimit(20971520)]
	[RequestFormLimits(MultipartBodyLengthLimit = 20971520)]
	[IgnoreAntiforgeryToken]
	[Authorize]
	public class upload_imageModel : PageModel
	{
		private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

		public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer) => _stringLocalizer = stringLocalizer;

		#region  OnPost
		public ActionResult OnPost(IFormFile upload) 
		{
			// The encoder is allowed to keep '+', so Base64 output keeps its '+' characters
			// literal while quotes and similar characters in the values are still escaped.
			var encoderSettings = new System.Text.Encodings.Web.TextEncoderSettings();
			encoderSettings.AllowCharacters('+');
			var javaScriptEncoder = System.Text.Encodings.Web.JavaScriptEncoder.Create(encoderSettings);

			// The image check is made on the file name's content type, not on the file bytes.
			if (upload != null && upload.Length > 0 && GeneralTool.GetContentType(upload.FileName).StartsWith("image/"))
			{
				string strWebRootPath = FlowLib.GetWebRootDir();
				string strPath = "/FenraNia/FlowAPI/form/control/image/upload/";
				string strDirPath = Path.GetFullPath($"{strWebRootPath}{strPath}");

				if (!Directory.Exists(strDirPath))
				{
					Directory.CreateDirectory(strDirPath);
				}

				string strName;
				string strNewFileName;
				string strExtName;

				strName = Path.GetFileName(upload.FileName);
				strExtName = Path.GetExtension(upload.FileName);
				// A name that is only an extension, such as ".png", is replaced with image_ plus
				// the current date and that extension.
				if (upload.FileName == strExtName)
				{
					strNewFileName = $"image_{FlowLib.GetCurrDate()}{strExtName}";
				}
				else
				{
					strNewFileName = strName;
				}
				string strPhysicalPath;
				FileInfo fileInfo;
				string strBaseName = Path.GetFileNameWithoutExtension(strNewFileName);
				string strNewExtName = Path.GetExtension(strNewFileName);
				// The base name stays fixed, so on repeated collisions "logo.png" becomes
				// "logo_1.png", then "logo_2.png", and so on until a free name is found.
				int intSerial = 0;
				do
				{
					strNewFileName = Path.GetFileName(strNewFileName);
					strPhysicalPath = Path.GetFullPath($"{strDirPath}{strNewFileName}");
					fileInfo = new FileInfo(strPhysicalPath);
					if (fileInfo.Exists) strNewFileName = $"{strBaseName}_{++intSerial}{strNewExtName}";
				} while (fileInfo.Exists);

				// The whole file is held in memory, which the 20 MB limit bounds.
				var buffer = new byte[upload.Length];

				using (var stream = upload.OpenReadStream())
				{
					// ReadExactly throws if the stream ends before it has supplied Length bytes.
					stream.ReadExactly(buffer, 0, buffer.Length);
					stream.Close();
					stream.Dispose();
					MD5 md5 = new MD5CryptoServiceProvider();
					var md5buff = md5.ComputeHash(buffer);
					// The path was checked to be free just above, so OpenOrCreate creates a new
					// file here.
					FileStream fsInput = new FileStream(strPhysicalPath, FileMode.OpenOrCreate, FileAccess.Write);
					fsInput.Write(buffer, 0, buffer.Length);
					fsInput.Close();
					fsInput.Dispose();
					var retStr = Convert.ToBase64String(md5buff);
					// The reply carries the web-relative path, not the physical one.
					strPath += strNewFileName;
					return Content($"['info'] = '{FlowLib.GetLocalizeString(_stringLocalizer, "success")}';\r\n['path'] = '{javaScriptEncoder.Encode(strPath)}';\r\n['retStr'] = '{javaScriptEncoder.Encode(retStr)}';\r\n");
				}
			}

			return Content(FlowLib.GetLocalizeString(_stringLocalizer, "image_upload_failed"));
		}
        #endregion

    }
}
