using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    /// <summary>
    /// Applies new settings; ExtraData carries what travels with them and may be null.
    /// </summary>
    [Route("/api/context/settings", "PUT")]
    public class SetSettingsRequest : IReturn<SetSettingsRequestResponse>
    {
        public Settings Settings { get; set; }
        public SettingsExtraData ExtraData { get; set; }
    }

    public class SetSettingsRequestResponse
    {
        public Result Result { get; set; }
        public Context Context { get; set; }
    }
}
