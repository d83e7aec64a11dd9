/*
 * Lists the unit's streams as StreamInformation entries, with one device-wide NetChannel port
 * besides each stream's own port.
 */
using ServiceStack;
using SV2.WebServiceModel.Private;
using System.Collections.Generic;

namespace SV2.WebServiceModel
{
    public class GetStreamsResponse
    {
        public int GlobalDeviceNetChannelPort { get; set; }
        public List<StreamInformation> Streams { get; set; }
    }

    [Route("/api/context/streams", "GET")]
    public class GetStreamsRequest : IReturn<GetStreamsResponse>
    {
    }
}
