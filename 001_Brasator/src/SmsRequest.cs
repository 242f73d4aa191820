/*
 * Input to SendCode: provider name, area code, phone number and the code to send, each defaulting
 * to empty.
 */
namespace Brasator;

public class SmsRequest
{
    public string SmsProvider { get; set; } = string.Empty;
    public string AreaCode { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string VerificationCode { get; set; } = string.Empty;
}
