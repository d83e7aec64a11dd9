/*
 * POSTs raw RequestContents text and is answered with an UpdateResponse.
 */
using ServiceStack;

namespace SV2.WebServiceModel
{
    [Route("/api/updater/req", "POST")]
    public class EnableSshRequest : IReturn<UpdateResponse>
    {
        public string RequestContents { get; set; }
    }
}
