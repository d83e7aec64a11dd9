using Garvevik.Types;
using ProtoBuf;
using ServiceStack;

namespace Garvevik.WebServiceModel
{
    /// <summary>
    /// Applies a unit's settings; ExtraData names additional data sent with them and may be null.
    /// </summary>
    [ProtoContract]
    [Route("/api/context/settings", HttpMethods.Put)]
    public class SetSettingsRequest : IReturn<SetSettingsRequestResponse>
    {
        [ProtoMember(1)]
        public DeviceSettingsData UnitSettings { get; set; }

        [ProtoMember(2)]
        public DeviceSettingsExtraData ExtraData { get; set; }
    }

    /// <summary>
    /// Results starts empty, not null, like the other responses that carry a collection.
    /// </summary>
    [ProtoContract]
    public class SetSettingsRequestResponse
    {
        public SetSettingsRequestResponse()
        {
            Results = new ResultCollection();
        }

        [ProtoMember(1)]
        public ResultCollection Results { get; set; }

        [ProtoMember(2)]
        public ContextData ContextData { get; set; }
    }
}
