using System;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// A log package the unit made: its file name and size in bytes.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PackageDetails
    {
        [DataMember]
        public string Filename { get; set; }

        [DataMember]
        public long Size { get; set; }
    }
}
