/*
 * Declares a body-less POST on the abortupdate route, answered with a plain string.
 */
using ServiceStack;

namespace SV2.WebServiceModel
{
    [Route("/api/updater/provider/v1/abortupdate", "POST")]
    public class ProviderUpdateAbortRequest : IReturn<string>
    {
    }
}
