using System;
using System.Collections.Generic;
using ServiceStack;
using SV2.Types;
using SV2.Types.Decoder.ContextDetails;
using Context = SV2.Types.Decoder.Context;
using Settings = SV2.Types.Decoder.ContextDetails.Settings;

namespace SV2.WebServiceModel.Decoder
{
    /// <summary>
    ///     Response to the SetSettingsRequest request: the decoder's context once the settings are applied.
    /// </summary>
    public class SetSettingsResponse
    {
        public Context Context { get; set; }
    }

    /// <summary>
    ///     Applies new decoder settings. MarkMap holds the marks of the context the settings were
    ///     made from; StreamCredentials the credentials of the streams they receive.
    /// </summary>
    [Route("/api/context/settings", "PUT", Summary = "Applies new decoder settings.")]
    [Tag("Settings")]
    public class SetSettingsRequest : IReturn<SetSettingsResponse>
    {
        public MarkMap MarkMap { get; set; }

        public Settings Settings { get; set; }

        public Dictionary<Uri, Credentials> StreamCredentials { get; set; }
    }
}
