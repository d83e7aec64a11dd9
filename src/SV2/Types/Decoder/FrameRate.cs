using System;
using System.Runtime.Serialization;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// Video frame rate of a decoded stream.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FrameRate
    {
    }
}
