// Stands in for the AWS Lambda packages Amazon.Lambda.Annotations, Amazon.Lambda.Core and Amazon.Lambda.Serialization.Json.
namespace Amazon.Lambda.Annotations
{
    [AttributeUsage(AttributeTargets.Method)]
    public class LambdaFunctionAttribute : Attribute
    {
    }
}

namespace Amazon.Lambda.Core
{
    public interface ILambdaContext
    {
    }

    /// <summary>
    /// Names the serializer that the host reads a function's input with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Method)]
    public class LambdaSerializerAttribute : Attribute
    {
        public LambdaSerializerAttribute(Type serializerType)
        {
            SerializerType = serializerType;
        }

        public Type SerializerType { get; }
    }
}

namespace Amazon.Lambda.Serialization.Json
{
    /// <summary>
    /// Reads the input JSON with Newtonsoft.Json.
    /// </summary>
    public class JsonSerializer
    {
        private readonly Newtonsoft.Json.JsonSerializer serializer = Newtonsoft.Json.JsonSerializer.Create();

        public T Deserialize<T>(Stream requestStream)
        {
            using var reader = new Newtonsoft.Json.JsonTextReader(new StreamReader(requestStream));
            return serializer.Deserialize<T>(reader);
        }
    }
}
