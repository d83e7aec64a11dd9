// Stand-in for the ServiceStack framework (client side): the service client that speaks JSON,
// through the served ServiceStack.Text.
using ServiceStack.Text;

namespace ServiceStack
{
    public class JsonServiceClient : ServiceClientBase
    {
        public JsonServiceClient(string baseUri) : base(baseUri)
        {
        }

        public override string ContentType => "application/json";

        protected override void Serialize(object requestDto, Stream stream) => JsonSerializer.SerializeToStream(requestDto, requestDto.GetType(), stream);

        protected override object Deserialize(Type type, Stream stream) => JsonSerializer.DeserializeFromStream(type, stream);
    }
}
