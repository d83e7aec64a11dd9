using System.Collections.Generic;

namespace SV2.Device.Remoting.Types.Core
{
    /// <summary>
    /// The device's streams, with the port of its device-wide NetChannel server.
    /// </summary>
    public class StreamPrivateInformationList
    {
        public int GlobalDeviceNetChannelPort { get; set; }
        public IEnumerable<StreamPrivateInformation> StreamsPrivateInformation { get; set; }
    }
}
