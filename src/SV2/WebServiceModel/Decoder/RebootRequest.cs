using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel.Decoder
{
    /// <summary>
    ///     Reboots the decoder.
    /// </summary>
    [Route("/api/command/reboot", "POST", Summary = "Reboots the decoder.")]
    [Tag("Commands")]
    public class RebootRequest : IReturn<Result>
    {
    }
}
