/*
 * Tests the client library's SSDP helpers: reading a unit's answer against the URN that was asked
 * for, building unicast and multicast M-SEARCH requests, and background discovery end to end. The
 * first two tests work only on bytes and strings. The discovery test starts an Sv2EncoderSsdp
 * responder with a fresh uuid on the machine's interface address, then waits for
 * UnitDiscoveryProvider to report an entry carrying that uuid.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SV2Client;
using SV2Client.Shared;
using Units;
using Xunit;

namespace SV2.Tests.Client
{
    public class SsdpTests
    {
        [Fact]
        public void AnswerGivesTheUnitOfTheUrnAskedFor()
        {
            // The USN holds "uuid:<id>::<urn>", so this answer should parse to uuid 1234-ab, with
            // the host taken from LOCATION.
            var answer = Encoding.UTF8.GetBytes($"HTTP/1.1 200 OK\r\nLOCATION: https://127.0.0.6/\r\nUSN: uuid:1234-ab::{UnitURN.SV2}\r\n\r\n");
            var entry = SsdpUtils.ParseSsdpResponse(UnitURN.SV2, answer);
            Assert.Equal(("1234-ab", "127.0.0.6"), (entry.Uuid, entry.Uri.Primary.Host));

            // Each null here comes from one broken condition: a URN the USN does not carry, a 404
            // status, and an answer with no LOCATION.
            Assert.Null(SsdpUtils.ParseSsdpResponse(UnitURN.SV2Dec, answer));
            Assert.Null(SsdpUtils.ParseSsdpResponse(UnitURN.SV2, Encoding.UTF8.GetBytes($"HTTP/1.1 404 Not Found\r\nLOCATION: https://127.0.0.6/\r\nUSN: uuid:1234-ab::{UnitURN.SV2}\r\n\r\n")));
            Assert.Null(SsdpUtils.ParseSsdpResponse(UnitURN.SV2, Encoding.UTF8.GetBytes($"HTTP/1.1 200 OK\r\nUSN: uuid:1234-ab::{UnitURN.SV2}\r\n\r\n")));
        }

        [Fact]
        public void UnicastSearchGoesToTheHostWithoutDelayAndMulticastToTheGroup()
        {
            // The request ends with a blank line, so splitting on "\r\n" leaves two empty strings
            // at the end. Comparing the whole array also proves that the unicast request carries
            // no MX line and targets port 11900.
            var unicast = Encoding.UTF8.GetString(SsdpUtils.CreateSsdpRequest("127.0.0.6", UnitURN.SV2, false)).Split("\r\n");
            Assert.Equal(new[] { "M-SEARCH * HTTP/1.1", "HOST: 127.0.0.6:11900", "MAN: \"ssdp:discover\"", $"ST: {UnitURN.SV2}", "", "" }, unicast);
            // The multicast form goes to the SSDP group address and port and asks for answers
            // within 5 seconds.
            var multicast = Encoding.UTF8.GetString(SsdpUtils.CreateSsdpRequest("127.0.0.6", UnitURN.SV2, true)).Split("\r\n");
            Assert.Contains("HOST: 239.255.255.250:1900", multicast);
            Assert.Contains("MX: 5", multicast);
        }

        /// <summary>
        /// The search goes out on the machine's interface, where the unit's stand-in hears it and
        /// answers from the interface address.
        /// </summary>
        [Fact]
        public async Task BackgroundDiscoveryReportsTheUnitThatAnswersTheSearch()
        {
            var interfaceAddress = Sv2EncoderSsdp.InterfaceAddress();
            Assert.NotNull(interfaceAddress);
            var uuid = Guid.NewGuid().ToString();
            using var stop = new CancellationTokenSource();
            // The responder gets no addresses of its own, only the interface address, so the
            // search must reach it there.
            var answers = new Sv2EncoderSsdp(Array.Empty<IPAddress>(), uuid, interfaceAddress).RunAsync(stop.Token);
            // Asynchronous continuations stop the awaiting test code from running inline inside
            // the progress callback.
            var found = new TaskCompletionSource<UnitDiscoveryEntry>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (var discovery = new UnitDiscoveryProvider(UnitURN.SupportedURNs))
            {
                discovery.ActivateBackgroundMonitoring(new Progress<UnitDiscoveryEntry>(entry =>
                {
                    // Other units on the network may also answer the search, so only the entry
                    // with this test's uuid completes the wait.
                    if (entry.Uuid == uuid)
                    {
                        found.TrySetResult(entry);
                    }
                }));
                // WaitAsync throws a TimeoutException if no matching entry arrives within 10
                // seconds.
                var entry = await found.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal(UnitURN.SV2, entry.UnitTypeUrn);
                Assert.Equal(new Uri($"https://{interfaceAddress}/"), entry.Uri.Primary);
            }
            // The responder is stopped and awaited only after discovery has been disposed, so it
            // cannot outlive the test.
            stop.Cancel();
            await answers;
        }
    }
}
