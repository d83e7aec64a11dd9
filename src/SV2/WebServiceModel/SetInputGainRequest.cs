/*
 * Sets one input's gain by PUT, port and gain both in the path; the response echoes them with a
 * Result and a Context.
 */
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    [Route("/api/context/dynamicsettings/inputs/{PortIndex}/gain/{Gain}", "PUT")]
    public class SetInputGainRequest : IReturn<SetInputGainResponse>
    {
        public int PortIndex { get; set; }
        public int Gain { get; set; }
    }

    public class SetInputGainResponse
    {
        public int PortIndex { get; set; }
        public int Gain { get; set; }
        public Result Result { get; set; }
        public Context Context { get; set; }
    }
}
