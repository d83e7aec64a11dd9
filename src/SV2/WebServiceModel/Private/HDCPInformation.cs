using System;

namespace SV2.WebServiceModel.Private
{
    /// <summary>
    /// One HDCP protected input feeding a stream.
    /// </summary>
    public class HDCPInformation
    {
        public int PortIndex { get; set; }
        public Guid ModuleId { get; set; }
        public string HDCPVersion { get; set; }
        public HDCPStreamIDType StreamIDType { get; set; }
    }
}
