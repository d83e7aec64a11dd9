using Autofac;
using Autofac.Features.OwnedInstances;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SV2Client.Internal
{
    internal class AddressRangeScanner
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(AddressRangeScanner));


        /// <summary>
        /// Holds everything created for one probe that must be released when that probe finishes.
        /// </summary>
        internal class TaskProcessingEntry
        {
            public Task<UnitPresenceEntry> Task { get; set; }
            public CancellationTokenSource TimeoutTokenSource { get; set; }
            public CancellationTokenSource LinkedTokenSource { get; set; }
            public Owned<IUnitFirstContactClient> FirstContactClient { get; set; }
        }

        /// <summary>
        /// Starts one contact task per address and unit type, at most maxConcurrentContactAttempts
        /// at a time. Three addresses and two URNs give six tasks, each with its own client,
        /// timeout and linked token. Returns the number of units found.
        /// </summary>
        public static async Task<int> ScanAsync(List<string> unitTypeUrns, IEnumerable<UnitUri> addressRange, CancellationToken cancellationToken,
            TimeSpan unitContactMaxWait, int maxConcurrentContactAttempts,
            IProgress<UnitDiscoveryEntry> discoveryProgress,
            IProgress<UnitIPProgressInfo> scanProgress)
        {
            // Determine how many contacts will be made: each address once per unit type
            int ipCountToScan = addressRange.Count() * unitTypeUrns.Count;

            // Start Time of Scan
            var scanStart = DateTime.UtcNow;

            // Count of IP's that have been scanned and returned no device present
            int scannedIPsWithNoUnit = 0;

            // Queue of tasks to process and actual subset of queued task currently executed right now
            var tasksInWork = new Dictionary<Task<UnitPresenceEntry>, TaskProcessingEntry[]>();
            var queuedTasks = new List<Task<UnitPresenceEntry>>();

            // Create the first contact client factory
            var utiProvider = IoCContainer.Instance.BeginLifetimeScope();


            ILifetimeScope rootScopeForAll = utiProvider;
            // At most maxConcurrentContactAttempts contacts run at once: the next one starts when
            // one of them completes.
            var contactSlots = new SemaphoreSlim(Math.Max(1, maxConcurrentContactAttempts));
            try
            {
                // The assertion runs only in debug builds. The null check below still guards
                // release builds.
                Debug.Assert(scanProgress != null);
                // Do through the list and create requests for every request
                // Keep an instance of all open tasks in the taskInWork so we can do cleanup
                foreach (var currentlyScannedAddress in addressRange)
                {
                    if (scanProgress != null)
                    {
                        scanProgress.Report(new UnitIPProgressInfo()
                        {
                            IPCountToScan = ipCountToScan,
                            IPCountScanned = scannedIPsWithNoUnit,
                            ScanningIp = currentlyScannedAddress.ToString()
                        });
                    }
                    // Examine the currentl IPAddress - see if it has a response that can be construed as a unittype in our universal list
                    foreach (var unitTypeUrn in unitTypeUrns)
                    {
                        await contactSlots.WaitAsync(cancellationToken).ConfigureAwait(false);
                        // Create a timeout token - any calls made with this token will timeout after a certain amount of time and generate a call exception
                        var timeoutTokenSource = new CancellationTokenSource(unitContactMaxWait);

                        // We need to combine these two tokens - which will all trigger a cancellation by passing the linked token into all OperationContestClient invocations
                        var linkedTokenSource =
                            CancellationTokenSource.CreateLinkedTokenSource(cancellationToken,
                                timeoutTokenSource.Token);

                        // Create a client, mark it as created new - it will release the lock automatically on timeout
                        var currentUnitFirstContactClientOwned = rootScopeForAll.Resolve<Owned<IUnitFirstContactClient>>(new NamedParameter("urn", unitTypeUrn));


                        // Examine the currentl IPAddress - see if it has a response that can be construed as a unittype in our universal list
                        var task = currentUnitFirstContactClientOwned.Value.ContactUnitAsync(unitTypeUrn, currentlyScannedAddress, linkedTokenSource.Token);
                        _ = task.ContinueWith(completed => contactSlots.Release(), TaskScheduler.Default);

                        // Compose a list of all tasks(processing entries) pointing to the unit - the owned pointer to close and destorye the UnitFirstContactCleint
                        queuedTasks.Add(task);
                        // Each key is a distinct task instance, so Add cannot collide even when
                        // the same address is probed once per unit type.
                        tasksInWork.Add(task,
                            new[]
                            {
                                new TaskProcessingEntry()
                                {
                                    FirstContactClient = currentUnitFirstContactClientOwned,
                                    Task = task,
                                    LinkedTokenSource = linkedTokenSource,
                                    TimeoutTokenSource = timeoutTokenSource
                                }
                            });
                    }
                }

                var retValue = 0;
                Func<Task<UnitPresenceEntry>, Task> processCompletedTask = async currentCompleteTask =>
                {
                    // Cleanup - release the cleint so it can be re-used and dispose IDisposable members from previous invocation
                    var entry = tasksInWork[currentCompleteTask];
                    foreach (var processingEntry in entry)
                    {
                        processingEntry.FirstContactClient.Dispose();
                        // The timeout is cancelled before disposal so its timer stops at once. The
                        // linked source is disposed too, which drops its registration on the
                        // caller's cancellationToken; without this, every probe would leave a
                        // callback on that longer-lived token.
                        processingEntry.TimeoutTokenSource.Cancel();
                        processingEntry.TimeoutTokenSource.Dispose();
                        processingEntry.LinkedTokenSource.Dispose();
                    }
                    // Removing the entry keeps the leftover pass below from releasing and
                    // disposing the same client twice.
                    tasksInWork.Remove(currentCompleteTask);

                    // Result is read only when the task ran to completion, because reading it on a
                    // faulted or cancelled task throws. Timeouts, cancellations and failures all
                    // count as no unit found.
                    if (currentCompleteTask.Status == TaskStatus.RanToCompletion)
                    {
                        if (currentCompleteTask.Result != null)
                        {
                            // Got result
                            var responseUnit = currentCompleteTask.Result;
                            if (responseUnit.PresentOnNetwork && !string.IsNullOrWhiteSpace(responseUnit.Uuid))
                            {
                                discoveryProgress.Report(new UnitDiscoveryEntry(responseUnit.UnitTypeUrn, responseUnit.Uuid, responseUnit.Uri));
                                retValue++;
                            }
                            else
                            {
                                // IP that failed to return a unit, or returned an invalid unit
                                scannedIPsWithNoUnit++;
                            }
                        }
                        else
                        {
                            // Did not get result - timed out or exception -> Great candidate for running another queue pass over to pick up cold started units for example
                            scannedIPsWithNoUnit++;
                        }
                    }
                    else
                    {
                        scannedIPsWithNoUnit++;
                    }

                    // We report on IP's that have spun up a meassageloop, opened and probed a TCP connection for a far second
                    // We're counting them here, but this does not mean we'll have returned all units, IOCP timeouts may apply,
                    // and a connection that was fleetingly open might not even register in a network call from this machine
                    if (scanProgress != null)
                    {
                        scanProgress.Report(new UnitIPProgressInfo()
                        {
                            IPCountToScan = ipCountToScan,
                            IPCountScanned = scannedIPsWithNoUnit,
                            ScanningIp = currentCompleteTask.Status == TaskStatus.RanToCompletion
                                ? currentCompleteTask.Result?.Uri?.Primary?.Host
                                : null
                        });
                    }
                };
                // Each probe is processed as it completes; the value returned is the number of units found.
                while (queuedTasks.Count > 0)
                {
                    var completedTask = await Task.WhenAny(queuedTasks).ConfigureAwait(false);
                    queuedTasks.Remove(completedTask);
                    await processCompletedTask(completedTask).ConfigureAwait(false);
                }

                // Entries still in tasksInWork here were never passed to the completion callback.
                // They get the same release and disposal, so no first-contact client or token
                // source outlives the scan.
                var allLeftOver = tasksInWork.Values.SelectMany(s => s);
                foreach (var processingEntry in allLeftOver)
                {
                    processingEntry.FirstContactClient.Dispose();
                    processingEntry.TimeoutTokenSource.Cancel();
                    processingEntry.TimeoutTokenSource.Dispose();
                    processingEntry.LinkedTokenSource.Dispose();
                }

                return retValue;
            }
            finally
            {
                // Disposing the owned factory ends its lifetime scope. This happens after every
                // client it produced has been disposed above or in the callback.
                utiProvider?.Dispose();
                TimeSpan scanTime = DateTime.UtcNow - scanStart;
                // This is double division, so a zero elapsed time gives infinity, and zero IPs
                // over zero seconds gives NaN. Neither throws.
                double scansPerSecond = (double)ipCountToScan / scanTime.TotalSeconds;
                Log.DebugFormat("Scan of {0} IPs, in {1} ms {2} IP's / es", ipCountToScan, scanTime.TotalMilliseconds, scansPerSecond);
            }
        }


    }
}
