/*
 * Reads the default Settings and DynamicSettings together with one GET, returned side by side in
 * the response.
 */
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    public class GetDefaultResponse
    {
        public Settings Settings { get; set; }
        public DynamicSettings DynamicSettings { get; set; }
    }

    [Route("/api/context/default", "GET")]
    public class GetDefaultRequest : IReturn<GetDefaultResponse>
    {
    }
}
