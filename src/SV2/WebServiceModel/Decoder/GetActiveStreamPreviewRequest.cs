using System;
using ServiceStack;

namespace SV2.WebServiceModel.Decoder
{
    /// <summary>
    ///     Response to the GetActiveStreamPreviewRequest request: an image of the stream as decoded.
    /// </summary>
    public class GetActiveStreamPreviewResponse
    {
        public byte[] Image { get; set; }
    }

    /// <summary>
    ///     Reads a preview image of an active stream.
    /// </summary>
    [Route("/api/decoder/streams/{StreamId}/preview", "GET", Summary = "Reads a preview image of an active stream.")]
    [Tag("Streams")]
    public class GetActiveStreamPreviewRequest : IReturn<GetActiveStreamPreviewResponse>
    {
        public Guid StreamId { get; set; }
    }
}
