using System;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// A point in pixels.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Position
    {
        [DataMember]
        public int X { get; set; }
        [DataMember]
        public int Y { get; set; }
    }
}
