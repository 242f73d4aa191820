/*
 * Sends a verification code through Tencent Cloud SMS, using credentials, endpoint, region, app
 * id, sign name and template from the SmsProvider:TencentCloud configuration section. Requests are
 * signed with TC3-HMAC-SHA256. The code is passed as one or two template parameters depending on
 * its length, and the number is the area code joined to the phone number. Only the first status
 * entry of the reply decides success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using TencentCloud.Common;
using TencentCloud.Common.Profile;
using TencentCloud.Sms.V20210111.Models;
using TencentCloud.Sms.V20210111;


namespace Brasator;

public class TencentCloudSms
{
    public static async Task<SmsResponse> SendAsync(IConfiguration cfg, SmsRequest smsRequest)
    {
        bool isSuccess = false;
        string returnCode = string.Empty;
        string errorMessage = string.Empty;

        Credential credential = new Credential
        {
            SecretId = cfg["SmsProvider:TencentCloud:SecretId"],
            SecretKey = cfg["SmsProvider:TencentCloud:SecretKey"]
        };

        HttpProfile httpProfile = new HttpProfile
        {
            Endpoint = cfg["SmsProvider:TencentCloud:Endpoint"],
            Timeout = 10
        };
        ClientProfile clientProfile = new ClientProfile
        {
            SignMethod = ClientProfile.SIGN_TC3SHA256,
            HttpProfile = httpProfile
        };

        List<string> smsVerificationCode = new List<string>();
        // Codes of up to six characters go as one parameter; longer ones are split after the
        // fourth character, so 12345678 becomes 1234 and 5678.
        if (smsRequest.VerificationCode.Length <= 6)
        {
            smsVerificationCode.Add(smsRequest.VerificationCode);
        }
        else
        {
            smsVerificationCode.Add(smsRequest.VerificationCode.Substring(0, 4));
            smsVerificationCode.Add(smsRequest.VerificationCode.Substring(4));
        }
        SendSmsRequest req = new SendSmsRequest
        {
            SmsSdkAppId = cfg["SmsProvider:TencentCloud:SmsSdkAppId"],
            SignName = cfg["SmsProvider:TencentCloud:SignName"],
            TemplateId = cfg["SmsProvider:TencentCloud:TemplateId"],
            TemplateParamSet = smsVerificationCode.ToArray(),
            PhoneNumberSet = new string[1] { smsRequest.AreaCode + smsRequest.PhoneNumber },
        };
        SmsClient client = new SmsClient(credential, cfg["SmsProvider:TencentCloud:Region"], clientProfile);
        try
        {
            // Only one number is sent, so only the first status entry is read.
            var response = client.SendSmsSync(req).SendStatusSet.FirstOrDefault();
            isSuccess = response.Code.ToUpper().Equals("OK");
            // Only the code is copied, so ErrorMessage stays empty unless an exception is thrown.
            returnCode = response.Code;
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
