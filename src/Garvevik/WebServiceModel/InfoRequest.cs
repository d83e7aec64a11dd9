using ProtoBuf;
using ServiceStack;

namespace Garvevik.WebServiceModel
{
    /// <summary>
    /// First contact: asks a unit who it is. It needs no sign-in.
    /// </summary>
    [ProtoContract]
    [Route("/api/info", HttpMethods.Get)]
    public class InfoRequest : IReturn<InfoRequestResponse>
    {
    }

    [ProtoContract]
    public class InfoRequestResponse
    {
        [ProtoMember(1)]
        public string UnitTypeUrn { get; set; }

        [ProtoMember(2)]
        public string ProductUuid { get; set; }

        [ProtoMember(3)]
        public bool PresentOnNetwork { get; set; }
    }
}
