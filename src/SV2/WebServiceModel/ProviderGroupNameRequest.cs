/*
 * Declares a parameterless GET on the same group route that ProviderJoinGroupRequest POSTs to.
 */
using ServiceStack;

namespace SV2.WebServiceModel
{
    [Route("/api/updater/provider/v1/group", "GET")]
    public class ProviderGroupNameRequest : IReturn<ProviderJoinGroupResponse>
    {
    }
}
