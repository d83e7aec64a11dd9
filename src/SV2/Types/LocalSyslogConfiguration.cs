using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// A local syslog configuration modified or retrieved through the XML API.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public class LocalSyslogConfiguration
    {
        /// <summary>
        /// Log level configured on this local syslog server.
        /// </summary>
        [DataMember]
        public LogLevel Level { get; set; }

        /// <summary>
        /// Process that would trigger an event to the local logging server.
        /// </summary>
        [DataMember]
        public DeviceProcess Process { get; set; }
    }
}
