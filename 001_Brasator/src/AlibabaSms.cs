/*
 * Sends a verification code through the Alibaba Cloud Dysmsapi SendSms API, using settings from
 * the SmsProvider:Alibaba configuration section. The phone number is the area code joined directly
 * to the number, and the code goes into a JSON template parameter. The provider's reply, or any
 * exception, is mapped to an SmsResponse.
 */
using System;
using Microsoft.Extensions.Configuration;
using AlibabaCloud.SDK.Dysmsapi20170525;
using AlibabaCloud.SDK.Dysmsapi20170525.Models;
using AlibabaCloud.OpenApiClient.Models;
using Config = AlibabaCloud.OpenApiClient.Models.Config;

namespace Brasator;

public class AlibabaSms
{
    public static async Task<SmsResponse> SendAsync(IConfiguration cfg, SmsRequest smsRequest)
    {
        bool isSuccess = false;
        string returnCode = string.Empty;
        string errorMessage = string.Empty;

        var Config = new Config
        {
            AccessKeyId = cfg["SmsProvider:Alibaba:AccessKeyId"],
            AccessKeySecret = cfg["SmsProvider:Alibaba:AccessKeySecret"],
            Endpoint = cfg["SmsProvider:Alibaba:Endpoint"],
        };
        AlibabaCloud.SDK.Dysmsapi20170525.Client client = new AlibabaCloud.SDK.Dysmsapi20170525.Client(Config);

        var SignName = cfg["SmsProvider:Alibaba:SignName"];
        // The parts are joined with no separator, so area code 86 and number 13800000000 give
        // 8613800000000.
        var PhoneNumbers = smsRequest.AreaCode + smsRequest.PhoneNumber;
        var TemplateCode = cfg["SmsProvider:Alibaba:TemplateCode"];
        // For code 1234 this yields {"code":"1234"}.
        var TemplateParam = @"{""code"":"""+smsRequest.VerificationCode+@"""}";

        var sendSmsRequest = new SendSmsRequest
        {
            SignName = SignName,
            PhoneNumbers = PhoneNumbers,
            TemplateCode = TemplateCode,
            TemplateParam = TemplateParam
        };
        try
        {
            SendSmsResponse response = client.SendSms(sendSmsRequest);
            // Success is a case-insensitive match of the reply code against OK; the code and
            // message are copied regardless.
            isSuccess = response.Body.Code.ToUpper().Equals("OK");
            returnCode = response.Body.Code;
            errorMessage = response.Body.Message;
        }
        catch (Exception error)
        {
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
