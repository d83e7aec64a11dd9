using System;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// A source of stream content (network receiver or file reader) that a play list item or the
    /// fail-safe plays.
    /// </summary>
    public interface IStreamContent : IDeepCloneable
    {
        Uri Uri { get; }
    }
}
