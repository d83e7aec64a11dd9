/*
 * Declares a parameterless GET request answered with a ProviderUpdateInfoResponse.
 */
using ServiceStack;

namespace SV2.WebServiceModel
{
    [Route("/api/updater/provider/v1/checkforupdate", "GET")]
    public class ProviderUpdateInfoRequest : IReturn<ProviderUpdateInfoResponse>
    {
    }
}
