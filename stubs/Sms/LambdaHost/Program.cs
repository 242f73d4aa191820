// Stands in for the AWS Lambda host: reads one SmsRequest as JSON (a file named as argument, or standard input), hands it to SmsConnector.SendCode and prints the reply.
using System.Reflection;
using Amazon.Lambda.Core;
using Amazon.Lambda.Serialization.Json;
using Brasator;

// As the host does, read the input with the serializer that the function names.
Type serializerType = typeof(SmsConnector).GetMethod("SendCode").GetCustomAttribute<LambdaSerializerAttribute>().SerializerType;
var serializer = (JsonSerializer)Activator.CreateInstance(serializerType);
using Stream input = args.Length > 0 ? File.OpenRead(args[0]) : Console.OpenStandardInput();
SmsRequest request = serializer.Deserialize<SmsRequest>(input);
using var reply = new StreamReader(new SmsConnector().SendCode(request, new HostContext()));
Console.WriteLine(reply.ReadToEnd());

class HostContext : ILambdaContext
{
}
