/*
 * Sets one output's volume by PUT, with port index and volume both in the path; the response
 * echoes them with a Result and a Context.
 */
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    [Route("/api/context/dynamicsettings/outputs/{PortIndex}/volume/{Volume}", "PUT")]
    public class SetOutputVolumeRequest : IReturn<SetOutputVolumeResponse>
    {
        public int PortIndex { get; set; }
        public int Volume { get; set; }
    }

    public class SetOutputVolumeResponse
    {
        public int PortIndex { get; set; }
        public int Volume { get; set; }
        public Result Result { get; set; }
        public Context Context { get; set; }
    }
}
