/*
 * Picks an SMS provider by the name in the request and forwards the request to that provider's
 * SendAsync, along with configuration loaded once from appsettings.json.
 */
using Microsoft.Extensions.Configuration;

namespace Brasator;

public class SmsAction
{
    private static IConfiguration configuration;

    static SmsAction()
    {
        // Runs once per process; the file is required, so a missing file makes the type fail to
        // initialise.
        configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
            .Build();
    }

    public async Task<SmsResponse> SendCode(SmsRequest smsRequest)
    {
        SmsResponse response = new();
        // A null or empty provider falls back to Alibaba.
        if (string.IsNullOrEmpty(smsRequest.SmsProvider) || smsRequest.SmsProvider == "Alibaba")
        {
            response = await AlibabaSms.SendAsync(configuration, smsRequest);
        }
        else if (smsRequest.SmsProvider == "AlibabaPersonal")
        {
            response = await AlibabaPersonalSms.SendAsync(configuration, smsRequest);
        }
        else if (smsRequest.SmsProvider == "TencentCloud")
        {
            response = await TencentCloudSms.SendAsync(configuration, smsRequest);
        }
        // An unknown provider name returns the default response: IsSuccess false, with an empty
        // code and message.
        return response;
    }
}
