/*
 * Mutes or unmutes one input by PUT, port and flag in the path; the response echoes both with a
 * Result, without a Context.
 */
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    [Route("/api/context/dynamicsettings/inputs/{PortIndex}/mute/{Mute}", "PUT")]
    public class SetInputMuteRequest : IReturn<SetInputMuteResponse>
    {
        public int PortIndex { get; set; }
        public bool Mute { get; set; }
    }

    public class SetInputMuteResponse
    {
        public int PortIndex { get; set; }
        public bool Mute { get; set; }
        public Result Result { get; set; }
    }
}
