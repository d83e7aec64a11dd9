/*
 * Probes a unit over TCP port 13000 to learn whether it answers as the requested unit type.
 * ContactUnitAsync connects, writes a fixed request, reads a 4-byte length followed by that many
 * bytes, parses them for a URN and UUID, and then sends an acknowledgement. Every await races its
 * I/O task against a TaskCompletionSource that the caller's token completes through the shared
 * CancellationAction, so cancellation or a faulted step returns an entry marked not found.
 */
using SV2Client.Shared;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace SV2Client.Internal
{
    internal class TcpUnitContactClient : IUnitFirstContactClient
    {
        /// <summary>
        /// The returned flag is true only when ParseResponse succeeds and unitTypeUrn contains the
        /// parsed urn; uuid stays empty unless a body was parsed.
        /// </summary>
        public async Task<UnitPresenceEntry> ContactUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancellationToken)
        {
            var validResponse = false;
            var uuid = string.Empty;
            var urn = string.Empty;
            // Completed either by the token registration or by the finally block; racing against
            // its Task lets each step stop early without handing the token to the socket calls.
            var cancellationTaskCompletionSource = new TaskCompletionSource<bool>();

            try
            {
                using (var cancellationTokenRegistration = cancellationToken.Register(CancellationAction, cancellationTaskCompletionSource))
                {
                    using (var client = new TcpClient())
                    {
                        // Built before any I/O with validResponse false and an empty uuid, so
                        // every early return reports the unit as absent.
                        var notFoundEntry = new UnitPresenceEntry(unitTypeUrn, validResponse, uri, uuid);
                        var connectTask = client.ConnectAsync(uri.Primary.Host, 13000);
                        // If cancellation wins the race or the connect faulted, the probe ends
                        // here; otherwise the connect has completed and the code falls through.
                        if (await Task.WhenAny(connectTask, cancellationTaskCompletionSource.Task).ConfigureAwait(false) == cancellationTaskCompletionSource.Task
                            || connectTask.IsFaulted)
                        {
                            return notFoundEntry;
                        }

                        using (var networkStream = client.GetStream())
                        {
                            // Sends the fixed ExpectedReq bytes; the reply is then read as a
                            // 4-byte length prefix followed by a body.
                            var writeRequestTask = networkStream.WriteAsync(TcpMonitorProtocol.TcpMonitorDefinitions.ExpectedReq, 0, TcpMonitorProtocol.TcpMonitorDefinitions.ExpectedReq.Length);
                            if (await Task.WhenAny(writeRequestTask, cancellationTaskCompletionSource.Task).ConfigureAwait(false) == cancellationTaskCompletionSource.Task
                                || writeRequestTask.IsFaulted)
                            {
                                return notFoundEntry;
                            }

                            var flushRequestTask = networkStream.FlushAsync();
                            if (await Task.WhenAny(flushRequestTask, cancellationTaskCompletionSource.Task).ConfigureAwait(false) == cancellationTaskCompletionSource.Task
                                || flushRequestTask.IsFaulted)
                            {
                                return notFoundEntry;
                            }

                            // ReadAsync may return fewer bytes than requested, so this loop keeps
                            // reading at offset totalBytesRead until all 4 prefix bytes arrive;
                            // for example, reads of 1 and then 3 bytes end with totalBytesRead at
                            // 4.
                            var totalBytesRead = 0;
                            var messageSizeBuffer = new byte[4];
                            do
                            {
                                var readResponseTask = networkStream.ReadAsync(messageSizeBuffer, totalBytesRead, messageSizeBuffer.Length - totalBytesRead);
                                if (await Task.WhenAny(readResponseTask, cancellationTaskCompletionSource.Task).ConfigureAwait(false) == cancellationTaskCompletionSource.Task
                                    || readResponseTask.IsFaulted)
                                {
                                    return notFoundEntry;
                                }

                                var bytesReadCount = await readResponseTask.ConfigureAwait(false);
                                // Zero bytes means the peer closed the stream before the prefix
                                // was complete.
                                if (bytesReadCount == 0)
                                {
                                    return notFoundEntry;
                                }
                                totalBytesRead += bytesReadCount;
                            } while (totalBytesRead < messageSizeBuffer.Length);

                            // Reset so the body loop below starts filling messageBuffer at offset
                            // 0.
                            totalBytesRead = 0;
                            // BitConverter uses the host's byte order, so on little-endian
                            // machines the prefix is read as little-endian.
                            var messageSize = BitConverter.ToInt32(messageSizeBuffer, 0);
                            // Only lengths from 1 to 255 are read; a prefix of 0 or 300 skips the
                            // body, so the method returns with validResponse still false even
                            // though the connection worked.
                            if (messageSize < 256 && messageSize > 0)
                            {
                                var messageBuffer = new byte[messageSize];
                                // Uses the same partial-read loop as the prefix, bounded by
                                // messageSize.
                                do
                                {
                                    var readResponseTask = networkStream.ReadAsync(messageBuffer, totalBytesRead, messageBuffer.Length - totalBytesRead);
                                    if (await Task.WhenAny(readResponseTask, cancellationTaskCompletionSource.Task).ConfigureAwait(false) == cancellationTaskCompletionSource.Task
                                        || readResponseTask.IsFaulted)
                                    {
                                        return notFoundEntry;
                                    }
                                    var bytesReadCount = await readResponseTask.ConfigureAwait(false);
                                    if (bytesReadCount == 0)
                                    {
                                        return notFoundEntry;
                                    }
                                    totalBytesRead += bytesReadCount;

                                } while (totalBytesRead < messageBuffer.Length);

                                // Contains is a substring test, so a parsed urn counts whenever it
                                // appears anywhere inside the requested unitTypeUrn.
                                validResponse = TcpMonitorProtocol.TcpMonitorDefinitions.ParseResponse(messageBuffer, out urn, out uuid) && unitTypeUrn.Contains(urn);

                                // this is for the touchpanel which seems to require the client to send an ack or else it thinks that it is dead and closes the connection
                                var writeAckTask = networkStream.WriteAsync(TcpMonitorProtocol.TcpMonitorDefinitions.ExpectedAck, 0, TcpMonitorProtocol.TcpMonitorDefinitions.ExpectedAck.Length);
                                // The acknowledgement is best effort: a cancelled or faulted write
                                // skips the flush, and neither outcome changes validResponse.
                                if (await Task.WhenAny(writeAckTask, cancellationTaskCompletionSource.Task).ConfigureAwait(false) == writeAckTask && !writeAckTask.IsFaulted)
                                {
                                    flushRequestTask = networkStream.FlushAsync();
                                    // The flush outcome is not inspected, because the result has
                                    // already been decided.
                                    await Task.WhenAny(flushRequestTask, cancellationTaskCompletionSource.Task).ConfigureAwait(false);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Settles the source on every exit path; TrySetResult makes a second completion
                // from the token harmless.
                CancellationAction(cancellationTaskCompletionSource);
            }

            // Reached after a body was parsed or when the length prefix was out of range;
            // validResponse and uuid reflect whatever the parse produced.
            return new UnitPresenceEntry(unitTypeUrn, validResponse, uri, uuid);
        }

        /// <summary>
        /// Created once and given the source as state, so the token registration captures nothing.
        /// </summary>
        private static readonly Action<object> CancellationAction = obj => (obj as TaskCompletionSource<bool>).TrySetResult(true);
    }
}
