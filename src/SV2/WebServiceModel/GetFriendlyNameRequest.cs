/*
 * Reads the friendly name with a GET; the response pairs the name with a Result object.
 */
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    public class FriendlyNameRequestResponse
    {
        public string FriendlyName { get; set; }
        public Result Result { get; set; }
    }

    [Route("/api/context/settings/friendly_name", "GET")]
    public class GetFriendlyNameRequest : IReturn<FriendlyNameRequestResponse>
    {
    }
}
