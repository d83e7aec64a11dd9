/*
 * Drives a discovery caster from a thread-pool loop that calls its Run every 250 ms between Start
 * and Stop, and re-raises the caster's device-updated event as this class's own event. Start and
 * Stop take the same lock, and a non-null runTask marks the running state. A repeated Start or
 * Stop therefore does nothing, and a Start after a Stop builds a fresh caster and token.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace PELVELIN.SSDP
{
    /// <summary>
    /// Runs an <see cref="SSDPCasterLite"/> for the URNs (IPv4 and IPv6) between Start and Stop, and
    /// reports the devices it finds or sees change.
    /// </summary>
    internal class UnitDiscoveryProvider : IDisposable
    {
        /// <summary>Time between two runs of the caster; its own periods decide what a run does.</summary>
        private static readonly TimeSpan RunPeriod = TimeSpan.FromMilliseconds(250);

        private readonly IEnumerable<string> urns;
        private readonly object syncObject = new object();
        private SSDPCasterLite caster;
        private CancellationTokenSource stopSource;
        private Task runTask;

        public UnitDiscoveryProvider(IEnumerable<string> urns)
        {
            this.urns = urns;
        }

        public event SSDPCasterLite.OnDeviceUpdatedEventHandler OnDeviceUpdatedEvent;

        public void Start()
        {
            lock (syncObject)
            {
                if (runTask != null)
                {
                    return;
                }
                caster = new SSDPCasterLite(urns, new[] { AddressFamily.InterNetwork, AddressFamily.InterNetworkV6 });
                // The lambda reads OnDeviceUpdatedEvent each time the caster raises, so handlers
                // added after Start still receive devices. The handlers run on the loop's pool
                // thread.
                caster.OnDeviceUpdatedEvent += device => OnDeviceUpdatedEvent?.Invoke(device);
                stopSource = new CancellationTokenSource();
                var stopToken = stopSource.Token;
                // The loop works on local copies rather than on the fields that Stop sets to null.
                var runningCaster = caster;
                runTask = Task.Run(async () =>
                {
                    while (!stopToken.IsCancellationRequested)
                    {
                        runningCaster.Run();
                        // When Stop cancels, Delay throws and the task ends as cancelled. Wait
                        // then reports this as an AggregateException, which Stop catches.
                        await Task.Delay(RunPeriod, stopToken).ConfigureAwait(false);
                    }
                });
            }
        }

        public void Stop()
        {
            lock (syncObject)
            {
                if (runTask == null)
                {
                    return;
                }
                stopSource.Cancel();
                try
                {
                    // Waiting for the loop before disposing the caster means Run is not in
                    // progress when the caster is disposed. The lock stays held during the wait,
                    // so a concurrent Start blocks until Stop finishes.
                    runTask.Wait();
                }
                catch (AggregateException)
                {
                }
                stopSource.Dispose();
                caster.Dispose();
                runTask = null;
                caster = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
