/*
 * Sends back a stored file named by an encoded guid token. The token has '-' turned into '=', is
 * passed through GeneralTool.aesDecryptBase64 with SetConfig.strGuidKey, and is split on commas:
 * element 0 is the object key or path, and element 1 picks the storage client. "s3" and "r2" both
 * use AmazonS3Client against different configured buckets, "bs" uses Azure BlobServiceClient, and
 * any other value serves element 0 as a physical file path. Every failure inside the try returns
 * 404.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Amazon.S3;
using Amazon.S3.Model;
using Azure.Storage.Blobs;
using System.Web;
using FenraNia.Code;

namespace FenraNia.Pages.flow.list;

[Authorize]
public class jsModel : PageModel
{
    [BindProperty(Name = "guid", SupportsGet = true)]
    public string strGuid { get; set; }

    #region 声明
    private string strValue;
    #endregion

    public async Task<ActionResult> OnGetAsync()
    {
        string fileName;
        byte[] bytImage;

        // This restores the '=' characters before decoding.
        strValue = strGuid.Replace("-", "=");
        GeneralTool.aesDecryptBase64(SetConfig.strGuidKey, strValue, out strValue);
        string[] varArray = strValue.Split(',');

        try
        {
            // A decoded value without a comma makes varArray[1] throw here, inside the try, so it
            // ends as NotFound.
            switch (varArray[1])
            {
                case "s3":
                    // The region is looked up by its system name from SetConfig.strBucketRegion.
                    using (var s3Client = new AmazonS3Client(SetConfig.strBucketAccessKeyId, SetConfig.strBucketSecretAccessKey, Amazon.RegionEndpoint.GetBySystemName(SetConfig.strBucketRegion)))
                    {
                        GetObjectRequest getObjectRequest = new GetObjectRequest
                        {
                            BucketName = SetConfig.strBucketName,
                            Key = varArray[0]
                        };
                        using (GetObjectResponse getObjectRes = await s3Client.GetObjectAsync(getObjectRequest))
                        using (Stream stmFile = getObjectRes.ResponseStream)
                        {
                            fileName = varArray[0];
                            // Inline disposition with a URL-encoded file name asks the browser to
                            // display the file rather than save it.
                            System.Net.Mime.ContentDisposition contentDisposition = new System.Net.Mime.ContentDisposition
                            {
                                FileName = HttpUtility.UrlEncode(fileName),
                                Inline = true,
                            };
                            Response.Headers.Append("Content-Disposition", contentDisposition.ToString());

                            // The whole object is buffered in memory. The array is sized from the
                            // response stream's Length, and ReadExactly fills it completely.
                            bytImage = new byte[stmFile.Length];
                            stmFile.ReadExactly(bytImage, 0, (int)stmFile.Length);
                            return File(bytImage, GeneralTool.GetContentType(fileName));
                        }
                    }
                case "r2":
                    // Same steps as the s3 case, but the client points at a ServiceURL built from
                    // SetConfig.strR2AccountId and reads from SetConfig.strR2BucketName.
                    using (var r2Client = new AmazonS3Client($"{SetConfig.strR2AccessKeyId}", $"{SetConfig.strR2SecretAccessKey}", new AmazonS3Config()
                    {
                        ServiceURL = $"https://{SetConfig.strR2AccountId}",
                        SignatureVersion = "2"
                    }))
                    {
                        GetObjectRequest getObjectRequest = new GetObjectRequest
                        {
                            BucketName = SetConfig.strR2BucketName,
                            Key = varArray[0]
                        };
                        using (GetObjectResponse getObjectRes = await r2Client.GetObjectAsync(getObjectRequest))
                        using (Stream stmFile = getObjectRes.ResponseStream)
                        {
                            fileName = varArray[0];
                            System.Net.Mime.ContentDisposition contentDisposition = new System.Net.Mime.ContentDisposition
                            {
                                FileName = HttpUtility.UrlEncode(fileName),
                                Inline = true,
                            };
                            Response.Headers.Append("Content-Disposition", contentDisposition.ToString());
                            bytImage = new byte[stmFile.Length];
                            stmFile.ReadExactly(bytImage, 0, (int)stmFile.Length);
                            return File(bytImage, GeneralTool.GetContentType(fileName));
                        }
                    }
                case "bs":
                    // The blob is downloaded in full and copied into a byte array. Unlike the two
                    // S3-client cases, no Content-Disposition header is added.
                    var blobStServiceClient = new BlobServiceClient(SetConfig.strConnection);
                    var blobStContainerClient = blobStServiceClient.GetBlobContainerClient(SetConfig.strBlobContainerName);
                    var blobStClient = blobStContainerClient.GetBlobClient(varArray[0]);
                    var blobStDownloadResult = await blobStClient.DownloadContentAsync();
                    BinaryReader binReader = new BinaryReader(blobStDownloadResult.Value.Content.ToStream());
                    bytImage = new byte[binReader.BaseStream.Length];
                    // 将文件读入字节数组。 
                    binReader.Read(bytImage, 0, (int)binReader.BaseStream.Length);
                    binReader.Close();
                    fileName = varArray[0];
                    return File(bytImage, GeneralTool.GetContentType(fileName));
            }
            // Reached only when element 1 matches none of the three cases.
            return this.PhysicalFile(varArray[0], GeneralTool.GetContentType(varArray[0]));
        }
        catch
        {
            // Any exception, such as a missing object, a short token or a file read error, becomes
            // a 404 with no detail.
            return NotFound();
        }
    }
}
