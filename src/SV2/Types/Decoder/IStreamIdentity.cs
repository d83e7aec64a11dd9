using System;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// Settings that name a stream: its address, and a form of it fit to show.
    /// </summary>
    public interface IStreamIdentity
    {
        Uri Uri { get; }

        Uri PrettyUri { get; }
    }
}
