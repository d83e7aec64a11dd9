/*
 * Declares a POST request whose one flag asks for a service restart after formatting.
 */
using ServiceStack;

namespace SV2.WebServiceModel
{
    [Route("/api/panopto/public/formatssd", "POST")]
    public class FormatSsdRequest : IReturn<UpdateResponse>
    {
        public bool RestartServiceAfterFormat { get; set; }
    }
}
