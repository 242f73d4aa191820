// Stands in for the Alibaba Cloud packages AlibabaCloud.OpenApiClient, AlibabaCloud.SDK.Dysmsapi20170525, AlibabaCloud.SDK.Dypnsapi20170525 and Aliyun.Credentials.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlibabaCloud.OpenApiClient.Models
{
    public class Config
    {
        public string AccessKeyId { get; set; }
        public string AccessKeySecret { get; set; }
        public string Endpoint { get; set; }
    }
}

namespace AlibabaCloud.OpenApiClient
{
    public class Client
    {
        private static readonly HttpClient http = new();
        private readonly Models.Config config;

        public Client(Models.Config config)
        {
            this.config = config;
        }

        /// <summary>
        /// Posts the action, the access key id and the request's fields as a form to http://Endpoint/ (no
        /// signature) and reads the JSON reply into T.
        /// </summary>
        protected T Post<T>(string action, object request)
        {
            var fields = JObject.FromObject(request).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
            fields["Action"] = action;
            // Only the key id is sent and AccessKeySecret is never read here, whereas the real
            // OpenApiClient adds version, timestamp and nonce parameters and signs the request
            // with the secret.
            fields["AccessKeyId"] = config.AccessKeyId;
            using var reply = http.Send(new HttpRequestMessage(HttpMethod.Post, "http://" + config.Endpoint + "/")
            {
                Content = new FormUrlEncodedContent(fields)
            });
            reply.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(new StreamReader(reply.Content.ReadAsStream()).ReadToEnd());
        }
    }
}

namespace AlibabaCloud.SDK.Dysmsapi20170525
{
    public class Client : AlibabaCloud.OpenApiClient.Client
    {
        public Client(AlibabaCloud.OpenApiClient.Models.Config config) : base(config)
        {
        }

        public Models.SendSmsResponse SendSms(Models.SendSmsRequest request)
        {
            return new Models.SendSmsResponse { Body = Post<Models.SendSmsResponseBody>("SendSms", request) };
        }
    }
}

namespace AlibabaCloud.SDK.Dysmsapi20170525.Models
{
    public class SendSmsRequest
    {
        public string SignName { get; set; }
        public string PhoneNumbers { get; set; }
        public string TemplateCode { get; set; }
        public string TemplateParam { get; set; }
    }

    public class SendSmsResponse
    {
        public SendSmsResponseBody Body { get; set; }
    }

    public class SendSmsResponseBody
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }
}

namespace AlibabaCloud.SDK.Dypnsapi20170525
{
    public class Client : AlibabaCloud.OpenApiClient.Client
    {
        public Client(AlibabaCloud.OpenApiClient.Models.Config config) : base(config)
        {
        }

        public Models.SendSmsVerifyCodeResponse SendSmsVerifyCode(Models.SendSmsVerifyCodeRequest request)
        {
            return new Models.SendSmsVerifyCodeResponse
            {
                Body = Post<Models.SendSmsVerifyCodeResponseBody>("SendSmsVerifyCode", request)
            };
        }
    }
}

namespace AlibabaCloud.SDK.Dypnsapi20170525.Models
{
    public class SendSmsVerifyCodeRequest
    {
        public string SignName { get; set; }
        public string PhoneNumber { get; set; }
        public string TemplateCode { get; set; }
        public string TemplateParam { get; set; }
    }

    public class SendSmsVerifyCodeResponse
    {
        public SendSmsVerifyCodeResponseBody Body { get; set; }
    }

    public class SendSmsVerifyCodeResponseBody
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }
}

namespace Aliyun.Credentials
{
    /// <summary>
    /// Empty in this stub; the real Aliyun.Credentials Client supplies access keys from its
    /// configured provider.
    /// </summary>
    public class Client
    {
    }
}
