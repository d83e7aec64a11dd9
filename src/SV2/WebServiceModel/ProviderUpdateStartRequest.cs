/*
 * POSTs an integer ID to the startupdate route and gets back a Status string.
 */
using ServiceStack;

namespace SV2.WebServiceModel
{
    [Route("/api/updater/provider/v1/startupdate", "POST")]
    public class ProviderUpdateStartRequest : IReturn<ProviderUpdateStartResponse>
    {
        public int ID { get; set; }
    }

    public class ProviderUpdateStartResponse
    {
        public string Status { get; set; }
    }

}
