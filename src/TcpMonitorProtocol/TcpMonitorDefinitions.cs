namespace TcpMonitorProtocol
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public static class TcpMonitorDefinitions
    {
        /// <summary>
        /// The port number we open a TCP listener on
        /// </summary>
        public const Int32 PortNumber = 13000;

        /// <summary>
        /// The maximum response size from a device.
        /// </summary>
        public const Int32 MaxResponseSize = 256;

        /// <summary>
        /// Urn's prefix
        /// </summary>
        public const String UrnPrefix = "urn:";

        /// <summary>
        /// Uuids prefix
        /// </summary>
        public const String UuidPrefix = "uuid:";

        /// <summary>
        /// expected message that needs to be received in order to respond back with <see cref="ExpectedAck"/>
        /// </summary>
        public static readonly byte[] ExpectedReq = Encoding.UTF8.GetBytes("AreYouSv2Device");

        /// <summary>
        /// The expected message to be sent when we receive <see cref="ExpectedReq"/>
        /// </summary>
        public static readonly byte[] ExpectedAck = Encoding.UTF8.GetBytes("ReadyToCloseConnection");

        public static bool ParseResponse(byte[] response, out String urn, out String uuid)
        {
            // The whole buffer is decoded, so the caller must pass an array trimmed to the bytes
            // actually received.
            String txt = Encoding.UTF8.GetString(response, 0, response.Length);

            // Lines are split on both CR and LF, so CRLF gives empty lines, which are skipped.
            // Prefixes match case-insensitively, and only the first matching line counts.
            urn = txt.Split(new char[] { '\r', '\n' })
                .Where(line => line.ToLowerInvariant().StartsWith(TcpMonitorDefinitions.UrnPrefix))
                .Select(line => line.Substring(TcpMonitorDefinitions.UrnPrefix.Length).Trim())
                .FirstOrDefault();

            uuid = txt.Split(new char[] { '\r', '\n' })
                .Where(line => line.ToLowerInvariant().StartsWith(TcpMonitorDefinitions.UuidPrefix))
                .Select(line => line.Substring(TcpMonitorDefinitions.UuidPrefix.Length).Trim())
                .FirstOrDefault();

            return !String.IsNullOrWhiteSpace(urn) && !String.IsNullOrWhiteSpace(uuid);
        }

        public static byte[] PrefixMessageWithLength(byte[] message)
        {
            // The prefix is 4 bytes in native byte order, so both peers must share the same
            // endianness. A 15-byte message becomes 19 bytes.
            byte[] lengthBytes = BitConverter.GetBytes(message.Length);
            byte[] tosend = new byte[lengthBytes.Length + message.Length];
            lengthBytes.CopyTo(tosend, 0);
            message.CopyTo(tosend, lengthBytes.Length);
            return tosend;
        }
    }
}
