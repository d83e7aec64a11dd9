// Stand-in for the ServiceStack framework (client side): the service client that speaks protocol
// buffers, through the served protobuf-net.
namespace ServiceStack
{
    public class ProtoBufServiceClient : ServiceClientBase
    {
        public ProtoBufServiceClient(string baseUri) : base(baseUri)
        {
        }

        public override string ContentType => "application/x-protobuf";

        protected override void Serialize(object requestDto, Stream stream) => ProtoBuf.Serializer.NonGeneric.Serialize(stream, requestDto);

        protected override object Deserialize(Type type, Stream stream) => ProtoBuf.Serializer.Deserialize(type, stream);
    }
}
