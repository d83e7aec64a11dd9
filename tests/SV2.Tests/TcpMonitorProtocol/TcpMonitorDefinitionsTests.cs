/*
 * Checks the length-prefixed framing of monitor answers and the parsing of an answer into a URN
 * and a UUID. The prefix is read back with BitConverter, the same way the client reads it.
 */
using System;
using System.Linq;
using System.Text;
using TcpMonitorProtocol;
using Xunit;

namespace SV2.Tests.TcpMonitorProtocol
{
    public class TcpMonitorDefinitionsTests
    {
        [Fact]
        public void FramedAnswerReadsBackAsUrnAndUuidTheWayTheClientReadsIt()
        {
            byte[] answer = Encoding.UTF8.GetBytes("URN: schemas-upnp-org:device:Unit:1\r\nuuid:1234-abcd\r\n");

            // A 4-byte length goes in front of the payload, so a reader knows how many bytes
            // follow.
            byte[] framed = TcpMonitorDefinitions.PrefixMessageWithLength(answer);

            int length = BitConverter.ToInt32(framed, 0);
            Assert.Equal(answer.Length, length);
            Assert.Equal(answer.Length + 4, framed.Length);
            Assert.True(length > 0 && length < TcpMonitorDefinitions.MaxResponseSize);
            // Parsing gets the payload without its 4-byte prefix. The "URN:" prefix is matched
            // here in capitals and in lower case in the next test, and lines may end with \r\n or
            // \n.
            Assert.True(TcpMonitorDefinitions.ParseResponse(framed.Skip(4).ToArray(), out string urn, out string uuid));
            Assert.Equal("schemas-upnp-org:device:Unit:1", urn);
            Assert.Equal("1234-abcd", uuid);
        }

        [Fact]
        public void AnswerWithoutUuidIsRejected()
        {
            // A uuid made only of spaces counts as missing, so parsing fails, yet the urn out
            // value is still filled.
            Assert.False(TcpMonitorDefinitions.ParseResponse(Encoding.UTF8.GetBytes("urn:x\nuuid:  \n"), out string urn, out _));
            Assert.Equal("x", urn);
        }
    }
}
