using System;

namespace SV2.WebServiceModel.Private
{
    /// <summary>
    /// One of the unit's streams, as a remote client attaches to it: its address, its NetChannel
    /// port, whether it is HDCP protected (with the protected inputs) and low latency.
    /// </summary>
    public class StreamInformation
    {
        public Uri Uri { get; set; }
        public bool IsHDCP { get; set; }
        public HDCPInformation[] HDCPInformationList { get; set; }
        public ushort NetChannelPort { get; set; }
        public bool IsLowLatency { get; set; }
    }
}
