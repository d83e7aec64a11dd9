/*
 * POSTs an UpdateGroup name; the reply, shared with the GET on this route, carries Status and Name
 * strings.
 */
using ServiceStack;

namespace SV2.WebServiceModel
{
    [Route("/api/updater/provider/v1/group", "POST")]
    public class ProviderJoinGroupRequest : IReturn<ProviderJoinGroupResponse>
    {
        public string UpdateGroup { get; set; }
    }

    public class ProviderJoinGroupResponse
    {
        public string Status { get; set; }
        public string Name { get; set; }
    }
}
