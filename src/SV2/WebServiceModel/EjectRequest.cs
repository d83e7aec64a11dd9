/*
 * POSTs to a route whose path supplies the Id and gets back a Result.
 */
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    [Route("/api/usb/{Id}/eject", "POST")]
    public class EjectRequest : IReturn<EjectResponse>
    {
        public string Id { get; set; }
    }

    public class EjectResponse
    {
        public Result Result { get; set; }
    }
}
