/*
 * Keeps a map of monitored network units keyed by UUID, fed by manual adds, discovery events, a
 * restored known-unit list and un-excluded units, all through AddThisUnitAsync. A presence monitor
 * pushes progress items into a queue that a dedicated thread drains, optionally records, and
 * merges into the matching snapshot before reporting it to the single registered progress sink; a
 * second thread fills in hardware addresses for newly added units. The class is its own exclusion
 * filter: UUIDs, IPv4 addresses and ranges move matching snapshots to a separate excluded map and
 * stop their monitoring, and removing a filter entry re-adds those that no longer match. Recording
 * writes each discovery, removal and progress item as a JSON line, and playback replays such lines
 * in place of live adds and removals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Autofac;
using log4net;
using ServiceStack.Text;
using Nito.AsyncEx;

namespace SV2Client
{
    /// <summary>
    /// Each collection has its own lock object, and each snapshot has its own lock for its fields.
    /// Where two locks are nested, the map lock is taken first: the snapshot-map or excluded-map
    /// lock, then a snapshot's lock or a filter lock through IsExcluded. No filter lock block takes
    /// another lock, so keep that order when adding code. State flags such as isSuspended and
    /// recordingReader are read without locks.
    /// </summary>
    internal sealed class UnitsMonitor
        : IUnitsMonitor, IDisposable, IExcludedUnits
    {
        /// <summary>
        /// The filter interface is implemented by this same instance, so the object returned shares
        /// every lock and collection below.
        /// </summary>
        public IExcludedUnits Exclusion
        {
            get { return this; }
        }

        /// <summary>
        /// Copies under the lock so the caller gets a detached array; SortedSet.CopyTo yields the
        /// entries in sorted order.
        /// </summary>
        public string[] ExcludedUuids
        {
            get
            {
                lock (uuidSyncLock)
                {
                    string[] uuidArray = new string[uuids.Count];
                    uuids.CopyTo(uuidArray);
                    return uuidArray;
                }
            }
        }

        /// <summary>
        /// Same copy-under-lock pattern as ExcludedUuids, giving the exact address strings as they
        /// were added.
        /// </summary>
        public string[] ExcludedAddresses
        {
            get
            {
                lock (addressesSyncLock)
                {
                    string[] addressesArray = new string[addresses.Count];
                    addresses.CopyTo(addressesArray);
                    return addressesArray;
                }
            }
        }

        /// <summary>
        /// Ranges are returned in their ToString form, which is also the text
        /// RestoreIpAddressRangeAsync matches against; a range added twice appears twice.
        /// </summary>
        public string[] ExcludedRanges
        {
            get
            {
                lock (rangesSyncLock)
                {
                    var rangesList = new List<string>();
                    foreach (IPV4AddressRange range in ranges)
                        rangesList.Add(range.ToString());
                    return rangesList.ToArray();
                }
            }
        }

        /// <summary>
        /// Starts one ExcludeUuidAsync per entry and waits for all. Each newly added UUID triggers
        /// its own full ExcludeUnitsAsync pass, so three new UUIDs mean three scans. A blank entry
        /// faults its own task, and WhenAll rethrows only after the other tasks finish, so the
        /// valid entries are still excluded.
        /// </summary>
        public async Task ExcludeUuidsAsync(IEnumerable<string> uuids, CancellationToken cancelToken)
        {
            List<Task> tasks = new List<Task>();
            foreach (string uuid in uuids)
                tasks.Add(ExcludeUuidAsync(uuid, cancelToken));
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Adding a UUID already in the set is a no-op: SortedSet.Add returns false and no rescan
        /// runs. The set is changed inside the lock and the rescan awaited outside it, because a
        /// lock block cannot contain an await.
        /// </summary>
        public async Task ExcludeUuidAsync(string uuid, CancellationToken cancelToken)
        {
            // Because the method is async, this exception surfaces when the returned task is
            // awaited, not at the call.
            if (string.IsNullOrWhiteSpace(uuid))
                throw new ArgumentException("uuid is null or empty", "uuid");
            bool added = false;
            lock (uuidSyncLock)
            {
                added = uuids.Add(uuid);
            }
            if (added)
                await ExcludeUnitsAsync(cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns whether the UUID was in the set, and only then rescans the excluded units. A
        /// unit whose address or range still matches stays excluded even after its UUID is
        /// restored.
        /// </summary>
        public async Task<bool> RestoreUuidAsync(string uuid, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
                throw new ArgumentException("uuid is null or empty", "uuid");
            bool removed = false;
            lock (uuidSyncLock)
            {
                removed = uuids.Remove(uuid);
            }
            if (removed)
                await RestoreUnitsAsync(cancelToken).ConfigureAwait(false);
            return removed;
        }

        public async Task ExcludeIpAddressesAsync(IEnumerable<string> addresses, CancellationToken cancelToken)
        {
            List<Task> tasks = new List<Task>();
            foreach (string address in addresses)
                tasks.Add(ExcludeIpAddressAsync(address, cancelToken));
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        public async Task ExcludeIpAddressAsync(string address, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(address))
                throw new ArgumentException("address is null or empty", "address");
            char delimiter = '.';
            string[] addressParts = address.Split(delimiter);
            if (addressParts.Length == 4)
            {
                for (int i = 0; i < addressParts.Length; i++)
                {
                    byte addressByte = 0;
                    if (!byte.TryParse(addressParts[i], out addressByte))
                        throw new ArgumentException($"address ({address}) is invalid", "address");
                }
            }
            else
                throw new ArgumentException($"address ({address}) is invalid", "address");
            bool added = false;
            lock (addressesSyncLock)
            {
                added = addresses.Add(address);
            }
            if (added)
                await ExcludeUnitsAsync(cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike the add, the text is not validated; only an exact string match is removed, and
        /// only a real removal triggers the restore pass.
        /// </summary>
        public async Task<bool> RestoreIpAddressAsync(string address, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(address))
                throw new ArgumentException("Address is null or empty", "address");
            bool removed = false;
            lock (addressesSyncLock)
            {
                removed = addresses.Remove(address);
            }
            if (removed)
                await RestoreUnitsAsync(cancelToken).ConfigureAwait(false);
            return removed;
        }

        /// <summary>
        /// Same fan-out as ExcludeUuidsAsync: one rescan per range that parses.
        /// </summary>
        public async Task ExcludeIpAddressRangesAsync(IEnumerable<string> ranges, CancellationToken cancelToken)
        {
            List<Task> tasks = new List<Task>();
            foreach (string range in ranges)
                tasks.Add(ExcludeIpAddressRangeAsync(range, cancelToken));
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Text that IPV4AddressRange.TryParse rejects is dropped without an error and causes no
        /// rescan. Ranges live in a list, so excluding the same range twice stores it twice and
        /// rescans both times.
        /// </summary>
        public async Task ExcludeIpAddressRangeAsync(string range, CancellationToken cancelToken)
        {
            bool added = false;
            lock (rangesSyncLock)
            {
                IPV4AddressRange ipRange;
                if (IPV4AddressRange.TryParse(range, out ipRange))
                {
                    ranges.Add(ipRange);
                    added = true;
                }
            }
            if (added)
                await ExcludeUnitsAsync(cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Looks the range up by its ToString text. If the same range was added twice, one call
        /// removes only one entry, so the filter keeps excluding until the other entry is removed
        /// too.
        /// </summary>
        public async Task<bool> RestoreIpAddressRangeAsync(string range, CancellationToken cancelToken)
        {
            bool removed = false;
            lock (rangesSyncLock)
            {
                IPV4AddressRange ipRangeToRemove = null;
                foreach (var ipRange in ranges)
                {
                    if (ipRange.ToString() == range)
                        ipRangeToRemove = ipRange;
                }
                if (ipRangeToRemove != null)
                    removed = ranges.Remove(ipRangeToRemove);
            }
            if (removed)
                await RestoreUnitsAsync(cancelToken).ConfigureAwait(false);
            return removed;
        }

        /// <summary>
        /// Clears the three filters one lock at a time, then a single restore pass re-adds every
        /// excluded unit, since nothing can match an empty filter.
        /// </summary>
        public async Task RestoreAllAsync(CancellationToken cancelToken)
        {
            lock (uuidSyncLock)
            {
                uuids.Clear();
            }

            lock (addressesSyncLock)
            {
                addresses.Clear();
            }

            lock (rangesSyncLock)
            {
                ranges.Clear();
            }

            await RestoreUnitsAsync(cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Blank input throws, and the exception propagates out of IsExcluded into whichever add or
        /// rescan asked.
        /// </summary>
        bool IsUuidExcluded(string uuid)
        {
            if (string.IsNullOrWhiteSpace(uuid))
                throw new ArgumentException("uuid is null or empty", "uuid");
            bool result = false;
            lock (uuidSyncLock)
            {
                result = uuids.Contains(uuid);
            }
            return result;
        }

        /// <summary>
        /// Checks the exact-address set first, then each range against the address parsed as IPv4.
        /// A host that does not parse as IPv4, such as a hostname or an IPv6 literal, can only
        /// match through the exact-address set. Returning from inside a lock block releases that
        /// lock, and the two locks are taken one after the other, never nested.
        /// </summary>
        bool IsAddressExcluded(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
                throw new ArgumentException("address is null or empty", "address");
            bool result = false;
            lock (addressesSyncLock)
            {
                if (addresses.Contains(address))
                    return true;
            }
            lock (rangesSyncLock)
            {
                foreach (var range in ranges)
                {
                    // The address is parsed again for every range; with no ranges it is never
                    // parsed.
                    IPV4Address ip = new IPV4Address();
                    if (IPV4Address.TryParse(address, out ip) && range.Contains(ip))
                        return true;
                }
            }
            return result;
        }

        /// <summary>
        /// Short-circuits, so the address and range locks are not taken when the UUID already
        /// matches. Called with the snapshot-map lock held from ExcludeUnitsAsync and with the
        /// excluded-map lock held from RestoreUnitsAsync.
        /// </summary>
        bool IsExcluded(string uuid, string address)
        {
            return IsUuidExcluded(uuid) || IsAddressExcluded(address);
        }

        /// <summary>
        /// Runs after a filter gains an entry. First collects the live snapshots that now match,
        /// under the snapshot-map lock; then moves each into the excluded map. A UUID already in
        /// the excluded map only gets its URI refreshed and is not removed again, while newly
        /// excluded ones go through RemoveUnitAsync, which stops their monitoring, drops them from
        /// the live map and reports UnitRemoved. RemoveUnitAsync throws while suspended or during
        /// playback, in which case this task faults with the unit already entered in the excluded
        /// map.
        /// </summary>
        async Task ExcludeUnitsAsync(CancellationToken cancelToken)
        {
            List<EditableUnitSnapshot> editableUnitSnapshotsToRemove = new List<EditableUnitSnapshot>();
            List<EditableUnitSnapshot> newEditableUnitSnapshotsToRemove = new List<EditableUnitSnapshot>();
            // Find those from the snapshot map that should be removed
            lock (snapshotsByUuidSyncLock)
            {
                foreach (EditableUnitSnapshot currentEditableSnapshot in snapshotsByUuid.Values)
                {
                    // Addresses and ranges are matched against the host of the primary URI only;
                    // alternate URIs added by UpdateSnapshotUri are not checked.
                    if (IsExcluded(currentEditableSnapshot.Uuid, currentEditableSnapshot.Uri.Primary.Host))
                        editableUnitSnapshotsToRemove.Add(currentEditableSnapshot);
                }
            }

            foreach (EditableUnitSnapshot editableUnitSnapshotToRemove in editableUnitSnapshotsToRemove)
            {
                lock (excludedSnapshotsByUuidSyncLock)
                {
                    EditableUnitSnapshot excludedUnit;
                    // If the unit being excluded is already in the excluded list then update its uri
                    if (excludedSnapshotsByUuid.TryGetValue(editableUnitSnapshotToRemove.Uuid, out excludedUnit))
                        excludedUnit.Uri = editableUnitSnapshotToRemove.Uri;
                    // Otherwise add it to the excluded list
                    else
                    {
                        excludedSnapshotsByUuid.Add(editableUnitSnapshotToRemove.Uuid, editableUnitSnapshotToRemove);

                        // Only remove newly excluded units
                        newEditableUnitSnapshotsToRemove.Add(editableUnitSnapshotToRemove);
                    }
                }
            }

            // Removals run concurrently; each one awaits the presence monitor's RemoveUnitAsync.
            List<Task> tasks = new List<Task>();
            foreach (EditableUnitSnapshot editableUnitSnapshotToRemove in newEditableUnitSnapshotsToRemove)
                tasks.Add(RemoveUnitAsync(editableUnitSnapshotToRemove.Uuid, cancelToken));
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs after a filter loses an entry. Collects the excluded snapshots that match nothing
        /// any more and drops them from the excluded map under the same lock, then re-adds each
        /// through AddThisUnitAsync as not present with label BackFromExcluded, carrying the stored
        /// URI, hardware address, capabilities and name. Presence is learned again from monitoring
        /// updates.
        /// </summary>
        async Task RestoreUnitsAsync(CancellationToken cancelToken)
        {
            List<EditableUnitSnapshot> editableUnitSnapshotsToRestore = new List<EditableUnitSnapshot>();
            lock (excludedSnapshotsByUuidSyncLock)
            {
                foreach (var excludedUnitSnapshot in excludedSnapshotsByUuid)
                {
                    if (!IsExcluded(excludedUnitSnapshot.Value.Uuid, excludedUnitSnapshot.Value.Uri.Primary.Host))
                        editableUnitSnapshotsToRestore.Add(excludedUnitSnapshot.Value);
                }
                // Removal happens after the enumeration because changing a Dictionary while
                // enumerating it throws InvalidOperationException.
                foreach (EditableUnitSnapshot unitSnapshotToRestore in editableUnitSnapshotsToRestore)
                    excludedSnapshotsByUuid.Remove(unitSnapshotToRestore.Uuid);
            }
            List<Task> tasks = new List<Task>();
            foreach (EditableUnitSnapshot unitSnapshotToRestore in editableUnitSnapshotsToRestore)
                tasks.Add(AddThisUnitAsync(unitSnapshotToRestore.Urn, unitSnapshotToRestore.Uuid, false, unitSnapshotToRestore.Uri, unitSnapshotToRestore.PhysicalAddress, unitSnapshotToRestore.Capabilities, unitSnapshotToRestore.LastKnownFriendlyName, AddUnitLabel.BackFromExcluded, cancelToken));
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// With 0 the check in DiscoveryProgressChangedHandler short-circuits and no count is kept;
        /// with 5, the sixth and later discovery events are ignored, and repeated events for an
        /// already known unit count too.
        /// </summary>
        static readonly int ArtificialUnitCountLimit = 0; // Artificial limit for debugging purposes: when the limit is reached no new unit enters the monitoring.
        static readonly ILogger Log = LoggerManager.GetLogger(typeof(UnitsMonitor));
        readonly object excludedSnapshotsByUuidSyncLock = new object();
        /// <summary>
        /// Units held back by the filter, keyed by UUID. They are not monitored; the stored
        /// snapshot keeps the URN, URI and details that RestoreUnitsAsync needs to re-add them.
        /// </summary>
        Dictionary<string, EditableUnitSnapshot> excludedSnapshotsByUuid = new Dictionary<string, EditableUnitSnapshot>();
        readonly object uuidSyncLock = new object();
        /// <summary>
        /// Sorted sets keep one copy of a value added twice, which is how ExcludeUuidAsync and
        /// ExcludeIpAddressAsync detect a duplicate.
        /// </summary>
        SortedSet<string> uuids = new SortedSet<string>();
        readonly object addressesSyncLock = new object();
        SortedSet<string> addresses = new SortedSet<string>();
        readonly object rangesSyncLock = new object();
        /// <summary>
        /// A list, so unlike the two sets it can hold the same range more than once.
        /// </summary>
        List<IPV4AddressRange> ranges = new List<IPV4AddressRange>();

        /// <summary>
        /// Discovery reports arrive here through DiscoveryProgress. Progress&lt;T&gt; raises
        /// ProgressChanged on the synchronization context captured when it was created, or on the
        /// thread pool if there was none, so the handler runs separately from the reporting code.
        /// </summary>
        readonly Progress<UnitDiscoveryEntry> discoveryProgress = new Progress<UnitDiscoveryEntry>();
        /// <summary>
        /// Handed to the presence monitor in the constructor, which fills it; the monitor thread
        /// drains it in order. Set to null in DisposeAsync.
        /// </summary>
        AsyncProducerConsumerQueue<SV2Client.Internal.MonitoringProgressInfo> monitoringProgressQueue = new AsyncProducerConsumerQueue<SV2Client.Internal.MonitoringProgressInfo>();
        /// <summary>
        /// Newly added snapshots waiting for hardware-address resolution; ReportProgressAsync fills
        /// it on UnitAdded and the resolving thread drains it.
        /// </summary>
        AsyncProducerConsumerQueue<EditableUnitSnapshot> physicalAddressResolvingProgressQueue = new AsyncProducerConsumerQueue<EditableUnitSnapshot>();
        /// <summary>
        /// The one external sink; swapped only with Interlocked in RegisterProgress and
        /// UnregisterProgress, and read once per report.
        /// </summary>
        IProgress<UnitProgressSnapshot> externalSnapshotProgress = null;
        SV2Client.Internal.ContextAndPresenceMonitor contextAndPresenceMonitor;

        /// <summary>
        /// Its token stops both background threads; it is canceled and disposed in DisposeAsync.
        /// </summary>
        CancellationTokenSource monitoringCancelSource = new CancellationTokenSource();
        /// <summary>
        /// Live monitored units keyed by UUID. The map is guarded by snapshotsByUuidSyncLock; each
        /// snapshot's fields are guarded by the snapshot's own Lock/LockAsync.
        /// </summary>
        Dictionary<string, EditableUnitSnapshot> snapshotsByUuid = new Dictionary<string, EditableUnitSnapshot>();
        readonly object snapshotsByUuidSyncLock = new object();
        /// <summary>
        /// True between SuspendMonitoringAsync and ResumeMonitoringAsync; while true, manual adds,
        /// removals and known-unit adds throw.
        /// </summary>
        bool isSuspended = false;

        // Members related to the discovery recordings
        TextReader recordingReader = null;
        /// <summary>
        /// Created by StartPlayback; canceling it ends PlaybackRecordedMonitoringAsync between
        /// lines.
        /// </summary>
        CancellationTokenSource playbackCancelSource = null;
        int detectedUnitCount = 0;
        Thread monitoringQueueThread = null;
        Thread physicalAddressQueueThread = null;
        /// <summary>
        /// Guards uuidsPendingUserPrivileges, the UUIDs with a privileges query in flight; a UUID
        /// in that set makes UpdateUserRole skip a new query.
        /// </summary>
        AsyncLock uuidsPendingUserPrivilegesSyncLock = new AsyncLock();
        HashSet<string> uuidsPendingUserPrivileges = new HashSet<string>();
        /// <summary>
        /// Set by StartPlayback; when false, recorded lines are replayed without waiting between
        /// them.
        /// </summary>
        bool isPlaybackTimingReproduced = true;
        /// <summary>
        /// Non-null while recording; guarded by recordingAsyncLock so lines written from different
        /// threads are not interleaved.
        /// </summary>
        TextWriter recordingWriter = null;
        AsyncLock recordingAsyncLock = new AsyncLock();

        /// <summary>
        /// Wires the pieces before anything can flow: the presence monitor gets the progress queue,
        /// the discovery handler is subscribed, and both background threads start at once on the
        /// shared monitoring token. They are background threads that run until DisposeAsync cancels
        /// that token.
        /// </summary>
        internal UnitsMonitor(SV2Client.Internal.ContextAndPresenceMonitor contextAndPresenceMonitor)
        {
            this.contextAndPresenceMonitor = contextAndPresenceMonitor;
            this.contextAndPresenceMonitor.Initialize(monitoringProgressQueue);
            this.discoveryProgress.ProgressChanged += DiscoveryProgressChangedHandler;

            monitoringQueueThread = this.StartMonitorUnitsThread(monitoringCancelSource.Token);
            physicalAddressQueueThread = this.StartResolvePhysicalAddressThread(monitoringCancelSource.Token);
        }

        /// <summary>
        /// Each call builds a new array under the snapshot-map lock, converting every live snapshot
        /// with AsUnitSnapshot; excluded units are not included, and order follows the dictionary's
        /// enumeration.
        /// </summary>
        public UnitSnapshot[] Units
        {
            get
            {
                lock (snapshotsByUuidSyncLock)
                {
                    UnitSnapshot[] units = new UnitSnapshot[this.snapshotsByUuid.Count];
                    int i = 0;
                    foreach (EditableUnitSnapshot snapshot in this.snapshotsByUuid.Values)
                        units[i++] = snapshot.AsUnitSnapshot();
                    return units;
                }
            }
        }

        /// <summary>
        /// Reports sent here reach DiscoveryProgressChangedHandler through the Progress&lt;T&gt;
        /// event.
        /// </summary>
        internal IProgress<UnitDiscoveryEntry> DiscoveryProgress { get { return discoveryProgress; } }
        internal AsyncProducerConsumerQueue<SV2Client.Internal.MonitoringProgressInfo> MonitoringQueue { get { return monitoringProgressQueue; } }

        /// <summary>
        /// Only one sink at a time: CompareExchange installs progress only when the slot is null,
        /// so a second registration, even of the same object, logs and throws. Registering null
        /// while the slot is empty does nothing.
        /// </summary>
        public void RegisterProgress(IProgress<UnitProgressSnapshot> progress)
        {
            if (Interlocked.CompareExchange(ref externalSnapshotProgress, progress, null) != null)
            {
                string message = "Progress object already registered.";
                Log.Error(message);
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Clears the slot only when it holds this exact reference; otherwise logs and throws.
        /// Passing null while nothing is registered succeeds, since CompareExchange returns null
        /// and ReferenceEquals(null, null) is true.
        /// </summary>
        public void UnregisterProgress(IProgress<UnitProgressSnapshot> progress)
        {
            if (!ReferenceEquals(Interlocked.CompareExchange(ref externalSnapshotProgress, null, progress), progress))
            {
                string message = "Registered progress object (if any) doesn't match the passed-in progress object to un-register.";
                Log.Error(message);
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Wraps the plain Uri in a UnitUri and defers to the UnitUri overload.
        /// </summary>
        [Obsolete("Use instead the method overload taking a UnitURI in place of a string URI")]
        public async Task<bool> TryAddUnitAsync(string unitTypeUrn, Uri uri, CancellationToken cancelToken)
        {
            return await TryAddUnitAsync(unitTypeUrn, new UnitUri(uri), cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// True only for FoundValidUnit; FoundIncompatibleUnit and NoUnitFound both give false.
        /// </summary>
        public async Task<bool> TryAddUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancelToken)
        {
            return (await TryAddUnitWithOutcomeAsync(unitTypeUrn, uri, cancelToken).ConfigureAwait(false)) == UnitDiscoveryState.FoundValidUnit;
        }

        /// <summary>
        /// Resolves a first-contact client for the URN from a fresh IoC lifetime scope and contacts
        /// the URI. A present unit that reports the same URN and a non-blank UUID gives
        /// FoundValidUnit and is added with label FromAddUnit; a present unit failing that check
        /// gives NoUnitFound with a warning; an absent one is pinged, and a successful reply gives
        /// FoundIncompatibleUnit. The result is FoundValidUnit even when the filter sends the unit
        /// to the excluded map, since AddThisUnitAsync's return value is not used.
        /// </summary>
        public async Task<UnitDiscoveryState> TryAddUnitWithOutcomeAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancelToken)
        {
            // Manual adds are refused while suspended or in playback; both flags are read without
            // a lock.
            if (isSuspended)
            {
                string message = "Unit monitoring is suspended - trying to add units manually isn't allowed";
                throw new InvalidOperationException(message);
            }
            if (recordingReader != null)
            {
                string message = "Monitoring playback is enabled - trying to add units manually isn't allowed";
                throw new InvalidOperationException(message);
            }   
            UnitDiscoveryState contactState = UnitDiscoveryState.NoUnitFound;
            // Disposing the scope disposes any disposable components resolved from it, including
            // the contact client if it is one.
            using (var scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                // The NamedParameter supplies the URN to a constructor parameter named urn on the
                // component the container builds.
                SV2Client.Internal.IUnitFirstContactClient contactClient = scope.Resolve<SV2Client.Internal.IUnitFirstContactClient>(new NamedParameter("urn", unitTypeUrn));
                Log.DebugFormat("{0}{1}[Monitoring]: attempting initial contact with unknown unit at {2}", Log.GetCallSite(nameof(TryAddUnitWithOutcomeAsync)), Log.Separator, uri.Primary.Host);
                SV2Client.Internal.UnitPresenceEntry response = await contactClient.ContactUnitAsync(unitTypeUrn, uri, cancelToken).ConfigureAwait(false);
                Log.DebugFormat("{0}{1}[Monitoring]: initial contact with unknown unit at {2} completed", Log.GetCallSite(nameof(TryAddUnitWithOutcomeAsync)), Log.Separator, uri.Primary.Host);
                if (response.PresentOnNetwork == true)
                {
                    contactState = UnitDiscoveryState.NoUnitFound;
                    if (response.UnitTypeUrn == unitTypeUrn && !string.IsNullOrWhiteSpace(response.Uuid))
                    {  
                        // At least for now, only units with valid URN and UUID are considered valid.
                        if (!string.IsNullOrWhiteSpace(response.Uuid))
                        {
                            contactState = UnitDiscoveryState.FoundValidUnit;
                            Log.DebugFormat("{0}{1}[Monitoring]{1}{2}{1}Initial contact with unknown unit at {3} succeeded", Log.GetCallSite(nameof(TryAddUnitWithOutcomeAsync)), Log.Separator, response.Uuid, uri.Primary.Host);
                            // The unit just answered, so it enters as present; capabilities,
                            // hardware address and name start empty and are filled in from its
                            // first monitoring context.
                            await AddThisUnitAsync(unitTypeUrn, response.Uuid, true, uri, string.Empty, UnitCapabilities.Unknown, string.Empty, AddUnitLabel.FromAddUnit, cancelToken).ConfigureAwait(false);
                        }
                    }
                    else
                        Log.WarnFormat("{0}{1}[Monitoring]: initial contact with unknown unit at {2} succeeded but no UUID was retrieved - unit not added", Log.GetCallSite(nameof(TryAddUnitWithOutcomeAsync)), Log.Separator, uri.Primary.Host);
                }
                else
                {
                    // Any ping exception, such as an unresolvable host, is swallowed and leaves
                    // NoUnitFound. The ping waits at most one second and does not use cancelToken.
                    try
                    {
                        using (Ping ping = new Ping())
                        {
                            PingReply reply = await ping.SendPingAsync(uri.Primary.Host, 1000).ConfigureAwait(false); // Timeout 1000 ms
                            if (reply.Status == IPStatus.Success)
                                contactState = UnitDiscoveryState.FoundIncompatibleUnit;
                            else
                                Log.DebugFormat("{0}{1}[Monitoring]: initial contact with unknown unit at {2} failed.", Log.GetCallSite(nameof(TryAddUnitWithOutcomeAsync)), Log.Separator, uri.Primary.Host);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return contactState;
        }

        /// <summary>
        /// Stops monitoring through the presence monitor before touching the map, then drops the
        /// snapshot. Recording and the UnitRemoved report happen only if a snapshot was found, so
        /// removing an unknown UUID only calls the presence monitor. The UUID is not added to the
        /// filter, so a later discovery event can add the unit back.
        /// </summary>
        public async Task RemoveUnitAsync(string uuid, CancellationToken cancelToken)
        {
            if (isSuspended)
            {
                string message = "Unit monitoring is suspended - unit removal isn't allowed";
                throw new InvalidOperationException(message);
            }
            if (recordingReader != null)
            {
                string message = "Monitoring playback is enabled - unit removal isn't allowed";
                throw new InvalidOperationException(message);
            }
            Log.DebugFormat("{0}{1}[Monitoring]{1}{2}{1}Removing unit...", Log.GetCallSite(nameof(RemoveUnitAsync)), Log.Separator, uuid);
            await contextAndPresenceMonitor.RemoveUnitAsync(uuid).ConfigureAwait(false);
            EditableUnitSnapshot existingSnapshot = null;
            lock (snapshotsByUuidSyncLock)
            {
                if (snapshotsByUuid.TryGetValue(uuid, out existingSnapshot))
                {
                    Log.DebugFormat("{0}{1}[Monitoring]{1}{2}{1}Unit removed from snapshot collection", Log.GetCallSite(nameof(RemoveUnitAsync)), Log.Separator, uuid);
                    snapshotsByUuid.Remove(uuid);
                }
            }
            Log.DebugFormat("{0}{1}[Monitoring]{1}{2}{1}Unit removed.", Log.GetCallSite(nameof(RemoveUnitAsync)), Log.Separator, uuid);
            if (existingSnapshot != null)
            {
                await RecordRemovalIfActive(uuid).ConfigureAwait(false);
                await ReportProgressAsync(existingSnapshot, UnitSnapshotProgressType.UnitRemoved).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Throws on macOS and Linux. Elsewhere copies the persisted fields of every live snapshot,
        /// holding the map lock and then each snapshot's lock, which it waits for without a
        /// timeout. Excluded units are not part of the result, and the fields copied are the ones
        /// AddKnownUnitsAsync reads back.
        /// </summary>
        public KnownUnit[] GetKnownUnitsFromSnapshots()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                throw new PlatformNotSupportedException("Known units are only supported on Windows");
            KnownUnit[] knownUnits = null;
            lock (snapshotsByUuidSyncLock)
            {
                knownUnits = new KnownUnit[snapshotsByUuid.Count];
                int i = 0;
                foreach (EditableUnitSnapshot snapshot in this.snapshotsByUuid.Values)
                {
                    snapshot.Lock(CancellationToken.None);
                    try
                    {
                        knownUnits[i] = new KnownUnit
                        {
                            LatestUrn = snapshot.Urn,
                            Uuid = snapshot.Uuid,
                            LastKnownUnitUri = snapshot.Uri,
                            PhysicalAddress = snapshot.PhysicalAddress,
                            Capabilities = snapshot.Capabilities,
                            LastKnownFriendlyName = snapshot.LastKnownFriendlyName
                        };
                    }
                    finally
                    {
                        snapshot.Unlock();
                    }
                    i++;
                }
            }
            return knownUnits;
        }

        /// <summary>
        /// Gives the whole batch one 60-second token source, disposed once the awaited batch
        /// finishes.
        /// </summary>
        public async Task AddKnownUnitsAsync(IEnumerable<KnownUnit> knownUnits)
        {
            if (Environment.OSVersion.Platform == PlatformID.MacOSX || Environment.OSVersion.Platform == PlatformID.Unix)
                throw new NotSupportedException("Known units are only supported on Windows");
            using (var cancelToken = new CancellationTokenSource(TimeSpan.FromSeconds(60)))
                await AddKnownUnitsAsync(knownUnits, cancelToken.Token).ConfigureAwait(false);
        }

        /// <summary>
        /// Blocks until DisposeAsync completes; as with any Task.Wait, exceptions arrive wrapped in
        /// an AggregateException.
        /// </summary>
        public void Dispose()
        {
            DisposeAsync().Wait();
        }

        /// <summary>
        /// Order matters. Live monitoring is suspended first so the presence monitor stops each
        /// unit (not during playback); the sink is cleared so later reports go nowhere; the
        /// presence monitor is disposed; then both tokens are canceled and the monitor thread
        /// joined. The address queue is completed before its thread is joined, so a DequeueAsync
        /// still waiting also ends, and only then are the queues set to null.
        /// </summary>
        public async Task DisposeAsync()
        {
            if (recordingReader == null)
                await SuspendMonitoringAsync(CancellationToken.None).ConfigureAwait(false);
            externalSnapshotProgress = null;
            if (contextAndPresenceMonitor != null)
                contextAndPresenceMonitor.Dispose();
            if (monitoringCancelSource?.IsCancellationRequested == false)
                monitoringCancelSource?.Cancel();
            if (playbackCancelSource?.IsCancellationRequested == false)
                playbackCancelSource?.Cancel();
            // The monitor loop notices cancellation promptly, because its Task.Delay observes the
            // same token.
            monitoringQueueThread.Join();
            physicalAddressResolvingProgressQueue?.CompleteAdding();
            physicalAddressQueueThread.Join();
            // Nulled only after the thread has exited; ReportProgressAsync reads this field into a
            // local and skips a null queue.
            physicalAddressResolvingProgressQueue = null;
            monitoringProgressQueue = null;
            monitoringCancelSource?.Dispose();
            monitoringCancelSource = null;
            playbackCancelSource?.Dispose();
            playbackCancelSource = null;
        }

        /// <summary>
        /// No-op if already suspended or in playback. Copies the UUIDs under the lock, stops their
        /// monitoring concurrently outside it, then marks every snapshot absent with unknown
        /// responsiveness under its own lock. No progress is reported for these changes, and
        /// snapshots stay in the map so ResumeMonitoringAsync can restart them. isSuspended is set
        /// only after every stop completes.
        /// </summary>
        internal async Task SuspendMonitoringAsync(CancellationToken cancelToken)
        {
            if (isSuspended || recordingReader != null)
                return;
            Log.Debug("Suspending monitoring...");
            string[] monitoredUuids;
            lock (snapshotsByUuidSyncLock)
            {
                monitoredUuids = new string[snapshotsByUuid.Keys.Count];
                snapshotsByUuid.Keys.CopyTo(monitoredUuids, 0);
            }
            List<Task> tasks = new List<Task>();
            foreach (string uuid in monitoredUuids)
                tasks.Add(contextAndPresenceMonitor.RemoveUnitAsync(uuid));
            await Task.WhenAll(tasks).ConfigureAwait(false);
            lock (snapshotsByUuidSyncLock)
            {
                foreach (EditableUnitSnapshot snapshot in snapshotsByUuid.Values)
                {
                    snapshot.Lock(CancellationToken.None);
                    try
                    {
                        snapshot.IsPresent = false;
                        snapshot.Responsiveness = UnitResponsiveness.Unknown;
                    }
                    finally
                    {
                        snapshot.Unlock();
                    }
                }
            }
            Log.Debug("Monitoring suspended");
            isSuspended = true;
        }

        /// <summary>
        /// No-op unless suspended and not in playback. Restarts monitoring for every snapshot with
        /// its stored UUID, URI and URN; presence and responsiveness keep the values suspension set
        /// until monitoring updates arrive.
        /// </summary>
        internal async Task ResumeMonitoringAsync(CancellationToken cancelToken)
        {
            if (!isSuspended || recordingReader != null)
                return;
            Log.Debug("Resuming monitoring...");
            List<EditableUnitSnapshot> snapshots;
            lock (snapshotsByUuidSyncLock)
            {
                snapshots = new List<EditableUnitSnapshot>(snapshotsByUuid.Values);
            }
            List<Task> tasks = new List<Task>();
            foreach (EditableUnitSnapshot snapshot in snapshots)
                tasks.Add(contextAndPresenceMonitor.AddUnitAsync(snapshot.Uuid, snapshot.Uri, snapshot.Urn));
            await Task.WhenAll(tasks).ConfigureAwait(false);
            Log.Debug("Monitoring resumed");
            isSuspended = false;
        }

        /// <summary>
        /// For each present unit, copies URN, UUID and URI under the snapshot lock and starts a
        /// privileges query after unlocking; absent units have their privileges cleared without a
        /// progress report. The query is not forced, so a report follows only if the privileges it
        /// returns differ from the stored ones.
        /// </summary>
        internal void UpdateUserRoleForAllUnits()
        {
            List<EditableUnitSnapshot> snapshots;
            lock (snapshotsByUuidSyncLock)
            {
                snapshots = new List<EditableUnitSnapshot>(snapshotsByUuid.Values);
            }
            foreach (EditableUnitSnapshot snapshot in snapshots)
            {
                bool isPresent = false;
                string urn = string.Empty;
                string uuid = string.Empty;
                UnitUri uri = null;
                snapshot.Lock(CancellationToken.None);
                try
                {
                    if (snapshot.IsPresent)
                    {
                        isPresent = true;
                        urn = snapshot.Urn;
                        uuid = snapshot.Uuid;
                        uri = snapshot.Uri;
                    }
                    else
                        snapshot.UserPrivileges = null;
                }
                finally
                {
                    snapshot.Unlock();
                }
                if (isPresent)
                    UpdateUserRole(urn, uuid, uri, false);
            }
        }

        /// <summary>
        /// Wraps the supplied context as a Responsive progress item and runs it through the same
        /// merge as monitoring updates, but reports UnitSettingsApplied. Returns the snapshot, or
        /// null when the UUID is not live.
        /// </summary>
        internal async Task<EditableUnitSnapshot> NotifySettingsAppliedAsync(string uuid, UnitUri uri, object context)
        {
            SV2Client.Internal.MonitoringProgressInfo monitoringProgressInfo = new SV2Client.Internal.MonitoringProgressInfo(uuid, null, uri, UnitResponsiveness.Responsive, context);
            return await UpdateAndReportProgressAsync(monitoringProgressInfo, UnitSnapshotProgressType.UnitSettingsApplied).ConfigureAwait(false);
        }

        /// <summary>
        /// Accepts only text that parses completely as hexadecimal into a nonzero 64-bit value.
        /// "A1B2C3D4E5F6" passes; "000000000000" fails because it is zero; "A1-B2-C3-D4-E5-F6"
        /// fails since dashes are not hex digits, and more than 16 digits overflow and fail.
        /// </summary>
        static bool IsValidPhysicalAddress(string physicalAddress)
        {
            if (string.IsNullOrWhiteSpace(physicalAddress))
                return false;
            ulong addressValue = 0;
            if (!ulong.TryParse(physicalAddress, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out addressValue))
                return false;
            return addressValue != 0;
        }

        /// <summary>
        /// Same suspend and playback guards as a manual add. Entries whose URN is not in
        /// SupportedURNs are skipped silently; the rest are added concurrently as not present with
        /// label FromRestore, keeping their stored hardware address, capabilities and name.
        /// </summary>
        async Task AddKnownUnitsAsync(IEnumerable<KnownUnit> knownUnits, CancellationToken cancelToken)
        {
            if (isSuspended)
            {
                string message = "Unit monitoring is suspended - adding units from known list isn't allowed";
                throw new InvalidOperationException(message);
            }
            if (recordingReader != null)
            {
                string message = "Monitoring playback is enabled - adding units from known list isn't allowed";
                throw new InvalidOperationException(message);
            }
            List<Task> addTasks = new List<Task>();
            Log.Debug("[Monitoring]: begin adding known units");
            foreach (KnownUnit currentUnit in knownUnits)
            {
                if (UnitURN.SupportedURNs.Contains(currentUnit.LatestUrn))
                    addTasks.Add(AddThisUnitAsync(currentUnit.LatestUrn, currentUnit.Uuid, false, currentUnit.LastKnownUnitUri, currentUnit.PhysicalAddress, currentUnit.Capabilities, currentUnit.LastKnownFriendlyName, AddUnitLabel.FromRestore, cancelToken));
            }
            await Task.WhenAll(addTasks).ConfigureAwait(false);
            Log.Debug("[Monitoring]{0}adding known units completed", Log.Separator);
        }

        /// <summary>
        /// Common add path for manual adds, discovery, known units and un-excluded units. Picks the
        /// URI to monitor, diverts filtered units to the excluded map, and otherwise creates a
        /// snapshot or, for any label but FromDiscovery, retargets an existing snapshot whose URI
        /// differs. Monitoring is started for every unit that isn't filtered, even when the
        /// snapshot was left as it was. UnitAdded is reported only for a new snapshot; a retargeted
        /// one gets no report here. Returns true when a snapshot was created or its URI changed.
        /// </summary>
        async Task<bool> AddThisUnitAsync(string urn, string uuid, bool isPresent, UnitUri lastKnownOrPresentUri, string physicalAddress, UnitCapabilities capability, string lastKnowFriendlyName, AddUnitLabel addUnitLabel, CancellationToken cancelToken)
        {
            // Workaround for units that doesn't return secure web service URI, we'll start by
            // querying for secure URI.
            UnitUri webServiceUri = lastKnownOrPresentUri.WithScheme("https");
            // Units with URN ZenreRaEn keep the caller's scheme; every other URN is monitored over
            // https.
            if (urn == UnitURN.ZenreRaEn)
                webServiceUri = lastKnownOrPresentUri;

            // Check if unit must be excluded due to filter
            if (IsExcluded(uuid, lastKnownOrPresentUri.Primary.Host))
            {
                // Add unit to the excluded unit collection and update its properties
                lock (excludedSnapshotsByUuidSyncLock)
                {
                    EditableUnitSnapshot excludedUnit;
                    // An already excluded unit only has its URI replaced, with the caller's URI
                    // rather than the https form, and keeps its other stored fields; a new
                    // excluded snapshot stores the https form.
                    if (excludedSnapshotsByUuid.TryGetValue(uuid, out excludedUnit))
                        excludedUnit.Uri = lastKnownOrPresentUri;
                    else
                    {
                        EditableUnitSnapshot excludedSnapshot = new EditableUnitSnapshot(urn, uuid, isPresent, webServiceUri, UnitResponsiveness.Unknown, null, capability, null, null, physicalAddress, lastKnowFriendlyName);
                        this.excludedSnapshotsByUuid.Add(uuid, excludedSnapshot);
                    }
                }
                // Filtered units are not monitored and produce no report.
                return false;
            }

            bool unitAddedOrUpdated = false;
            bool abortOldMonitoring = false;
            UnitUri oldUri = null;
            // Unit is not to be exclude, check if unit exists in snapshot collection
            EditableUnitSnapshot newSnapshot = null;
            lock (snapshotsByUuidSyncLock)
            {
                EditableUnitSnapshot existingSnapshot;
                if (snapshotsByUuid.TryGetValue(uuid, out existingSnapshot))
                {
                    existingSnapshot.Lock(CancellationToken.None);
                    try
                    {
                        // Discovery never changes an existing snapshot, so a repeated discovery
                        // event for a known UUID, even one seen at an address other than the URI
                        // rebuilt from its context, leaves it as it is. Other labels retarget it
                        // when the URI differs.
                        if (addUnitLabel != AddUnitLabel.FromDiscovery)
                        {
                            if (existingSnapshot.Uri != webServiceUri)
                            {
                                abortOldMonitoring = true;
                                // A unit already present keeps its presence and responsiveness; an
                                // absent one takes the caller's isPresent and an unknown
                                // responsiveness.
                                if (!existingSnapshot.IsPresent)
                                {
                                    existingSnapshot.IsPresent = isPresent;
                                    existingSnapshot.Responsiveness = UnitResponsiveness.Unknown;
                                }
                                oldUri = existingSnapshot.Uri;
                                existingSnapshot.Uri = webServiceUri;
                                unitAddedOrUpdated = true;
                            }
                        }
                    }
                    finally
                    {
                        existingSnapshot.Unlock();
                    }
                }
                else
                {
                    newSnapshot = new EditableUnitSnapshot(urn, uuid, isPresent, webServiceUri, UnitResponsiveness.Unknown, null, capability, null, null, physicalAddress, lastKnowFriendlyName);
                    snapshotsByUuid.Add(uuid, newSnapshot);
                    unitAddedOrUpdated = true;
                }
            }

            // Abort previous monitoring (if required)
            if (abortOldMonitoring)
            {
                Log.DebugFormat("{0}{1}[Monitoring]{1}{2}{1}Stopping previous monitoring at {3}", Log.GetCallSite(nameof(AddThisUnitAsync)), Log.Separator, uuid, oldUri);
                // The old URI's monitoring is stopped before AddUnitAsync registers the new URI
                // for the same UUID.
                await contextAndPresenceMonitor.RemoveUnitAsync(uuid).ConfigureAwait(false);
                Log.DebugFormat("{0}{1}[Monitoring]{1}{2}{1}Existing monitoring at {3}, was stopped", Log.GetCallSite(nameof(AddThisUnitAsync)), Log.Separator, uuid, oldUri);
            }

            // Register unit (this will spawn an async operation that will push updates to queue)
            Log.DebugFormat("{0}{1}[Monitoring]{1}{2}{1}Begin monitoring unit at {3}", Log.GetCallSite(nameof(AddThisUnitAsync)), Log.Separator, uuid, webServiceUri);
            // Reached on every non-filtered path, including a repeated discovery event that
            // changed nothing.
            await contextAndPresenceMonitor.AddUnitAsync(uuid, webServiceUri, urn).ConfigureAwait(false);
            Log.DebugFormat("{0}{1}[Monitoring]{1}{2}{1}Monitoring unit in progress", Log.GetCallSite(nameof(AddThisUnitAsync)), Log.Separator, uuid);

            // Recording, and the UnitAdded report that also queues the snapshot for
            // hardware-address resolution, happen only for a snapshot created by this call.
            if (newSnapshot != null)
            {
                await RecordDiscoveryIfActive(urn, uuid, isPresent, webServiceUri).ConfigureAwait(false);
                await ReportProgressAsync(newSnapshot, UnitSnapshotProgressType.UnitAdded).ConfigureAwait(false);
            }
            return unitAddedOrUpdated;
        }

        /// <summary>
        /// Ignores discovery during playback; otherwise adds the unit as present with label
        /// FromDiscovery. Being an async void handler, nothing awaits the add, so the event
        /// dispatch returns before it finishes.
        /// </summary>
        async void DiscoveryProgressChangedHandler(object sender, UnitDiscoveryEntry e)
        {
            if (recordingReader != null)
                return;
            if (ArtificialUnitCountLimit > 0 && ++detectedUnitCount > ArtificialUnitCountLimit)
                return;
            Log.DebugFormat("{0}{1}[Monitoring]{1}{2}{1}Unit detected at {3}", Log.GetCallSite(nameof(DiscoveryProgressChangedHandler)), Log.Separator, e.Uuid, e.Uri.Primary.Host);
            await AddThisUnitAsync(e.UnitTypeUrn, e.Uuid, true, e.Uri, string.Empty, UnitCapabilities.Unknown, string.Empty, AddUnitLabel.FromDiscovery, CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts a named background thread running an AsyncContext loop, so every await resumes on
        /// that thread. For each dequeued snapshot whose stored hardware address is not valid and
        /// whose URN is supported, it takes the address of the first Ethernet interface in an SV2
        /// context that is Up and has an address neither blank nor all zeros, and otherwise asks
        /// GetMACAddressAsync with the IP host. The loop ends on cancellation, which is not logged,
        /// or on any other exception, which is logged and stops resolution for later units.
        /// </summary>
        Thread StartResolvePhysicalAddressThread(CancellationToken cancelToken)
        {
            Thread thread = new Thread(() => AsyncContext.Run(async () =>
            {
                string physicalAddress = string.Empty;
                string ipAddress = string.Empty;
                string name = string.Empty;
                string urn = string.Empty;
                object context;
                try
                {
                    while (true)
                    {
                        cancelToken.ThrowIfCancellationRequested();
                        var snapshot = await this.physicalAddressResolvingProgressQueue.DequeueAsync(cancelToken).ConfigureAwait(false);
                        await snapshot.LockAsync(cancelToken).ConfigureAwait(false);
                        try
                        {
                            // Fields are copied under the snapshot lock and the lock released
                            // before the possibly slow lookup, so the monitor thread can keep
                            // updating the snapshot meanwhile.
                            physicalAddress = snapshot.PhysicalAddress;
                            ipAddress = snapshot.Uri.Primary.Host;
                            name = snapshot.Uuid;
                            urn = snapshot.Urn;
                            context = snapshot.Context;
                        }
                        finally
                        {
                            snapshot.Unlock();
                        }
                        if (!IsValidPhysicalAddress(physicalAddress) && UnitURN.SupportedURNs.Contains(snapshot.Urn))
                        {
                            if (context is SV2.Types.Context sv2Context)
                            {
                                // Removing every '0' and testing for blank rejects an address made
                                // only of zeros, such as "000000000000"; the interface's
                                // OperationalStatus must also be Up.
                                if (sv2Context.Info.EthernetInterface1 != null && sv2Context.Info.EthernetInterface1.OperationalStatus == SV2.Types.OperationalStatus.Up && !string.IsNullOrWhiteSpace(sv2Context.Info.EthernetInterface1.PhysicalAddress) && !string.IsNullOrWhiteSpace(sv2Context.Info.EthernetInterface1.PhysicalAddress.Replace("0", string.Empty)))
                                    physicalAddress = sv2Context.Info.EthernetInterface1.PhysicalAddress;
                                else if (sv2Context.Info.EthernetInterface2 != null && sv2Context.Info.EthernetInterface2.OperationalStatus == SV2.Types.OperationalStatus.Up && !string.IsNullOrWhiteSpace(sv2Context.Info.EthernetInterface2.PhysicalAddress) && !string.IsNullOrWhiteSpace(sv2Context.Info.EthernetInterface2.PhysicalAddress.Replace("0", string.Empty)))
                                    physicalAddress = sv2Context.Info.EthernetInterface2.PhysicalAddress;
                                else
                                    physicalAddress = await UnitPhysicalAddress.GetMACAddressAsync(ipAddress, cancelToken).ConfigureAwait(false);
                            }
                            else
                                physicalAddress = await UnitPhysicalAddress.GetMACAddressAsync(ipAddress, cancelToken).ConfigureAwait(false);
                            // Checked again under the lock because monitoring may have stored a
                            // valid address while the lookup ran; that one is kept, and an invalid
                            // lookup result is never stored.
                            await snapshot.LockAsync(cancelToken).ConfigureAwait(false);
                            try
                            {
                                if (!IsValidPhysicalAddress(snapshot.PhysicalAddress) && IsValidPhysicalAddress(physicalAddress))
                                    snapshot.PhysicalAddress = physicalAddress;
                            }
                            finally
                            {
                                snapshot.Unlock();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    if (e is not OperationCanceledException && e is not TaskCanceledException)
                        Log.Error(e);
                }
            }));
            thread.Name = "RslvPhysAdrThrd";
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Starts a named background thread with an AsyncContext loop that keeps exactly one
        /// MonitorAsync in flight: it dequeues one item, records it if recording, and merges and
        /// reports it as UnitChanged. A new MonitorAsync starts only after the previous one
        /// completes, so items are merged strictly in queue order. A faulted MonitorAsync is
        /// replaced like a finished one and its exception is neither rethrown nor logged.
        /// </summary>
        Thread StartMonitorUnitsThread(CancellationToken cancelToken)
        {
            async Task MonitorAsync()
            {
                var progressInfo = await monitoringProgressQueue.DequeueAsync(cancelToken).ConfigureAwait(false);
                await RecordProgressIfActive(progressInfo).ConfigureAwait(false);
                await UpdateAndReportProgressAsync(progressInfo, UnitSnapshotProgressType.UnitChanged).ConfigureAwait(false);
            }

            Thread thread = new Thread(() => AsyncContext.Run(async () =>
            {
                Task monitoringTask = null;
                try
                {
                    while (true)
                    {
                        if (monitoringTask == null || monitoringTask.IsCompleted)
                        {
                            monitoringTask?.Dispose();
                            monitoringTask = MonitorAsync();
                        }
                        // Wakes at least once a second to check cancellation; the delay observes
                        // the token, so cancel wakes it at once and ThrowIfCancellationRequested
                        // then ends the loop without logging.
                        await Task.WhenAny(monitoringTask, Task.Delay(1000, cancelToken)).ConfigureAwait(false);
                        cancelToken.ThrowIfCancellationRequested();
                    }
                }
                catch (Exception e)
                {
                    if (e is not OperationCanceledException && e is not TaskCanceledException)
                        Log.Error(e);
                }
            }));
            thread.Name = "MonitorUnitThrd";
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Removes null modules in place, walking backwards so RemoveAt does not shift entries not
        /// yet visited: [A, null, B, null] becomes [A, B]. A null pipeline or module list is left
        /// alone.
        /// </summary>
        static void SanitizePipeline(SV2.Types.PipelineBase pipeline)
        {
            var moduleList = pipeline?.Modules;
            if (moduleList != null)
            {
                for (int index = moduleList.Count - 1; index >= 0; index--)
                {
                    if (moduleList[index] == null)
                        moduleList.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Rebuilds the snapshot's URI list in the order below: the hostname made of the friendly
        /// name and the interface's DNS domain if it is valid and resolves, then the IPv4 address,
        /// then one IPv6 address, preferring one that isn't link-local. The first candidate becomes
        /// the new primary URI and the rest are added as alternates; with no candidate the URI is
        /// left unchanged. Callers hold the snapshot lock.
        /// </summary>
        void UpdateSnapshotUri(EditableUnitSnapshot snapshot, SV2.Types.EthernetInterface ethernetInterface1, SV2.Types.EthernetInterfaceInformation interface1Info, string friendlyName)
        {
            var hostsToValidate = new List<Uri>();

            // REQUIRED ordering of URI definitions: Hostnames, IPV4, then IPV6.
            // This ensures the default URI used by the monitor engine is the only hostname when it's available.

            // Hostname
            string unitDomainSuffix = ethernetInterface1?.DnsDomain;
            // String concatenation treats a null domain as empty, so friendly name "unit7" with no
            // domain gives "unit7.", which IsHostValid then judges.
            var hostname = friendlyName + "." + unitDomainSuffix;
            if (Utilities.Internal.Shared.DnsHostLookupHelper.IsHostValid(hostname))
            {
                if (Utilities.Internal.Shared.DnsHostLookupHelper.TryGetHostAddresses(hostname, out _))
                {
                    if (Uri.TryCreate("https://" + hostname + "/", UriKind.RelativeOrAbsolute, out var hostnameUri))
                        hostsToValidate.Add(hostnameUri);
                }
            }

            // IPV4
            var ipv4Address = ethernetInterface1?.Ipv4Address;
            if (!string.IsNullOrWhiteSpace(ipv4Address))
            {
                if (Uri.TryCreate("https://" + ipv4Address + "/", UriKind.RelativeOrAbsolute, out var ipUri))
                    hostsToValidate.Add(ipUri);
            }

            // IPV6
            if (interface1Info != null)
            {
                // List.Find returns null when nothing matches, which the blank check below
                // catches; the address list itself must not be null here. IPv6 literals go inside
                // brackets as URI syntax requires.
                var chosenIpjv6Address = interface1Info.Ipv6Addresses.Find(x => !Utilities.Internal.Shared.IPAddressStringHelper.IsIPv6LinkLocalAddress(x));
                if (string.IsNullOrWhiteSpace(chosenIpjv6Address))
                    chosenIpjv6Address = interface1Info.Ipv6Addresses.Find(x => Utilities.Internal.Shared.IPAddressStringHelper.IsIPv6LinkLocalAddress(x));
                if (!string.IsNullOrWhiteSpace(chosenIpjv6Address))
                {
                    if (Uri.TryCreate("https://[" + chosenIpjv6Address + "]/", UriKind.RelativeOrAbsolute, out var ipUri))
                        hostsToValidate.Add(ipUri);
                }
            }

            // Update and add any missing URIs
            if (hostsToValidate.Count > 0)
            {
                // A fresh UnitUri replaces the old one on every call, so alternates from an
                // earlier call are dropped and only the current candidates remain.
                snapshot.Uri = new UnitUri(hostsToValidate[0]);
                for (int i = 1; i < hostsToValidate.Count; i++)
                    snapshot.Uri.AddUri(hostsToValidate[i]);
            }
        }

        /// <summary>
        /// Merges one progress item into the live snapshot for its UUID under the snapshot's lock,
        /// then reports progressType after unlocking, even if nothing changed. An item for a UUID
        /// not in the live map, such as a removed or excluded unit, is logged and dropped and null
        /// is returned. The context merge depends on the pair of stored and incoming context types.
        /// The item's URI is copied only when the snapshot had no URI and neither the SV2 nor the
        /// decoder branch rebuilt one.
        /// </summary>
        async Task<EditableUnitSnapshot> UpdateAndReportProgressAsync(SV2Client.Internal.MonitoringProgressInfo monitoringProgressInfo, UnitSnapshotProgressType progressType)
        {
            EditableUnitSnapshot snapshot = null;
            lock (snapshotsByUuidSyncLock)
            {
                snapshotsByUuid.TryGetValue(monitoringProgressInfo.Uuid, out snapshot);
            }
            if (snapshot != null)
            {   
                // Waits for the snapshot lock without a token or timeout.
                await snapshot.LockAsync().ConfigureAwait(false);
                try
                {
                    if (monitoringProgressInfo.IsPresentOnNetwork.HasValue)
                    {
                        if (snapshot.IsPresent && !monitoringProgressInfo.IsPresentOnNetwork.Value)    // If unit was present and is no longer
                        {
                            snapshot.Responsiveness = UnitResponsiveness.Unknown;
                            snapshot.UserPrivileges = null;
                        }
                        snapshot.IsPresent = monitoringProgressInfo.IsPresentOnNetwork.Value;
                    }

                    bool forceUserRoleUpdate = false;
                    // Responsiveness from an item is ignored while the unit is absent.
                    if (monitoringProgressInfo.Responsiveness.HasValue && snapshot.IsPresent)
                    {
                        // If responsiveness used to be unresponsive and now it's responsive, try to update user roles even if it seems already updated in the past.
                        forceUserRoleUpdate = (snapshot.Responsiveness == UnitResponsiveness.SlowToRespond || snapshot.Responsiveness == UnitResponsiveness.Unknown) && (monitoringProgressInfo.Responsiveness.Value == UnitResponsiveness.Responsive);
                        snapshot.Responsiveness = monitoringProgressInfo.Responsiveness.Value;
                    }
                    bool updateUri = snapshot.Uri == null;
                    if (monitoringProgressInfo.Context != null)
                    {
                        if (snapshot.Context != null)
                        {
                            // Merged only when the stored SV2 context already has General marks to
                            // compare; if it lacks them, no branch below acts on an SV2 item and
                            // its context is dropped.
                            if (monitoringProgressInfo.Context is SV2.Types.Context && (snapshot.Context as SV2.Types.Context)?.General != null)
                            {
                                var snapshotContext = (SV2.Types.Context)snapshot.Context;
                                var snapshotGeneral = snapshotContext.General;
                                var sv2Context = monitoringProgressInfo.Context as SV2.Types.Context;
                                // Check and update
                                var monitoringGeneral = sv2Context.General;
                                // Any BootMark difference, higher or lower, counts as a reboot;
                                // the other marks count only when they grow. With stored
                                // SettingsMark 4, an incoming 5 replaces Settings and an incoming
                                // 4 keeps them. A reboot replaces every section the item carries.
                                var bootMarkChanged = monitoringGeneral.BootMark != snapshotGeneral.BootMark;
                                var informationMarkChanged = monitoringGeneral.InfoMark > snapshotGeneral.InfoMark;
                                var settingsMarkChanged = monitoringGeneral.SettingsMark > snapshotGeneral.SettingsMark;
                                var dynamicSettingsMarkChanged = monitoringGeneral.DynamicSettingsMark > snapshotGeneral.DynamicSettingsMark;
                                var statisticsMarkChanged = monitoringGeneral.StatisticsMark > snapshotGeneral.StatisticsMark;
                                var generalMarkChanged = monitoringGeneral.GeneralMark > snapshotGeneral.GeneralMark;
                                var userAccountMarkChanged = monitoringGeneral.UserAccountMark > snapshotGeneral.UserAccountMark;
                                // General is always replaced, so the next item is compared with
                                // the newest marks.
                                snapshotContext.General = monitoringGeneral;
                                if ((bootMarkChanged || informationMarkChanged) && sv2Context.Info != null)
                                {
                                    snapshotContext.Info = sv2Context.Info;
                                    // A hardware address from the context only fills in an invalid
                                    // one; a valid stored address is never overwritten here.
                                    if (!IsValidPhysicalAddress(snapshot.PhysicalAddress) && IsValidPhysicalAddress(sv2Context.Info?.EthernetInterface1?.PhysicalAddress))
                                        snapshot.PhysicalAddress = sv2Context.Info.EthernetInterface1.PhysicalAddress;

                                }
                                if ((bootMarkChanged || settingsMarkChanged) && sv2Context.Settings != null)
                                {
                                    snapshotContext.Settings = sv2Context.Settings;
                                    // Null modules are stripped each time Settings are taken over.
                                    SanitizePipeline(snapshotContext?.Settings?.Pipeline);
                                    if (sv2Context.Settings.FriendlyName != snapshot.LastKnownFriendlyName)
                                        snapshot.LastKnownFriendlyName = sv2Context.Settings.FriendlyName;
                                }
                                if ((bootMarkChanged || dynamicSettingsMarkChanged) && sv2Context.DynamicSettings != null)
                                    snapshotContext.DynamicSettings = sv2Context.DynamicSettings;
                                if ((bootMarkChanged || statisticsMarkChanged) && sv2Context.Statistics != null)
                                    snapshotContext.Statistics = sv2Context.Statistics;
                                // Once Settings and Info are both known, the URI list is rebuilt
                                // from them on every SV2 item and the item's own URI is not used.
                                if (snapshotContext.Settings != null && snapshotContext.Info != null)
                                    UpdateSnapshotUri(snapshot, snapshotContext.Settings.EthernetInterface1, snapshotContext.Info.EthernetInterface1, snapshotContext.Settings.FriendlyName);
                                updateUri = false;
                                // While the unit is present, responsive and has no privileges, and
                                // SV2 credentials are set, every item retries the privileges
                                // query; UpdateUserRole's pending set keeps retries for one UUID
                                // from overlapping.
                                if (snapshot.IsPresent &&
                                    snapshot.Responsiveness == UnitResponsiveness.Responsive &&
                                    snapshot.UserPrivileges == null &&
                                    IoCContainer.Instance.Resolve<SV2Controller>().AreCredentialsSet)
                                {
                                    Log.Info($"User privileges not set on unit {monitoringProgressInfo.Uuid} at {monitoringProgressInfo.Uri}, will retry.");
                                    forceUserRoleUpdate = true;
                                }
                                // The report is forced on reboot or retry, so UnitUserTableChanged
                                // goes out even when the privileges come back unchanged.
                                if (bootMarkChanged || userAccountMarkChanged || forceUserRoleUpdate)
                                    UpdateUserRole(snapshot.Urn, monitoringProgressInfo.Uuid, monitoringProgressInfo.Uri, bootMarkChanged || forceUserRoleUpdate);
                                // Default settings are fetched again only after a reboot.
                                if (bootMarkChanged)
                                    UpdateDefaultSettings(snapshot.Urn, monitoringProgressInfo.Uuid, monitoringProgressInfo.Uri);
                            }
                            else if (monitoringProgressInfo.Context is SV2.Types.Decoder.Context && snapshot.Context is SV2.Types.Decoder.Context)
                            {
                                var sv2Context = monitoringProgressInfo.Context as SV2.Types.Decoder.Context;
                                var snapshotContext = snapshot.Context as SV2.Types.Decoder.Context;
                                // Check and update
                                var bootMarkChanged = SV2.Types.Decoder.Extensions.ContextExtensions.NeedUpdate(snapshotContext, sv2Context, "General.BootKey");
                                var userAccountMarkChanged = SV2.Types.Decoder.Extensions.ContextExtensions.NeedUpdate(snapshotContext, sv2Context, "General.UserAccountKey");
                                SV2.Types.Decoder.Extensions.ContextExtensions.UpdateFrom(snapshotContext, sv2Context); // Updating existing fields
                                if (snapshotContext.Settings != null && snapshotContext.Info != null)
                                {
                                    // Here the URI is rebuilt only when Settings and Info are both
                                    // present; otherwise updateUri keeps its earlier value.
                                    UpdateSnapshotUri(snapshot, snapshotContext.Settings.EthernetInterface, snapshotContext.Info.GenericInformation.EthernetInterface1, snapshotContext.Settings.FriendlyName);
                                    updateUri = false;
                                }
                                if (snapshot.IsPresent &&
                                    snapshot.Responsiveness == UnitResponsiveness.Responsive &&
                                    snapshot.UserPrivileges == null &&
                                    IoCContainer.Instance.Resolve<SV2DecController>().AreCredentialsSet)
                                {
                                    Log.Info($"User privileges not set on unit {monitoringProgressInfo.Uuid} at {monitoringProgressInfo.Uri}, will retry.");
                                    forceUserRoleUpdate = true;
                                }
                                if (bootMarkChanged || userAccountMarkChanged || forceUserRoleUpdate)
                                    UpdateUserRole(snapshot.Urn, monitoringProgressInfo.Uuid, monitoringProgressInfo.Uri, bootMarkChanged || forceUserRoleUpdate);
                                if (bootMarkChanged)
                                    UpdateDefaultSettings(snapshot.Urn, monitoringProgressInfo.Uuid, monitoringProgressInfo.Uri);
                            }
                            else if (monitoringProgressInfo.Context is Zenrera.Types.ContextXvUm && snapshot.Context is Zenrera.Types.ContextXvUm)
                            {
                                // Replaces the stored context wholesale and always sets
                                // capabilities to CanEncode. When the item's URI differs, or a
                                // retry was forced by the responsiveness change above, the URI is
                                // taken from the item and privileges queried. Responsiveness is
                                // read with .Value, so items of this type must carry one, and it
                                // is stored even while the unit is absent.
                                var xvProgressContext = monitoringProgressInfo.Context as Zenrera.Types.ContextXvUm;
                                var xvSnapshotContext = snapshot.Context as Zenrera.Types.ContextXvUm;
                                snapshot.Capabilities = UnitCapabilities.CanEncode;

                                snapshot.LastKnownFriendlyName = xvProgressContext?.DeviceInfo?.FriendlyName ?? "(Unknown)";
                                if (snapshot.Uri != monitoringProgressInfo.Uri || forceUserRoleUpdate)
                                {
                                    snapshot.Uri = monitoringProgressInfo.Uri;
                                    UpdateUserRole(snapshot.Urn, monitoringProgressInfo.Uuid, monitoringProgressInfo.Uri, forceUserRoleUpdate);
                                }
                                snapshot.Responsiveness = monitoringProgressInfo.Responsiveness.Value;
                                snapshot.Context = xvProgressContext;
                            }
                            else
                            {
                                // Reached for every other pairing of types, but acts only when
                                // both are ContextData and the stored one has General; any other
                                // mix, such as a stored SV2 context with an incoming ContextData,
                                // changes nothing. Mark rules match the SV2 branch, without
                                // dynamic settings, pipeline cleaning or URI rebuilding.
                                var garvevikProgressContext = monitoringProgressInfo.Context as Garvevik.Types.ContextData;
                                var garvevikSnapshotContext = snapshot.Context as Garvevik.Types.ContextData;
                                if (garvevikProgressContext != null && garvevikSnapshotContext != null && garvevikSnapshotContext.General != null)
                                {
                                    var snapshotGeneral = garvevikSnapshotContext.General;

                                    // Check and update
                                    var monitoringGeneral =garvevikProgressContext.General;
                                    var bootMarkChanged = monitoringGeneral.BootMark != snapshotGeneral.BootMark;
                                    var informationMarkChanged = monitoringGeneral.InfoMark > snapshotGeneral.InfoMark;
                                    var settingsMarkChanged = monitoringGeneral.SettingsMark > snapshotGeneral.SettingsMark;
                                    var statisticsMarkChanged = monitoringGeneral.StatisticsMark > snapshotGeneral.StatisticsMark;
                                    var generalMarkChanged = monitoringGeneral.GeneralMark > snapshotGeneral.GeneralMark;
                                    var userAccountMarkChanged = monitoringGeneral.UserAccountMark > snapshotGeneral.UserAccountMark;
                                    garvevikSnapshotContext.General = monitoringGeneral;
                                    if ((bootMarkChanged || informationMarkChanged) && garvevikProgressContext.Info != null)
                                    {
                                        garvevikSnapshotContext.Info = garvevikProgressContext.Info;
                                    }
                                    if ((bootMarkChanged || settingsMarkChanged) && garvevikProgressContext.Settings != null)
                                    {
                                        garvevikSnapshotContext.Settings = garvevikProgressContext.Settings;
                                        if (garvevikProgressContext.Settings.FriendlyName != snapshot.LastKnownFriendlyName)
                                            snapshot.LastKnownFriendlyName = garvevikProgressContext.Settings.FriendlyName;
                                    }
                                    if ((bootMarkChanged || statisticsMarkChanged) && garvevikProgressContext.Statistics != null)
                                        garvevikSnapshotContext.Statistics = garvevikProgressContext.Statistics;
                                    if (snapshot.IsPresent &&
                                        snapshot.Responsiveness == UnitResponsiveness.Responsive && 
                                        snapshot.UserPrivileges == null &&
                                        IoCContainer.Instance.Resolve<GarvevikController>().IsPasswordSet)
                                    {
                                        Log.Info($"User privileges not set on unit {monitoringProgressInfo.Uuid} at {monitoringProgressInfo.Uri}, will retry.");
                                        forceUserRoleUpdate = true;
                                    }
                                    if (bootMarkChanged || userAccountMarkChanged || forceUserRoleUpdate)
                                        UpdateUserRole(snapshot.Urn, monitoringProgressInfo.Uuid, monitoringProgressInfo.Uri, bootMarkChanged || forceUserRoleUpdate);
                                    if (bootMarkChanged)
                                        UpdateDefaultSettings(snapshot.Urn, monitoringProgressInfo.Uuid, monitoringProgressInfo.Uri);
                                }
                            }
                        }
                        else // No previous context
                        {
                            // First context for this unit: stored as is, pipelines cleaned for
                            // either SV2 type, privileges and default settings fetched, then name,
                            // hardware address and capabilities filled in. Capabilities are
                            // derived only while still Unknown, so values restored from a
                            // known-unit list are kept.
                            snapshot.Context = monitoringProgressInfo.Context;
                            SanitizePipeline((snapshot.Context as SV2.Types.Context)?.Settings?.Pipeline);
                            SanitizePipeline((snapshot.Context as SV2.Types.Decoder.Context)?.Settings?.Pipeline);
                            UpdateUserRole(snapshot.Urn, monitoringProgressInfo.Uuid, monitoringProgressInfo.Uri);
                            UpdateDefaultSettings(snapshot.Urn, monitoringProgressInfo.Uuid, monitoringProgressInfo.Uri);
                            if (monitoringProgressInfo.Context is SV2.Types.Context sv2ProgressContext)
                            {
                                string friendlyName = sv2ProgressContext.Settings?.FriendlyName;
                                var lanInfo1 = sv2ProgressContext.Info?.EthernetInterface1;
                                // A missing friendly name is stored as "(Unknown)".
                                snapshot.LastKnownFriendlyName = friendlyName ?? "(Unknown)";
                                if (!IsValidPhysicalAddress(snapshot.PhysicalAddress) && IsValidPhysicalAddress(lanInfo1?.PhysicalAddress))
                                    snapshot.PhysicalAddress = lanInfo1.PhysicalAddress;
                                if (snapshot.Capabilities == UnitCapabilities.Unknown)
                                {
                                    // A first SV2 context needs Info set, since it is read here
                                    // without a null check; any device type but Decoder counts as
                                    // an encoder.
                                    switch (sv2ProgressContext.Info.DeviceType)
                                    {
                                        case SV2.Types.DeviceType.Decoder:
                                            snapshot.Capabilities = UnitCapabilities.CanDecode;
                                            break;
                                        default:
                                            snapshot.Capabilities = UnitCapabilities.CanEncode;
                                            break;
                                    }
                                }
                            }
                            else if (monitoringProgressInfo.Context is SV2.Types.Decoder.Context sv2DecProgressContext)
                            {
                                string friendlyName = sv2DecProgressContext.Settings?.FriendlyName;
                                var lanInfo1 = sv2DecProgressContext.Info?.GenericInformation?.EthernetInterface1;
                                snapshot.LastKnownFriendlyName = friendlyName ?? "(Unknown)";
                                if (!IsValidPhysicalAddress(snapshot.PhysicalAddress) && IsValidPhysicalAddress(lanInfo1?.PhysicalAddress))
                                    snapshot.PhysicalAddress = lanInfo1.PhysicalAddress;
                                if (snapshot.Capabilities == UnitCapabilities.Unknown)
                                {
                                    switch (sv2DecProgressContext.Info.StaticInformation.DeviceType)
                                    {
                                        case SV2.Types.DeviceType.Decoder:
                                            snapshot.Capabilities = UnitCapabilities.CanDecode;
                                            break;
                                        default:
                                            snapshot.Capabilities = UnitCapabilities.CanEncode;
                                            break;
                                    }
                                }
                            }
                            else if (monitoringProgressInfo.Context is Garvevik.Types.ContextData garvevikProgressContext)
                            {
                                // A first ContextData needs Settings and Info set; a device type
                                // that is neither Decoder nor Encoder leaves capabilities Unknown.
                                snapshot.LastKnownFriendlyName = garvevikProgressContext.Settings.FriendlyName;
                                if (snapshot.Capabilities == UnitCapabilities.Unknown)
                                {
                                    switch (garvevikProgressContext.Info.DeviceType)
                                    {
                                        case Garvevik.Types.DeviceType.Decoder:
                                            snapshot.Capabilities = UnitCapabilities.CanDecode;
                                            break;
                                        case Garvevik.Types.DeviceType.Encoder:
                                            snapshot.Capabilities = UnitCapabilities.CanEncode;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    if (updateUri) // Should be in priority updated above based on status, if it's not supported we trust the user knowledge and use what he provided
                        snapshot.Uri = monitoringProgressInfo.Uri;
                }
                finally
                {
                    snapshot.Unlock();
                }
                await ReportProgressAsync(snapshot, progressType).ConfigureAwait(false);    
            }
            else // If unit is not present in snapshot collection abort!!
                Log.DebugFormat("{0}{1}[Monitoring]{1}{2}{1}Retrieving progress info from queue while unit is absent in the snapshot container", Log.GetCallSite(nameof(UpdateAndReportProgressAsync)), Log.Separator, monitoringProgressInfo.Uuid);
            return snapshot;
        }

        /// <summary>
        /// Fire and forget: returns at once and queries privileges on the thread pool through the
        /// controller for the URN, without cancellation. A UUID with a query in flight is skipped,
        /// so overlapping triggers fold into the running call; the finally block clears the mark
        /// even if the query throws. The result is stored only if the UUID is still live, and
        /// UnitUserTableChanged is reported when it differs by Equals or forceReport is set. An
        /// unknown URN logs an error and stores null privileges.
        /// </summary>
        void UpdateUserRole(string urn, string uuid, UnitUri uri, bool forceReport = false)
        {
            Task.Run(async () =>
            {
                UserPrivileges privileges = null;
                using (await uuidsPendingUserPrivilegesSyncLock.LockAsync().ConfigureAwait(false))
                {
                    if (!uuidsPendingUserPrivileges.Contains(uuid))
                    {
                        uuidsPendingUserPrivileges.Add(uuid);
                        Log.Debug($"Adding pending user privileges call for {uuid} at {uri?.Primary?.Host}.");
                    }
                    else
                    {
                        Log.Debug($"User privileges call is pending for {uuid} at {uri?.Primary?.Host}.");
                        return;
                    }
                }
                // A throwing controller skips the store and the report; the exception stays in the
                // discarded task and reaches no caller.
                try
                {
                    if (urn == UnitURN.Garvevik1)
                    {
                        GarvevikController controller = IoCContainer.Instance.Resolve<GarvevikController>();
                        privileges = await controller.GetUserPrivilegesAsync(uuid, uri, CancellationToken.None).ConfigureAwait(false);
                    }
                    else if (urn == UnitURN.SV2)
                    {
                        SV2Controller controller = IoCContainer.Instance.Resolve<SV2Controller>();
                        privileges = await controller.GetUserPrivilegesAsync(uuid, uri, CancellationToken.None).ConfigureAwait(false);
                    }
                    else if (urn == UnitURN.SV2Dec)
                    {
                        SV2DecController controller = IoCContainer.Instance.Resolve<SV2DecController>();
                        privileges = await controller.GetUserPrivilegesAsync(uuid, uri, CancellationToken.None).ConfigureAwait(false);
                    }
                    else if (urn == UnitURN.ZenreRaEn)
                    {
                        ZenreraController controller = IoCContainer.Instance.Resolve<ZenreraController>();
                        privileges = await controller.GetUserPrivilegesAsync(uuid, uri, CancellationToken.None).ConfigureAwait(false);
                    }
                    else
                        Log.Error("Unknown URN: " + urn);

                    EditableUnitSnapshot snapshot = null;
                    lock (snapshotsByUuidSyncLock)
                    {
                        snapshotsByUuid.TryGetValue(uuid, out snapshot);
                    }
                    if (snapshot != null)
                    {
                        bool hasChanged = false;
                        await snapshot.LockAsync().ConfigureAwait(false);
                        try
                        {
                            if (!object.Equals(snapshot.UserPrivileges, privileges))
                            {
                                snapshot.UserPrivileges = privileges;
                                hasChanged = true;
                            }
                        }
                        finally
                        {
                            snapshot.Unlock();
                        }
                        if (hasChanged || forceReport)
                            await ReportProgressAsync(snapshot, UnitSnapshotProgressType.UnitUserTableChanged).ConfigureAwait(false);
                    }
                }
                finally
                {
                    using (await uuidsPendingUserPrivilegesSyncLock.LockAsync().ConfigureAwait(false))
                    {
                        uuidsPendingUserPrivileges.Remove(uuid);
                        Log.Debug($"User privileges call for {uuid} at {uri?.Primary?.Host} is completed, pending call removed.");
                    }
                }
            });
        }

        /// <summary>
        /// Fire and forget like UpdateUserRole but with no pending-UUID guard, so fetches for one
        /// unit can overlap. Change is detected with != on object, a reference comparison, so any
        /// newly fetched object counts as changed and reports UnitChanged; for ZenreRaEn a new
        /// array is built each time, so every call reports. An unknown URN logs an error and stores
        /// nothing.
        /// </summary>
        void UpdateDefaultSettings(string urn, string uuid, UnitUri uri)
        {
            Task.Run(async () =>
            {
                object defaultSettings = null;
                if (urn == UnitURN.Garvevik1)
                {
                    GarvevikController controller = IoCContainer.Instance.Resolve<GarvevikController>();
                    defaultSettings = await controller.GetDefaultSettingsAsync(uuid, uri, CancellationToken.None).ConfigureAwait(false);
                }
                else if (urn == UnitURN.SV2)
                {
                    SV2Controller controller = IoCContainer.Instance.Resolve<SV2Controller>();
                    defaultSettings = await controller.GetDefaultSettingsAsync(uuid, uri, CancellationToken.None).ConfigureAwait(false);
                }
                else if (urn == UnitURN.SV2Dec)
                {
                    SV2DecController controller = IoCContainer.Instance.Resolve<SV2DecController>();
                    defaultSettings = await controller.GetDefaultSettingsAsync(uuid, uri, CancellationToken.None).ConfigureAwait(false);
                }
                else if (urn == UnitURN.ZenreRaEn)
                {
                    defaultSettings = new string[] { $"No default settings for Zenrera {uuid}" };
                }                
                else
                    Log.Error("Unknown URN: " + urn);

                if (defaultSettings != null)
                {
                    EditableUnitSnapshot snapshot = null;
                    lock (snapshotsByUuidSyncLock)
                    {
                        snapshotsByUuid.TryGetValue(uuid, out snapshot);
                    }
                    if (snapshot != null)
                    {
                        bool hasChanged = false;
                        await snapshot.LockAsync().ConfigureAwait(false);
                        try
                        {
                            if (snapshot.DefaultSettings != defaultSettings)
                            {
                                snapshot.DefaultSettings = defaultSettings;
                                hasChanged = true;
                            }
                        }
                        finally
                        {
                            snapshot.Unlock();
                        }
                        if (hasChanged)
                            await ReportProgressAsync(snapshot, UnitSnapshotProgressType.UnitChanged).ConfigureAwait(false);
                    }
                }
            });
        }

        /// <summary>
        /// Sends a view from AsUnitSnapshot to the external sink if one is registered; the
        /// null-conditional reads the field once, so a concurrent unregister cannot cause a null
        /// call. For UnitAdded the snapshot is also queued for hardware-address resolution.
        /// </summary>
        async Task ReportProgressAsync(EditableUnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            externalSnapshotProgress?.Report(new UnitProgressSnapshot(snapshot.AsUnitSnapshot(), progressType));
            if (progressType == UnitSnapshotProgressType.UnitAdded)
            {
                // Read into a local because DisposeAsync sets the field to null; EnqueueAsync on a
                // queue already completed by DisposeAsync throws InvalidOperationException, which
                // is swallowed.
                var queue = physicalAddressResolvingProgressQueue;
                if (queue != null)
                {
                    try
                    {
                        await queue.EnqueueAsync(snapshot).ConfigureAwait(false);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Refused during playback. A second start only logs and then replaces the writer. The
        /// writer stays owned by the caller and is never disposed here.
        /// </summary>
        public async Task StartRecordingAsync(TextWriter writer)
        {
            if (recordingReader != null)
            {
                string message = "Can't begin monitoring recording while playback is in progress";
                throw new InvalidOperationException(message);
            }
            using (await recordingAsyncLock.LockAsync().ConfigureAwait(false))
            {
                if (recordingWriter != null)
                {
                    string message = "Recording writer already specified";
                    Log.Error(message);
                }
                recordingWriter = writer;
            }
        }

        /// <summary>
        /// Refused during playback; only clears the field, so what was written stays in the
        /// caller's writer.
        /// </summary>
        public async Task StopRecordingAsync()
        {
            if (recordingReader != null)
            {
                string message = "Can't stop monitoring recording while playback is in progress";
                throw new InvalidOperationException(message);
            }
            using (await recordingAsyncLock.LockAsync().ConfigureAwait(false))
            {
                if (recordingWriter == null)
                {
                    string message = "Recording writer already set to null";
                    Log.Error(message);
                }
                recordingWriter = null;
            }
        }

        /// <summary>
        /// Refused while recording. The reader is installed atomically, and a second start while
        /// one is set is ignored. The reader field is never cleared afterwards, so manual adds,
        /// removals, suspend, resume and discovery stay disabled after playback ends or
        /// StopPlayback, for the rest of this instance.
        /// </summary>
        internal void StartPlayback(TextReader reader, bool reproducePlaybackTiming)
        {
            if (recordingWriter != null)
            {
                string message = "Can't start playback while recording is in progress";
                throw new InvalidOperationException(message);
            }
            if (Interlocked.CompareExchange(ref recordingReader, reader, null) != null)
                return; // A playback reader is already set

            this.isPlaybackTimingReproduced = reproducePlaybackTiming;
            this.playbackCancelSource = new CancellationTokenSource();
            // Not awaited: playback runs in the background, and its exceptions reach no caller.
            Task backgroundTask = PlaybackRecordedMonitoringAsync(reader, playbackCancelSource.Token);
        }

        /// <summary>
        /// Refused while recording. Cancels the token that the playback loop races against each
        /// read, then disposes the source.
        /// </summary>
        internal void StopPlayback()
        {
            if (recordingWriter != null)
            {
                string message = "Can't stop playback while recording is in progress";
                throw new InvalidOperationException(message);
            }
            if (playbackCancelSource != null)
            {
                playbackCancelSource.Cancel();
                playbackCancelSource.Dispose();
                playbackCancelSource = null;
            }
        }

        /// <summary>
        /// Writes one JSON object per line stamped with the local time; playback reads the same
        /// one-record-per-line format back.
        /// </summary>
        async Task RecordDiscoveryIfActive(string urn, string uuid, bool isPresent, UnitUri uri)
        {
            using (await recordingAsyncLock.LockAsync().ConfigureAwait(false))
            {
                if (recordingWriter != null)
                {
                    SV2Client.Internal.MonitoringProgressRecording recording = SV2Client.Internal.MonitoringProgressRecording.CreateDiscoveryRecord(DateTime.Now, urn, uuid, isPresent, uri);
                    JsonSerializer.SerializeToWriter<SV2Client.Internal.MonitoringProgressRecording>(recording, recordingWriter);
                    recordingWriter.WriteLine();
                }
            }
        }

        /// <summary>
        /// Same line format as RecordDiscoveryIfActive, carrying only the time and UUID.
        /// </summary>
        async Task RecordRemovalIfActive(string uuid)
        {
            using (await recordingAsyncLock.LockAsync().ConfigureAwait(false))
            {
                if (recordingWriter != null)
                {
                    SV2Client.Internal.MonitoringProgressRecording recording = SV2Client.Internal.MonitoringProgressRecording.CreateRemovalRecord(DateTime.Now, uuid);
                    JsonSerializer.SerializeToWriter<SV2Client.Internal.MonitoringProgressRecording>(recording, recordingWriter);
                    recordingWriter.WriteLine();
                }
            }
        }

        /// <summary>
        /// Called on the monitor thread before the item is merged, so recorded items keep queue
        /// order.
        /// </summary>
        async Task RecordProgressIfActive(SV2Client.Internal.MonitoringProgressInfo monitoringProgressInfo)
        {
            using (await recordingAsyncLock.LockAsync().ConfigureAwait(false))
            {
                if (recordingWriter != null)
                {
                    SV2Client.Internal.MonitoringProgressRecording recording = SV2Client.Internal.MonitoringProgressRecording.CreateRecordFromProgress(DateTime.Now, monitoringProgressInfo);
                    JsonSerializer.SerializeToWriter<SV2Client.Internal.MonitoringProgressRecording>(recording, recordingWriter);
                    recordingWriter.WriteLine();
                }
            }
        }

        /// <summary>
        /// Reads one line at a time, racing each read against the cancel token since ReadLineAsync
        /// cannot be canceled. End of input or cancellation ends the loop. Discovery and removal
        /// records change the live map directly, without the exclusion filter, the presence monitor
        /// or recording, while updates go through the same merge as live items.
        /// </summary>
        async Task PlaybackRecordedMonitoringAsync(TextReader reader, CancellationToken cancelToken)
        {
            string line = null;
            // With MaxValue as the first previous time, the first delay is negative and the first
            // record plays at once; later ones wait the recorded gap, so records at t and t plus 3
            // seconds are replayed 3 seconds apart.
            var previousTime = DateTime.MaxValue;
            // NOTE: Careful with ReadLineAsync(), since it is not cancellable. Cancel check can only occur before and after this operation.
            using (var tokenTaskSource = new CancellationTokenTaskSource<string>(cancelToken))
            {
                Task<string> tokenTask = tokenTaskSource.Task;
                do
                {
                    Task<string> readLineTask = reader.ReadLineAsync();
                    // When the token wins, the pending read is left running and not awaited.
                    if (readLineTask == await Task.WhenAny(readLineTask, tokenTask).ConfigureAwait(false))
                    {
                        line = await readLineTask.ConfigureAwait(false);
                        SV2Client.Internal.MonitoringProgressRecording recording = JsonSerializer.DeserializeFromString(line, typeof(SV2Client.Internal.MonitoringProgressRecording)) as SV2Client.Internal.MonitoringProgressRecording;
                        // A line that does not deserialize to a recording is skipped; the loop
                        // goes on until the line itself is null.
                        if (recording != null)
                        {
                            if (isPlaybackTimingReproduced)
                            {
                                var delay = recording.RecordingTime - previousTime;
                                previousTime = recording.RecordingTime;
                                if (delay.Ticks > 0)
                                    await Task.Delay(delay).ConfigureAwait(false);
                            }
                            SV2Client.Internal.MonitoringProgressInfo progressInfo = recording;
                            switch (recording.RecordingType)
                            {
                                case SV2Client.Internal.MonitoringProgressRecording.RecordType.Discovery:
                                    EditableUnitSnapshot newSnapshot = null;
                                    lock (snapshotsByUuidSyncLock)
                                    {
                                        // A discovery record adds the unit as present with unknown
                                        // details only if its UUID is new; repeats are ignored.
                                        if (!snapshotsByUuid.ContainsKey(progressInfo.Uuid))
                                        {
                                            newSnapshot = new EditableUnitSnapshot(recording.Urn, progressInfo.Uuid, true, progressInfo.Uri, UnitResponsiveness.Unknown, null, UnitCapabilities.Unknown, null, null, string.Empty, string.Empty);
                                            Log.DebugFormat($"{Log.GetCallSite(nameof(PlaybackRecordedMonitoringAsync))}{Log.Separator}[Monitoring]{Log.Separator}{recording.Uuid}{Log.Separator}Adding unit to snapshot collection");
                                            this.snapshotsByUuid.Add(progressInfo.Uuid, newSnapshot);
                                        }
                                    }
                                    if (newSnapshot != null)
                                        await ReportProgressAsync(newSnapshot, UnitSnapshotProgressType.UnitAdded).ConfigureAwait(false);
                                    break;
                                case SV2Client.Internal.MonitoringProgressRecording.RecordType.Removal:
                                    EditableUnitSnapshot oldSnapshot = null;
                                    lock (snapshotsByUuidSyncLock)
                                    {
                                        if (snapshotsByUuid.TryGetValue(recording.Uuid, out oldSnapshot))
                                        {
                                            Log.DebugFormat($"{Log.GetCallSite(nameof(PlaybackRecordedMonitoringAsync))}{Log.Separator}[Monitoring]{Log.Separator}{recording.Uuid}{Log.Separator}Unit removed from snapshot collection");
                                            snapshotsByUuid.Remove(recording.Uuid);
                                        }
                                    }
                                    if (oldSnapshot != null)
                                        await ReportProgressAsync(oldSnapshot, UnitSnapshotProgressType.UnitRemoved).ConfigureAwait(false);
                                    break;
                                case SV2Client.Internal.MonitoringProgressRecording.RecordType.Update:
                                // Update and any other record type are merged as UnitChanged, like
                                // live monitoring items.
                                default:
                                    await UpdateAndReportProgressAsync(progressInfo, UnitSnapshotProgressType.UnitChanged).ConfigureAwait(false);
                                    break;
                            }
                        }
                    }
                    else
                        line = null; // We should exit loop
                } while (line != null);
            }   // End wait on queue or cancel token (If cancel token is signaled, characters not consumed in the reader may be lost! This is most likely what we want in this case)
        }
    }
}
