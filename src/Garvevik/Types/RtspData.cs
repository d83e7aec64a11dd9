using ProtoBuf;

namespace Garvevik.Types
{
    /// <summary>
    /// RTSP server settings of an encoder.
    /// </summary>
    [ProtoContract]
    public class RtspData : FieldlessData<RtspData>
    {
    }
}
