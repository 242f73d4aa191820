/*
 * Exposes SendCode as an AWS Lambda function that runs SmsAction and returns its result as UTF-8
 * JSON in a stream.
 */
using Amazon.Lambda.Annotations;
using Amazon.Lambda.Core;
using Amazon.Lambda.Serialization.Json;
using Newtonsoft.Json;

namespace Brasator;

public class SmsConnector
{
    [LambdaFunction]
    [LambdaSerializer(typeof(Amazon.Lambda.Serialization.Json.JsonSerializer))]
    public Stream SendCode(
        SmsRequest smsRequest,
        ILambdaContext context
    )
    {
        // Blocks on the task's Result, then serializes it with Newtonsoft.Json.
        string responseText = JsonConvert.SerializeObject(new SmsAction().SendCode(smsRequest).Result);
        return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(responseText));
    }
}
