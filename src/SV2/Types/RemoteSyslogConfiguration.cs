using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// A remote syslog configuration retrieved through the XML API.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public class RemoteSyslogConfiguration
    {
    }
}
