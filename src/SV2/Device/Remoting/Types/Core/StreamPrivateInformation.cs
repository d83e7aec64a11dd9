using System;

namespace SV2.Device.Remoting.Types.Core
{
    /// <summary>
    /// What a remote client needs to attach to one of the device's streams: its address, its
    /// NetChannel port, whether it is HDCP protected (with the protected inputs) and low latency.
    /// </summary>
    public class StreamPrivateInformation
    {
        public Uri Uri { get; set; }
        public ushort NetChannelPort { get; set; }
        public bool IsHDCP { get; set; }
        public PrivateHDCPInformation[] HDCPInformationList { get; set; }
        public bool IsLowLatency { get; set; }
    }
}
