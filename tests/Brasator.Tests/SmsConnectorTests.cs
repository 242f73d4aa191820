/*
 * Checks how SmsConnector.SendCode shapes each provider's request by reading back what a local
 * Python service kept, and what SendCode answers when the provider is unknown, the number is
 * refused or nothing is listening. StartService runs sms_service.py from the test output folder.
 * Kept is both the readiness probe and the record of sent messages. Tests that never call
 * StartService meet a closed port.
 */
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brasator.Tests;

/// <summary>
/// Sends through SmsConnector.SendCode to the SMS stand-in service, which a test starts on 127.0.0.1:5080 (the
/// endpoint in appsettings.json) when it needs it and stops after it.
/// </summary>
public class SmsConnectorTests : IDisposable
{
    private static readonly HttpClient http = new();
    private Process service;

    private void StartService()
    {
        service = Process.Start("python3", Path.Combine(AppContext.BaseDirectory, "sms_service.py"));
        // Polls the message list every 200 ms, up to 50 times or about ten seconds, until the
        // service answers; the test goes on even if the service never comes up.
        for (int i = 0; Kept() == null && i < 50; i++)
        {
            Thread.Sleep(200);
        }
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree, and the wait lets the port close before the next
        // test; with no service started both calls do nothing.
        service?.Kill(true);
        service?.WaitForExit();
    }

    private static JArray Kept()
    {
        try
        {
            // Result wraps a failed request in AggregateException, which is turned into null, the
            // not-yet-up signal that StartService polls for.
            return JArray.Parse(http.GetStringAsync("http://127.0.0.1:5080/messages").Result);
        }
        catch (AggregateException)
        {
            return null;
        }
    }

    private static SmsResponse Send(string provider, string areaCode, string phoneNumber, string code)
    {
        var request = new SmsRequest { SmsProvider = provider, AreaCode = areaCode, PhoneNumber = phoneNumber, VerificationCode = code };
        // SendCode answers a stream holding the JSON response, and its second argument is passed
        // as null.
        using var reply = new StreamReader(new SmsConnector().SendCode(request, null));
        return JsonConvert.DeserializeObject<SmsResponse>(reply.ReadToEnd());
    }

    [Fact]
    public void AlibabaSendsAreaCodeAndNumberWithTheCode()
    {
        StartService();
        Assert.True(Send("Alibaba", "86", "13800000000", "1234").IsSuccess);
        JToken kept = Assert.Single(Kept());
        Assert.Equal("SendSms", (string)kept["Action"]);
        // Alibaba joins area code and number: 86 and 13800000000 give 8613800000000.
        Assert.Equal("8613800000000", (string)kept["PhoneNumbers"]);
        Assert.Equal(@"{""code"":""1234""}", (string)kept["TemplateParam"]);
    }

    [Fact]
    public void AlibabaPersonalSendsTheNumberOnlyWithFiveMinutes()
    {
        StartService();
        Assert.True(Send("AlibabaPersonal", "86", "13800000000", "1234").IsSuccess);
        JToken kept = Assert.Single(Kept());
        Assert.Equal("SendSmsVerifyCode", (string)kept["Action"]);
        Assert.Equal("13800000000", (string)kept["PhoneNumber"]);
        Assert.Equal(@"{""code"":""1234"", ""min"":""5""}", (string)kept["TemplateParam"]);
    }

    [Fact]
    public void TencentCloudSplitsALongCodeAfterTheFourth()
    {
        StartService();
        // TencentCloud keeps the plus of +86 in the joined number and cuts 12345678 into 1234 and
        // 5678.
        Assert.True(Send("TencentCloud", "+86", "13800000000", "12345678").IsSuccess);
        JToken kept = Assert.Single(Kept());
        Assert.Equal(new[] { "+8613800000000" }, kept["PhoneNumberSet"].ToObject<string[]>());
        Assert.Equal(new[] { "1234", "5678" }, kept["TemplateParamSet"].ToObject<string[]>());
    }

    [Fact]
    public void AnUnknownProviderGivesAnEmptyResponse()
    {
        // No service runs here, so an unknown provider returns empty fields without contacting
        // anything.
        SmsResponse response = Send("Nexmo", "86", "13800000000", "1234");
        Assert.False(response.IsSuccess);
        Assert.Equal("", response.ReturnCode);
        Assert.Equal("", response.ErrorMessage);
    }

    [Fact]
    public void ARejectedNumberGivesTheProvidersCode()
    {
        StartService();
        // The refusal's code comes back in ReturnCode, and the service's list stays empty.
        SmsResponse response = Send("", "86", "1380000x", "1234");
        Assert.False(response.IsSuccess);
        Assert.Equal("isv.MOBILE_NUMBER_ILLEGAL", response.ReturnCode);
        Assert.Empty(Kept());
    }

    [Fact]
    public void NoServiceGivesTheExceptionsMessage()
    {
        SmsResponse response = Send("Alibaba", "86", "13800000000", "1234");
        Assert.False(response.IsSuccess);
        Assert.Equal("", response.ReturnCode);
        Assert.Contains("Connection refused", response.ErrorMessage);
    }
}
