/*
 * Sends a verification code by SMS through the Alibaba Cloud Dypnsapi verify-code API, taking
 * keys, endpoint, sign name and template from the SmsProvider:AlibabaPersonal configuration
 * section. The request's phone number is sent without its area code, and the code is wrapped in a
 * JSON template parameter. Any exception from the call is caught and turned into a failed
 * SmsResponse.
 */
using Aliyun.Credentials;
using AlibabaCloud.SDK.Dypnsapi20170525;
using AlibabaCloud.SDK.Dypnsapi20170525.Models;
using AlibabaCloud.OpenApiClient.Models;
using Microsoft.Extensions.Configuration;
using Config = AlibabaCloud.OpenApiClient.Models.Config;

namespace Brasator;

public class AlibabaPersonalSms
{
    public static async Task<SmsResponse> SendAsync(IConfiguration cfg, SmsRequest smsRequest)
    {
        bool isSuccess = false;
        string returnCode = string.Empty;
        string errorMessage = string.Empty;

        Aliyun.Credentials.Client credentialClient = new Aliyun.Credentials.Client();

        var Config = new Config
        {
            AccessKeyId = cfg["SmsProvider:AlibabaPersonal:AccessKeyId"],
            AccessKeySecret = cfg["SmsProvider:AlibabaPersonal:AccessKeySecret"],
            Endpoint = cfg["SmsProvider:AlibabaPersonal:Endpoint"],
        };
        AlibabaCloud.SDK.Dypnsapi20170525.Client client = new AlibabaCloud.SDK.Dypnsapi20170525.Client(Config);

        var SignName = cfg["SmsProvider:AlibabaPersonal:SignName"];
        var PhoneNumber = smsRequest.PhoneNumber;
        var TemplateCode = cfg["SmsProvider:AlibabaPersonal:TemplateCode"];
        // For code 1234 this builds {"code":"1234", "min":"5"}, where the min value is a fixed
        // literal.
        var TemplateParam = @"{""code"":"""+smsRequest.VerificationCode+@""", ""min"":""5""}";

        SendSmsVerifyCodeRequest sendSmsVerifyCodeRequest = new SendSmsVerifyCodeRequest
        {
            SignName = SignName,
            PhoneNumber = PhoneNumber,
            TemplateCode = TemplateCode,
            TemplateParam = TemplateParam,
        };
        try
        {
            SendSmsVerifyCodeResponse response = client.SendSmsVerifyCode(sendSmsVerifyCodeRequest);
            // Success means the provider code equals OK ignoring case, so ok also counts; the code
            // and message are kept either way.
            isSuccess = response.Body.Code.ToUpper().Equals("OK");
            returnCode = response.Body.Code;
            errorMessage = response.Body.Message;
        }
        catch (Exception error)
        {
            // On an exception ReturnCode stays empty and the exception text becomes ErrorMessage.
            isSuccess = false;
            errorMessage = error.Message;
        }

        return new SmsResponse
        {
            IsSuccess = isSuccess,
            ReturnCode = returnCode,
            ErrorMessage = errorMessage
        };
    }
}
