/*
 * Declares a GET request carrying a product identifier, answered with a single HasPackage flag.
 */
using ServiceStack;

namespace SV2.WebServiceModel
{
    [Route("/api/updater/canupdate", "GET")]
    public class CanUpdateRequest : IReturn<CanUpdateResponse>
    {
        public string ProductIdentifier { get; set; }
    }

    public class CanUpdateResponse
    {
        public bool HasPackage { get; set; }
    }
}
