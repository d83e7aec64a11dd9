/*
 * Mutes or unmutes one output by PUT, port and flag in the path; the response echoes both with a
 * Result, without a Context.
 */
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    [Route("/api/context/dynamicsettings/outputs/{PortIndex}/mute/{Mute}", "PUT")]
    public class SetOutputMuteRequest : IReturn<SetOutputMuteResponse>
    {
        public int PortIndex { get; set; }
        public bool Mute { get; set; }
    }

    public class SetOutputMuteResponse
    {
        public int PortIndex { get; set; }
        public bool Mute { get; set; }
        public Result Result { get; set; }
    }
}
