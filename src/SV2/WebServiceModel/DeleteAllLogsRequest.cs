/*
 * Declares a body-less DELETE request whose reply is a plain string.
 */
using ServiceStack;

namespace SV2.WebServiceModel
{
    [Route("/api/updater/deletelogs", "DELETE")]
    public class DeleteAllLogsRequest : IReturn<string>
    {
    }
}
