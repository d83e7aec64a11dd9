// Stand-in for the ServiceStack framework: the error description a service puts in its response.
using System.Runtime.Serialization;

namespace ServiceStack
{
    [DataContract]
    public class ResponseStatus
    {
        [DataMember(Order = 1)]
        public string ErrorCode { get; set; }

        [DataMember(Order = 2)]
        public string Message { get; set; }

        [DataMember(Order = 3)]
        public List<ResponseError> Errors { get; set; }
    }

    [DataContract]
    public class ResponseError
    {
        [DataMember(Order = 1)]
        public string ErrorCode { get; set; }

        [DataMember(Order = 2)]
        public string Message { get; set; }
    }
}

namespace ServiceStack.Model
{
    /// <summary>An exception that knows how to describe itself as a <see cref="ResponseStatus"/>.</summary>
    public interface IResponseStatusConvertible
    {
        ResponseStatus ToResponseStatus();
    }
}
