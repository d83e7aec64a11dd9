/*
 * Declares a parameterless GET request whose reply is a plain string.
 */
using ServiceStack;

namespace SV2.WebServiceModel
{
    [Route("/api/updater/bootpath", verbs: "GET")]
    public class BootPathRequest : IReturn<string>
    {
    }
}
