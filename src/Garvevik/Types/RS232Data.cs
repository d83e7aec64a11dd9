using ProtoBuf;

namespace Garvevik.Types
{
    /// <summary>
    /// Serial port settings of a unit.
    /// </summary>
    [ProtoContract]
    public class RS232Data : FieldlessData<RS232Data>
    {
    }
}
