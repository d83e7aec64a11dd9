/*
 * Polls, about once a second, the SRT streamers of the last pipeline handed over for application.
 * It resolves each started caller's unicast host name through DNS and compares the result with the
 * addresses last seen for that host. The host-to-addresses map, guarded by its own lock, is first
 * pruned of hosts that no SRT module uses. Each pass holds the pipeline change lock, so it never
 * overlaps work done under that lock, such as the signal-change handling. When any host's
 * addresses differ, the cloned pipeline is re-applied and subscribers are told that settings
 * changed without a user request; the supplied token ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;
using NLog;
using ServiceStack;
using ServiceStack.Text;
using SV2.Types;

namespace SV2.Device.Interface;

using static NativeMethods;

internal partial class PipelineController
{
    /// <summary>
    /// Holds the task that runs the monitor loop; set when the monitor is started.
    /// </summary>
    Task monitorSrtUnicastIPChangeTask = null;

    /// <summary>
    /// Runs the monitoring loop on the thread pool and stores its task in
    /// monitorSrtUnicastIPChangeTask before awaiting it.
    /// </summary>
    public async Task StartSrtUnicastIPChangeMonitorThread(CancellationToken cancelToken)
    {
        async void MonitorSrtUnicast()
        {
            // Bundles the controller and the cancellation token that each step of the loop reads.
            var asyncThis = new { wr = this, cancelToken = cancelToken };
            Log.Debug("[PipelineController/SrtUnicast monitoring] Starting...");
            try
            {
                while (true)
                {
                    // Checked at the top of every pass; the OperationCanceledException it throws
                    // is caught at the bottom and ends the loop quietly.
                    asyncThis.cancelToken.ThrowIfCancellationRequested();

                    // Holding the pipeline change lock for the whole pass keeps
                    // pipelinePassedToApply from being replaced while it is cloned and re-applied.
                    using (await asyncThis.wr.pipelineChangeAsyncLock.LockAsync())
                    {
                        // Nothing is monitored until a pipeline has been passed to apply.
                        if (asyncThis.wr.pipelinePassedToApply != null)
                        {
                            bool ipChanged = false;
                            try
                            {
                                // The pass works on a deep copy, which is also what gets
                                // re-applied and reported in the event, so the stored pipeline
                                // itself is not modified here.
                                var clonedPipeline = asyncThis.wr.pipelinePassedToApply.DeepClone() as Pipeline;
                                var hasSrt = clonedPipeline.Modules.Any(m => m is Streamer<SRTSettings>);
                                if (hasSrt)
                                {
                                    // Lazy query: it is enumerated anew for every host checked in
                                    // the pruning loop and again for the lookups.
                                    var srtModules = clonedPipeline.Modules.Where(m => m is Streamer<SRTSettings>);

                                    lock (asyncThis.wr.ipInfoByHostNameLock)
                                    {
                                        // Check for removed modules
                                        var thingsToRemove = new List<string>();
                                        // Keys are collected first and removed after the loop,
                                        // since removing from the dictionary while enumerating it
                                        // would throw.
                                        foreach (var h in asyncThis.wr.ipInfoByHostName)
                                        {
                                            var moduleExists = false;
                                            foreach (var m in srtModules)
                                            {
                                                if ((m as Streamer<SRTSettings>).Settings.UnicastAddress == h.Key)
                                                    moduleExists = true;
                                            }
                                            if (!moduleExists)
                                            {
                                                thingsToRemove.Add(h.Key);
                                            }
                                        }

                                        foreach (var t in thingsToRemove)
                                        {
                                            asyncThis.wr.ipInfoByHostName.Remove(t);
                                        }
                                    }

                                    foreach (var m in srtModules)
                                    {
                                        asyncThis.cancelToken.ThrowIfCancellationRequested();

                                        var s = m as Streamer<SRTSettings>;
                                        // Only streamers in caller mode whose user action is Start
                                        // are resolved; other modes and stopped streamers leave
                                        // their records as they are.
                                        if ((s != null && s.Settings.SrtConnectionMode == SrtConnectionMode.Caller) ||
                                            (s != null && s.Settings.SrtConnectionMode == SrtConnectionMode.Caller))
                                        {
                                            if (s.Settings.UserAction == UserAction.Start)
                                            {
                                                bool isIPv6 = s.Settings.IsNetworkInterfaceIPv6;

                                                var unicastAddress = asyncThis.wr.GetUnicastHostNameFromSrtSettings(s);
                                                // An empty host name means there is nothing to look
                                                // up for this streamer.
                                                if (unicastAddress != string.Empty)
                                                {
                                                    string[] newOriginatorIPAddresses;
                                                    // The streamer's network interface setting picks the
                                                    // address family, so an IPv6 interface is resolved
                                                    // only to IPv6 addresses.
                                                    if (isIPv6)
                                                    {
                                                        if (!Utilities.Internal.Shared.DnsHostLookupHelper.TryGetHostAddressesIPv6(unicastAddress, out newOriginatorIPAddresses))
                                                        {
                                                            Log.Debug($"DNS lookup failed for {unicastAddress}");
                                                        }
                                                    }
                                                    else if (!Utilities.Internal.Shared.DnsHostLookupHelper.TryGetHostAddressesIPv4(unicastAddress, out newOriginatorIPAddresses))
                                                    {
                                                        Log.Debug($"DNS lookup failed for {unicastAddress}");
                                                    }

                                                    lock (asyncThis.wr.ipInfoByHostNameLock)
                                                    {
                                                        // A null or empty result, as after a failed lookup,
                                                        // leaves the stored record unchanged, so a DNS
                                                        // failure is not treated as an address change.
                                                        if (newOriginatorIPAddresses?.Length > 0)
                                                        {
                                                            if (asyncThis.wr.ipInfoByHostName.TryGetValue(unicastAddress, out var ipInfo))
                                                            {
                                                                // New DNS queried IP address string array
                                                                bool ipStringMatch = newOriginatorIPAddresses.Length == ipInfo.LastKnownIPAddresses.Length;
                                                                // Addresses are compared position by position, so
                                                                // the same addresses returned in a different order
                                                                // count as a change; for example, stored [A, B] and
                                                                // new [B, A] differ at index 0.
                                                                if (ipStringMatch == true)
                                                                {
                                                                    // Source was previously started
                                                                    // check if IP addresses changed
                                                                    for (int i = 0; i < newOriginatorIPAddresses.Length; i++)
                                                                    {
                                                                        if (string.Compare(newOriginatorIPAddresses[i], ipInfo.LastKnownIPAddresses[i]) != 0)
                                                                        {
                                                                            ipStringMatch = false;
                                                                            break;
                                                                        }
                                                                    }
                                                                }

                                                                if (ipStringMatch == false)
                                                                {
                                                                    // IP address has changed
                                                                    // Update the record stored and notify re-instantiation flow downstream
                                                                    ipChanged = true;
                                                                    ipInfo.LastKnownIPAddresses = newOriginatorIPAddresses;
                                                                    ipInfo.IPRecentlyChanged = true;
                                                                    asyncThis.wr.ipInfoByHostName[unicastAddress] = ipInfo;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Source was not present before
                                                                // Save the DNS queried IP address to memory
                                                                var uhnti = new UnicastHostNameToIPInfo(unicastAddress, newOriginatorIPAddresses);
                                                                // A host seen for the first time is only recorded;
                                                                // ipChanged stays false, so a first lookup never
                                                                // triggers a re-apply.
                                                                asyncThis.wr.ipInfoByHostName.Add(unicastAddress, uhnti);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // ipChanged is set if any one streamer's host changed, and the
                                // whole cloned pipeline is then re-applied once for the pass.
                                if (ipChanged)
                                {
                                    // include the middle of IP address changing process
                                    asyncThis.cancelToken.ThrowIfCancellationRequested();

                                    // Downstream pipeline change notifier and module instantiation.
                                    asyncThis.wr.ApplyChangesInternal(
                                        clonedPipeline,
                                        asyncThis.wr.localPreviewPassedToApply,
                                        null, null, true,
                                        asyncThis.wr.isRecordingSupported,
                                        asyncThis.wr.disableRecording,
                                        asyncThis.wr.ethernetInterface1,
                                        asyncThis.wr.ethernetInterface2
                                    );

                                    // Raised after the re-apply with the same clone, so
                                    // subscribers receive the pipeline that was just applied.
                                    asyncThis.wr.UpdateSettingsChangedAutonomously?.Invoke(this, new UpdatePipelineEventArgs(clonedPipeline));
                                }
                            }
                            catch (InvalidOperationException e)
                            {
                                // Logged and swallowed; the loop carries on with the next pass.
                                Log.Debug("[PipelineController/RecordingScheduler](EXCEPTION) Recorders collection changed.", e);
                            }
                            catch (Exception e) when (!(e is OperationCanceledException))
                            {
                                // Any other failure during the pass is logged and the loop continues.
                                Log.Debug("[PipelineController/SrtUnicast monitoring](EXCEPTION) Monitoring pass failed.", e);
                            }
                        }
                    }

                    // Checked again after the pass so a cancellation during it exits before the
                    // delay.
                    if (asyncThis.cancelToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // One second between passes; the delay is not given the token, so a
                    // cancellation during it is noticed at the start of the next pass.
                    await Task.Delay(1000);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Runs however the loop ends, whether by cancellation or by the break above.
                Log.Debug("[PipelineController/RecordingScheduler] Task exiting...");
            }
        }

        this.monitorSrtUnicastIPChangeTask = Task.Run(MonitorSrtUnicast);

        await this.monitorSrtUnicastIPChangeTask;
    }
}
