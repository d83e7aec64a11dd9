using ServiceStack;
using SV2.Types.Decoder.ContextDetails;

namespace SV2.WebServiceModel.Decoder
{
    /// <summary>
    ///     Response to the GetDefaultSettingsRequest request.
    /// </summary>
    public class GetDefaultSettingsResponse
    {
        public Settings Settings { get; set; }
    }

    /// <summary>
    ///     Reads the decoder's factory-default settings.
    /// </summary>
    [Route("/api/context/settings/default", "GET", Summary = "Reads the decoder's factory-default settings.")]
    [Tag("Settings")]
    public class GetDefaultSettingsRequest : IReturn<GetDefaultSettingsResponse>
    {
    }
}
