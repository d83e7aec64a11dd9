using ServiceStack;
using SV2.Types.Decoder.ContextDetails;
using Context = SV2.Types.Decoder.Context;

namespace SV2.WebServiceModel.Decoder
{
    /// <summary>
    ///     Response to the DecoderContextRequest request: the parts of the decoder's context newer
    ///     than the marks sent, with the decoder's mark map.
    /// </summary>
    public class DecoderContextResponse
    {
        public Context Context { get; set; }
    }

    /// <summary>
    ///     Reads the decoder's context. MarkMap is the mark map of the last context read (empty
    ///     for a first read, which gets the whole context).
    /// </summary>
    [Route("/api/context", "GET", Summary = "Reads the decoder's context.")]
    [Tag("Context")]
    public class DecoderContextRequest : IReturn<DecoderContextResponse>
    {
        public MarkMap MarkMap { get; set; }
    }
}
