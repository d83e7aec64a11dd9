/*
 * Reads default settings; the reply is a bare Settings, not a wrapper.
 */
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    [Route("/api/context/settings/default", "GET")]
    public class GetDefaultSettingsRequest : IReturn<Settings>
    {
    }
}
