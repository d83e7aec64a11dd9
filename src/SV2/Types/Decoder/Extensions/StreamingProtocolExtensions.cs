/*
 * Maps StreamingProtocol values to lowercase scheme names and parses schemes back, ignoring case.
 */
using System;

namespace SV2.Types.Decoder.Extensions
{
    public static class StreamingProtocolExtensions
    {

        public static string ToScheme(this StreamingProtocol protocol)
        {
            return Enum.GetName(protocol.GetType(), protocol).ToLower();
        }


        public static StreamingProtocol ToStreamingProtocol(this string scheme)
        {
            // Unknown names make Enum.Parse throw ArgumentException.
            return (StreamingProtocol)Enum.Parse(typeof(StreamingProtocol), scheme, true);
        }

    }
}
