/*
 * Outcome of a send: success flag, provider return code and error text.
 */
namespace Brasator;

public class SmsResponse
{
    public bool IsSuccess { get; set; }
    public string ReturnCode { get; set; } = string.Empty;
    public string ErrorMessage { get; set; } = string.Empty;
}
