/*
 * Probes one unit by sending a unicast SSDP request over UDP to port 11900, using IPv6 when the
 * host text contains a bracket. ContactUnitAsync makes up to three attempts, each one a send
 * followed by a receive that is raced against a 1050 ms timeout linked with the caller's token.
 * The first reply that has a buffer is parsed into the returned entry. ClientSendAsync and
 * ClientReceiveAsync log and swallow exceptions, returning 0 or an empty UdpReceiveResult instead.
 * Cancellation, three attempts with no reply, or a SocketException all end in an entry marked not
 * present.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using SV2Client.Shared;

namespace SV2Client.Internal
{
    internal class UnicastSsdpUnitContactClient : IUnitFirstContactClient
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(UnicastSsdpUnitContactClient));
        /// <summary>
        /// Completes the given TaskCompletionSource; it is shared by both token registrations and
        /// the finally blocks, and TrySetResult makes repeated calls harmless.
        /// </summary>
        private static readonly Action<object> CancellationAction = obj => (obj as TaskCompletionSource<bool>).TrySetResult(true);

        /// <summary>
        /// Returns a present entry as soon as any reply with a buffer arrives, even when
        /// ParseSsdpResponse yields null.
        /// </summary>
        public async Task<UnitPresenceEntry> ContactUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancellationToken)
        {
            var cancellationTaskCompletionSource = new TaskCompletionSource<bool>();

            try
            {
                using (var cancellationTokenRegistration = cancellationToken.Register(CancellationAction, cancellationTaskCompletionSource))
                {
                    // Built once and resent unchanged on each attempt.
                    var requestBuffer = SsdpUtils.CreateSsdpRequest(uri.Primary.Host, unitTypeUrn, false);
                    // Bracketed host text, the written form of an IPv6 literal, selects
                    // InterNetworkV6; any other text uses IPv4.
                    var addressFamily = uri.Primary.Host.ToString().Contains("[") ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
                    using (var client = new UdpClient(addressFamily))
                    {
                        // Connecting a UdpClient sets the default remote endpoint, which is why
                        // SendAsync below passes no address; int.Parse here yields 11900.
                        client.Connect(uri.Primary.Host, int.Parse("11900"));

                        //try a few times but don't spam the unit
                        for (var i = 0; i < 3; i++)
                        {
                            //non-blocking.
                            var sendAsyncTask = ClientSendAsync(client, requestBuffer);
                            // Only cancellation stops the probe here; a send that failed and
                            // returned 0 still goes on to wait for a reply.
                            if (await Task.WhenAny(sendAsyncTask, cancellationTaskCompletionSource.Task).ConfigureAwait(false) == cancellationTaskCompletionSource.Task)
                            {
                                return new UnitPresenceEntry(unitTypeUrn, false, uri.DeepClone(), string.Empty);
                            }

                            //non-blocking call
                            var receiveTask = ClientReceiveAsync(client);

                            // Each attempt waits at most 1050 ms, so three silent attempts take
                            // about 3150 ms plus send time unless the caller's token fires first.
                            using (var receiveTimeoutCancelSource = new CancellationTokenSource(TimeSpan.FromMilliseconds(1050)))
                            using (var linkedCancelSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, receiveTimeoutCancelSource.Token))
                            {
                                // A new source is created for each attempt because the previous
                                // one has already been completed.
                                var receiveCancellationTaskCompletionSource = new TaskCompletionSource<bool>();

                                try
                                {
                                    using (var receiveCanceltokenRegistration = linkedCancelSource.Token.Register(CancellationAction, receiveCancellationTaskCompletionSource))
                                    {
                                        // If the timeout or the token wins, this attempt ends and
                                        // the loop retries; after caller cancellation, the outer
                                        // race at the next send can return.
                                        if (await Task.WhenAny(receiveTask, receiveCancellationTaskCompletionSource.Task).ConfigureAwait(false) == receiveTask)
                                        {
                                            var result = await receiveTask.ConfigureAwait(false);
                                            // A null Buffer marks the empty result that
                                            // ClientReceiveAsync returns after an exception; that
                                            // reply does not count, and the next attempt runs.
                                            if (result.Buffer != null)
                                            {
                                                var discoveryEntry = SsdpUtils.ParseSsdpResponse(unitTypeUrn, result.Buffer);
                                                // Falls back to a clone of the caller's uri and an
                                                // empty uuid when parsing yields null.
                                                return new UnitPresenceEntry(unitTypeUrn, true, discoveryEntry?.Uri ?? uri.DeepClone(), discoveryEntry?.Uuid ?? string.Empty);
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    // Settles the per-attempt source so its Task never stays
                                    // pending after the attempt.
                                    receiveCancellationTaskCompletionSource.TrySetResult(true);
                                }
                            }
                        }
                    }
                }
            }
            catch (SocketException)
            {
                //do nothing since we can't tell until timeout
            }
            finally
            {
                // Completes the outer source on every exit path.
                CancellationAction(cancellationTaskCompletionSource);
            }

            // Reached after three attempts without a usable reply, or after a SocketException.
            return new UnitPresenceEntry(unitTypeUrn, false, uri.DeepClone(), string.Empty);
        }

        /// <summary>
        /// Never throws: a null client or socket, or any exception, yields a default
        /// UdpReceiveResult whose Buffer is null, which is the value ContactUnitAsync checks for.
        /// </summary>
        private async Task<UdpReceiveResult> ClientReceiveAsync(UdpClient client)
        {
            try
            {
                if (client?.Client != null)
                {
                    return await client.ReceiveAsync().ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // An AggregateException is unwrapped and each inner exception is graded
                // separately: ObjectDisposedException, SocketException and NullReferenceException
                // are logged as warnings, and any other type as an error.
                if (e is AggregateException)
                {
                    foreach (var ex in (e as AggregateException).InnerExceptions)
                    {
                        if (!(ex is ObjectDisposedException) && !(ex is SocketException) && !(ex is NullReferenceException))
                        {
                            Log.Error(ex, "ClientReceiveAsync");
                        }
                        else
                        {
                            Log.Warn(ex, "ClientReceiveAsync");
                        }
                    }
                }
                else
                {
                    if (!(e is ObjectDisposedException) && !(e is SocketException) && !(e is NullReferenceException))
                    {
                        Log.Error(e, "ClientReceiveAsync");
                    }
                    else
                    {
                        Log.Warn(e, "ClientReceiveAsync");
                    }
                }
            }

            return new UdpReceiveResult();
        }

        /// <summary>
        /// Returns the number of bytes sent, or 0 when the client or socket is null or the send
        /// throws; ContactUnitAsync only races this task and ignores its value.
        /// </summary>
        private async Task<int> ClientSendAsync(UdpClient client, byte[] requestBuffer)
        {
            try
            {
                if (client?.Client != null)
                {
                    return await client.SendAsync(requestBuffer, requestBuffer.Length).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // Nothing is rethrown; exceptions that are not ObjectDisposedException are logged
                // as errors.
                if (e is AggregateException aggregateEx && aggregateEx.InnerExceptions is object)
                {
                    foreach (var ex in aggregateEx.InnerExceptions)
                    {
                        if (!(e is ObjectDisposedException))
                        {
                            Log.Error(e, "ClientSendAsync");
                        }
                    }
                }
                else
                {
                    if (!(e is ObjectDisposedException))
                    {
                        Log.Error(e, "ClientSendAsync");
                    }
                }
            }

            return 0;
        }
    }
}
