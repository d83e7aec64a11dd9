using ProtoBuf;

namespace Garvevik.Types
{
    /// <summary>
    /// Settings of a unit's HDMI display output.
    /// </summary>
    [ProtoContract]
    public class VideoOutData : FieldlessData<VideoOutData>
    {
    }
}
