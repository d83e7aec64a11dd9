using System;

namespace SV2.Device.Remoting.Types.Core
{
    /// <summary>
    /// One HDCP protected input feeding a stream.
    /// </summary>
    public class PrivateHDCPInformation
    {
        public Guid ModuleId { get; set; }
        public int PortIndex { get; set; }
        public string HDCPVersion { get; set; }
        public PrivateHDCPStreamIDType StreamIDType { get; set; }
    }
}
