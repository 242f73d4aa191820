// Stands in for the Tencent Cloud packages TencentCloudSDK.Common and TencentCloudSDK.Sms.
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TencentCloud.Common
{
    public class Credential
    {
        public string SecretId { get; set; }
        public string SecretKey { get; set; }
    }
}

namespace TencentCloud.Common.Profile
{
    public class HttpProfile
    {
        public string Endpoint { get; set; }
        // In seconds.
        public int Timeout { get; set; }
    }

    public class ClientProfile
    {
        public const string SIGN_TC3SHA256 = "TC3-HMAC-SHA256";

        public string SignMethod { get; set; }
        public HttpProfile HttpProfile { get; set; }
    }
}

namespace TencentCloud.Sms.V20210111
{
    using TencentCloud.Common;
    using TencentCloud.Common.Profile;
    using TencentCloud.Sms.V20210111.Models;

    public class SmsClient
    {
        private readonly Credential credential;
        private readonly string region;
        private readonly ClientProfile profile;

        public SmsClient(Credential credential, string region, ClientProfile profile)
        {
            this.credential = credential;
            this.region = region;
            this.profile = profile;
        }

        /// <summary>
        /// Posts the request as JSON to http://Endpoint/ with the action, region and secret id in headers (no
        /// signature) and reads the reply's Response.
        /// </summary>
        public SendSmsResponse SendSmsSync(SendSmsRequest request)
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(profile.HttpProfile.Timeout) };
            using var message = new HttpRequestMessage(HttpMethod.Post, "http://" + profile.HttpProfile.Endpoint + "/")
            {
                Content = new StringContent(JsonConvert.SerializeObject(request), System.Text.Encoding.UTF8, "application/json")
            };
            message.Headers.Add("X-TC-Action", "SendSms");
            message.Headers.Add("X-TC-Region", region);
            message.Headers.Authorization = new AuthenticationHeaderValue(profile.SignMethod, "Credential=" + credential.SecretId);
            using var reply = http.Send(message);
            reply.EnsureSuccessStatusCode();
            // An error reply, whose Response holds Error instead of SendStatusSet, comes back here
            // as a response with a null set, while the real SDK throws TencentCloudSDKException.
            return JObject.Parse(new StreamReader(reply.Content.ReadAsStream()).ReadToEnd())["Response"].ToObject<SendSmsResponse>();
        }
    }
}

namespace TencentCloud.Sms.V20210111.Models
{
    public class SendSmsRequest
    {
        public string SmsSdkAppId { get; set; }
        public string SignName { get; set; }
        public string TemplateId { get; set; }
        public string[] TemplateParamSet { get; set; }
        public string[] PhoneNumberSet { get; set; }
    }

    public class SendSmsResponse
    {
        public SendStatus[] SendStatusSet { get; set; }
    }

    public class SendStatus
    {
        public string Code { get; set; }
    }
}
