/*
 * Discovers SSDP devices by multicasting M-SEARCH requests on each up, non-loopback interface
 * address of the requested families and tracking who answers. The caller drives it by calling Run
 * repeatedly: each call adds clients for interface addresses not yet seen, reconnects dead sockets
 * every ten seconds, sends searches every ten seconds and, at most once per second, folds received
 * replies into the known-device table. Receive callbacks run on socket threads, parse replies in
 * tasks and queue the resulting Device records under syncObject. Run drains that queue, ages each
 * device's addresses and raises update and lost events. Dispose closes every socket and waits for
 * outstanding parse tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace PELVELIN.SSDP
{
    /// <summary>
    /// Three locks are in play: knownDevices locks itself, syncObject guards newdevices and
    /// pendingRespPackets, and each Client's SyncObject guards that client's two sockets against
    /// its own receive callback.
    /// </summary>
    internal class SSDPCasterLite : IDisposable
    {
        public delegate void OnDeviceUpdatedEventHandler(Device device);
        public delegate void OnDeviceLostEventHandler(string uuid);

        public static readonly TimeSpan DeviceTrackingPeriod = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Address ages grow by one per tracking pass, so with Run called often enough an address
        /// unseen for about 300 one-second passes (roughly five minutes) is dropped.
        /// </summary>
        private const ushort MaxAddressLife = 300;
        /// <summary>
        /// Sent as the MX header, which tells responders to spread their replies over up to this
        /// many seconds.
        /// </summary>
        private const int MXContentionPreventionDelay = 5;
        /// <summary>
        /// Cap on parse tasks in flight plus parsed devices not yet drained by Run; once reached,
        /// incoming datagrams are discarded.
        /// </summary>
        private const int MaxPendingResponsePackets = 128;
        private static readonly TimeSpan MSearchPeriod = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan ReconnectsPeriod = TimeSpan.FromSeconds(10);

        private readonly object syncObject = new object();
        /// <summary>
        /// Parse tasks started by receive callbacks; pruned when finished and awaited on dispose.
        /// </summary>
        private readonly List<Task> pendingRespPackets = new List<Task>();
        /// <summary>
        /// Keyed by device UUID; holds clones that tracking mutates in place.
        /// </summary>
        private readonly Dictionary<string, Device> knownDevices = new Dictionary<string, Device>();
        private readonly List<Client> clients = new List<Client>();
        private readonly IEnumerable<string> urns;
        private readonly int port;
        private readonly bool siteLocal;
        private readonly string controlPointFriendlyName;

        private bool disposedValue;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first Run sends a search immediately; the same holds
        /// for the other two timestamps.
        /// </summary>
        private DateTime lastMSearchDate;
        /// <summary>
        /// Filled by parse tasks and swapped out wholesale by RunDeviceTracking.
        /// </summary>
        private List<Device> newdevices = new List<Device>();
        private DateTime lastDeviceTrackingDate;
        private DateTime lastReconnects;
        /// <summary>
        /// A deferred filter over the interface array read once in the constructor, so interfaces
        /// that appear after construction are never tracked.
        /// </summary>
        private IEnumerable<NetworkInterface> trackedNics;
        private IEnumerable<AddressFamily> families;
        private short timeToLive;

        public event OnDeviceUpdatedEventHandler OnDeviceUpdatedEvent;
        public event OnDeviceLostEventHandler OnDeviceLostEvent;

        /// <summary>
        /// Only client records are built here; no socket opens until Run triggers a reconnect. The
        /// families sequence is kept as given and enumerated again on every PopulateClients.
        /// </summary>
        public SSDPCasterLite(IEnumerable<string> urns, IEnumerable<AddressFamily> families, int port = 1900, short timeToLive = 2, bool siteLocal = true, string controlPointFriendlyName = "PowerStreamPlus")
        {
            this.urns = urns.ToList();
            this.port = port;
            this.siteLocal = siteLocal;
            this.controlPointFriendlyName = controlPointFriendlyName;

            var allNics = NetworkInterface.GetAllNetworkInterfaces();
            trackedNics = allNics.Where(p => p.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            this.families = families;
            this.timeToLive = timeToLive;

            PopulateClients();
        }

        ~SSDPCasterLite()
        {
            Dispose(false);
        }

        public IEnumerable<Device> KnownDevices
        {
            // Returns a new list, but its Device objects are the live instances that tracking
            // keeps changing.
            get { lock (knownDevices) { return knownDevices.Select(kvp => kvp.Value).ToList(); } }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Order matters: clients must exist and be connected before a search goes out, because
        /// SendMSearch skips clients without a send socket. Each step checks its own timestamp, so
        /// Run may be called as often as wanted.
        /// </summary>
        public void Run()
        {
            PopulateClients();
            ReconnectDisconnectedClients();

            RunMSearch();
            RunDeviceTracking();
        }

        /// <summary>
        /// Only the disposing path releases sockets; the finalizer path just sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    foreach (var client in clients)
                    {
                        Disconnect(client);
                    }
                    clients.Clear();

                    // Repeats until the list is seen empty, because a callback still in flight may
                    // add a task between passes.
                    while (pendingRespPackets.Any())
                    {
                        RemoveCompletedResponseTasks().ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                }

                disposedValue = true;
            }
        }

        #region Private Members

        /// <summary>
        /// Builds one candidate per family and up interface that has an address of that family,
        /// using the first such address. Only pairs of interface and address not already present
        /// are appended, and clients are never removed before Dispose.
        /// </summary>
        private void PopulateClients()
        {
            var newClients = families.Select((fam) =>
            {
                var selectedNics = trackedNics.Where(p => p.OperationalStatus == OperationalStatus.Up).Where(p => p.GetIPProperties().UnicastAddresses.Where(g => g.Address.AddressFamily == fam).Any());

                return selectedNics.Select((selectedNic) =>
                {
                    var selectedAddress = selectedNic?.GetIPProperties()?.UnicastAddresses?.Select(p => p.Address)?.Where(p => p.AddressFamily == fam)?.FirstOrDefault();

                    var baseAddress = GetMulticastAddress(fam);
                    var baseIP = IPAddress.Parse(baseAddress);
                    IPEndPoint local;
                    if (fam == AddressFamily.InterNetwork)
                    {
                        local = new IPEndPoint(IPAddress.Any, port);
                    }
                    else
                    {
                        local = new IPEndPoint(IPAddress.IPv6Any, port);
                    }

                    // BaseRemoteEP is a wildcard on the SSDP port; the receive callback uses only
                    // its address, to seed the sender endpoint with the right family.
                    Client client = new Client() { AddressFamily = fam, Nic = selectedNic, NicLocalAddress = selectedAddress, Address = baseAddress, IPAddress = baseIP, SendClient = null, ReceiveClient = null, LocalEP = null, BaseRemoteEP = local, TimeToLive = timeToLive };

                    return client;
                });
            }).SelectMany(p => p).ToList();

            var addedClients = newClients.Where(client => !clients.Any(c => c.Nic == client.Nic && c.NicLocalAddress == client.NicLocalAddress));
            foreach (var client in addedClients)
            {
                clients.Add(client);
            }
        }

        /// <summary>
        /// A client that fails to connect stays in the list and is retried here after the next
        /// ten-second interval.
        /// </summary>
        private void ReconnectDisconnectedClients()
        {
            var date = DateTime.UtcNow;
            var duration = date - lastReconnects;
            if (duration > ReconnectsPeriod)
            {
                foreach (var client in clients)
                {
                    if (!client.Connected)
                    {
                        Connect(client);
                    }
                }
                lastReconnects = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Opens a send socket joined to the group on this interface, with outgoing multicast
        /// pinned to it, then a receive socket bound to the send socket's local endpoint, and
        /// starts the receive loop.
        /// </summary>
        private void Connect(Client client)
        {
            try
            {
                // Releases any sockets left from a previous attempt before new ones replace them.
                Disconnect(client);

                var family = client.AddressFamily;
                var nic = client.Nic;
                var localIP = client.NicLocalAddress;
                var baseAddress = GetMulticastAddress(family);
                var sendClient = new UdpClient(family) { MulticastLoopback = false };

                var baseIP = IPAddress.Parse(baseAddress);
                if (family == AddressFamily.InterNetwork && localIP != null)
                {
                    sendClient.JoinMulticastGroup(baseIP, localIP);
                    var nicIdx = nic.GetIPProperties().GetIPv4Properties().Index;
                    // The IPv4 option takes the interface index in network byte order, while the
                    // IPv6 option below takes it as a plain integer.
                    sendClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.HostToNetworkOrder(nicIdx));
                }
                else if (family == AddressFamily.InterNetworkV6 && nic != null)
                {
                    var nicIdx = nic.GetIPProperties().GetIPv6Properties().Index;
                    sendClient.JoinMulticastGroup(nicIdx, baseIP);
                    sendClient.Client.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastInterface, nicIdx);
                }
                else
                {
                    // Reached when no interface-specific address or interface is known, leaving
                    // the system to choose the interface.
                    sendClient.JoinMulticastGroup(baseIP);
                }
                sendClient.Client.SetSocketOption(family == AddressFamily.InterNetwork ? SocketOptionLevel.IP : SocketOptionLevel.IPv6, SocketOptionName.MulticastTimeToLive, client.TimeToLive);

                sendClient.Ttl = client.TimeToLive;
                sendClient.ExclusiveAddressUse = false;
                try
                {
                    sendClient.AllowNatTraversal(true);
                }
                catch (PlatformNotSupportedException)
                {
                }
                sendClient.EnableBroadcast = true;
                // Connecting a UDP socket fixes the default destination used by Send without an
                // endpoint and assigns an ephemeral local port.
                sendClient.Connect(baseAddress, port);

                var localEP = (IPEndPoint)sendClient.Client.LocalEndPoint;
                var receiveClient = new UdpClient(localEP.AddressFamily);
                receiveClient.ExclusiveAddressUse = false;
                // Both sockets share one local endpoint, so unicast search replies addressed to
                // the port the searches came from reach the receive socket; both clear
                // ExclusiveAddressUse for that reason.
                receiveClient.Client.Bind(localEP);

                if (family == AddressFamily.InterNetwork)
                {
                    sendClient.DontFragment = true;
                }

                receiveClient.JoinMulticastGroup(baseIP, client.TimeToLive);

                IPEndPoint local;
                if (family == AddressFamily.InterNetwork)
                {
                    local = new IPEndPoint(IPAddress.Any, port);
                }
                else
                {
                    local = new IPEndPoint(IPAddress.IPv6Any, port);
                }

                client.ReceiveClient = receiveClient;
                client.SendClient = sendClient;
                // Starts the receive loop; each callback re-arms the next receive.
                receiveClient.BeginReceive(ReceiveAsyncCb, client);
            }
            catch (Exception)
            {
                // Any failure leaves the client with no sockets, so Connected stays false and the
                // next reconnect pass tries again.
                Disconnect(client);
            }
        }

        private void Disconnect(Client client)
        {
            // Taken so the sockets are not disposed while the receive callback is calling
            // EndReceive or BeginReceive under the same lock.
            lock (client.SyncObject)
            {
                client.ReceiveClient?.Dispose();
                client.ReceiveClient = null;

                client.SendClient?.Dispose();
                client.SendClient = null;
            }
        }

        private string MakeMSearchBody(Client client, int port, string searchType)
        {
            // The two trailing empty entries make the text end in CRLF CRLF, the blank line that
            // ends the header block.
            return string.Join("\r\n", new[]
            {
                "M-SEARCH * HTTP/1.1",
                $"HOST: {client.Address}:{port}",
                "MAN: \"ssdp:discover\"",
                $"MX: {MXContentionPreventionDelay}",
                $"ST: {searchType}",
                $"CPFN.UPNP.ORG: {controlPointFriendlyName}",
                string.Empty,
                string.Empty
            });
        }

        private void RunMSearch()
        {
            var date = DateTime.UtcNow;
            var duration = date - lastMSearchDate;
            if (duration > MSearchPeriod)
            {
                foreach (var client in clients)
                {
                    SendMSearch(client);
                }
                lastMSearchDate = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Receivers keep adding to a fresh list while this pass merges the swapped-out one, so
        /// syncObject is held only for the swap. Unknown devices are stored as deep clones and
        /// always reported as updated. Then every known address ages by one: an address whose age
        /// passes 300 is dropped, a device left with none is reported lost and removed, and one
        /// that lost only some addresses is reported updated.
        /// </summary>
        private void RunDeviceTracking()
        {
            var date = DateTime.UtcNow;
            var duration = date - lastDeviceTrackingDate;
            if (duration > DeviceTrackingPeriod)
            {
                List<Device> newDevicesCopy;
                lock (syncObject)
                {
                    newDevicesCopy = newdevices;
                    newdevices = new List<Device>();
                }

                lock (knownDevices)
                {
                    Dictionary<string, Device> updatedDevices = new Dictionary<string, Device>();
                    foreach (var device in newDevicesCopy)
                    {
                        if (knownDevices.TryGetValue(device.Uuid, out Device knownDevice))
                        {
                            UpdateDevice(knownDevice, device);
                        }
                        else
                        {
                            knownDevice = device.DeepClone();
                            UpdateDevice(knownDevice, device, true);
                            knownDevices[knownDevice.Uuid] = knownDevice;
                        }
                    }

                    HashSet<Device> removedDevices = new HashSet<Device>();
                    foreach (var kvp in knownDevices.ToList())
                    {
                        bool expiredAddress = false;

                        var knownAddresses = kvp.Value.ListOfAddressAndAge.Select(p => p.Item1);
                        var dict = kvp.Value.ListOfAddressAndAge.ToDictionary(p => p.Item1, p => p.Item2);
                        foreach (var addr in knownAddresses)
                        {
                            bool expired = false;
                            if (dict.TryGetValue(addr, out int age))
                            {
                                // A fresh address merged above with age 0 already becomes 1 in
                                // this same pass; an address left at age 300 becomes 301 and
                                // expires.
                                age++;
                                if (age > MaxAddressLife)
                                {
                                    expired = true;
                                }
                                dict[addr] = age;
                            }
                            else
                            {
                                expired = true;
                            }

                            if (expired)
                            {
                                expiredAddress = true;
                                dict.Remove(addr);
                            }
                        }

                        // Sorted ascending by age, so the most recently seen address comes first.
                        kvp.Value.ListOfAddressAndAge = dict.OrderBy(p => p.Value).Select(p => Tuple.Create(p.Key, p.Value)).ToList();
                        if (!kvp.Value.ListOfAddressAndAge.Any())
                        {
                            // Keeps a lost device from also being reported as updated in the same
                            // pass.
                            updatedDevices.Remove(kvp.Key);
                            removedDevices.Add(kvp.Value);
                        }
                        else if (expiredAddress)
                        {
                            updatedDevices[kvp.Key] = kvp.Value;
                        }
                    }

                    // Handlers run while knownDevices is locked, so other threads reading
                    // KnownDevices wait until they return.
                    foreach (var device in updatedDevices.Values)
                    {
                        OnDeviceUpdatedEvent?.Invoke(device);
                    }

                    foreach (var device in removedDevices)
                    {
                        OnDeviceLostEvent?.Invoke(device.Uuid);
                        knownDevices.Remove(device.Uuid);
                    }

                    // Seen addresses are reset to age 0 and merged with the stored ones, then
                    // sorted by age. An update is reported only when forced or when the address
                    // order changes: known [(B,2),(A,7)] plus a reply from A gives [(A,0),(B,2)],
                    // which differs, while another reply from B alone leaves the order B, A
                    // unchanged. The location URI is refreshed only for one specific URN; other
                    // devices keep the URI of their first reply.
                    void UpdateDevice(Device knownDevice, Device device, bool forceUpdated = false)
                    {
                        var addressAges = knownDevice.ListOfAddressAndAge.ToDictionary(p => p.Item1, p => p.Item2);
                        foreach (var item in device.ListOfAddressAndAge)
                        {
                            addressAges[item.Item1] = 0;
                        }
                        var newAddresses = addressAges.OrderBy(p => p.Value).Select(p => Tuple.Create(p.Key, p.Value)).ToList();
                        if (forceUpdated || !knownDevice.ListOfAddressAndAge.Select(p => p.Item1).SequenceEqual(newAddresses.Select(p => p.Item1)))
                        {
                            updatedDevices[knownDevice.Uuid] = knownDevice;
                        }
                        knownDevice.ListOfAddressAndAge = newAddresses;
                        if (device.Urn.Equals("urn:schemas-upnp-org:device:Garvevik-UpnpDevice:1"))
                        {
                            knownDevice.Uri = device.Uri;
                        }
                    }
                }
                lastDeviceTrackingDate = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Sends one datagram per configured URN to the group the send socket is connected to.
        /// </summary>
        private void SendMSearch(Client client)
        {
            if (client.SendClient == null)
            {
                return;
            }
            foreach (var urn in urns)
            {
                string body = MakeMSearchBody(client, port, urn);
                var data = Encoding.UTF8.GetBytes(body);
                client.SendClient.Send(data, data.Length);
            }
        }

        /// <summary>
        /// Under the client lock the datagram is copied out and the next receive armed before any
        /// parsing, so reception continues while this packet is processed. A SocketException still
        /// re-arms but yields no data. ObjectDisposedException, raised once the sockets are
        /// disposed, ends the loop silently.
        /// </summary>
        private async void ReceiveAsyncCb(IAsyncResult ar)
        {
            try
            {
                Client client = ar.AsyncState as Client;
                IPEndPoint remoteEP = null;
                byte[] recvBytes = null;
                lock (client.SyncObject)
                {
                    if (client?.ReceiveClient?.Client != null)
                    {
                        // Seeds the endpoint with the client's address family; EndReceive
                        // overwrites it with the sender's address.
                        remoteEP = new IPEndPoint(client.BaseRemoteEP.Address, 0);
                        try
                        {
                            recvBytes = (byte[])client.ReceiveClient.EndReceive(ar, ref remoteEP).Clone();
                        }
                        catch (SocketException)
                        {
                            recvBytes = null;
                        }
                        if (client?.ReceiveClient?.Client != null)
                        {
                            client.ReceiveClient.BeginReceive(ReceiveAsyncCb, client);
                        }
                    }
                }

                if (remoteEP != null && recvBytes != null)
                {
                    // Waits for the current parse tasks, then drops this packet if the backlog has
                    // reached the cap.
                    bool throttle = await RemoveCompletedResponseTasks().ConfigureAwait(false);

                    if (!throttle)
                    {
                        var completeReceiveTask = CompleteReceiveAsync(new IPEndPoint(remoteEP.Address, remoteEP.Port), recvBytes);
                        lock (syncObject)
                        {
                            pendingRespPackets.Add(completeReceiveTask);
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// The one-millisecond delay keeps the task list non-empty and makes each call wait at
        /// least briefly. Exceptions from faulted parse tasks are swallowed here, and every
        /// completed task is pruned. The result is true when in-flight tasks plus undrained devices
        /// reach 128.
        /// </summary>
        private async Task<bool> RemoveCompletedResponseTasks()
        {
            List<Task> tasks = new List<Task> { Task.Delay(1) };
            lock (syncObject)
            {
                tasks.AddRange(pendingRespPackets.Select(p => p));
            }
            try
            {
                await Task.WhenAll(tasks.ToArray()).ConfigureAwait(false);
            }
            catch (Exception)
            {

            }

            bool throttle;
            lock (syncObject)
            {
                pendingRespPackets.RemoveAll(p => p.IsCompleted);
                throttle = pendingRespPackets.Count() + newdevices.Count() >= MaxPendingResponsePackets;
            }

            return throttle;
        }

        /// <summary>
        /// Runs synchronously up to the already-finished await, so the returned task is normally
        /// complete when stored; a parse exception is captured as a faulted task and later
        /// swallowed.
        /// </summary>
        private async Task CompleteReceiveAsync(IPEndPoint remoteEP, byte[] buffer)
        {
            var responseBody = Encoding.UTF8.GetString(buffer);
            Device device = ProcessDeviceMessage(remoteEP, responseBody, urns);

            if (device != null)
            {
                lock (syncObject)
                {
                    newdevices.Add(device);
                }
            }

            await Task.FromResult(0);
        }

        /// <summary>
        /// Only replies whose first line contains "200 OK" count, so NOTIFY announcements and
        /// echoed M-SEARCH requests yield null. An empty body throws on First(), and a repeated
        /// header name throws in ToDictionary; inside the parse task both become faults.
        /// </summary>
        private Device ProcessDeviceMessage(IPEndPoint remoteEP, string body, IEnumerable<string> urns)
        {
            string selectedUrn;
            var responseParts = body.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var ok = responseParts.First().Contains("200 OK");
            var kvps = responseParts.Skip(1).Select(p =>
            {
                var idx = p.IndexOf(':');
                if (idx >= 0)
                {
                    return new[] { p.Substring(0, idx).Trim(), p.Substring(idx + 1).Trim() };
                }
                else
                {
                    return null;
                }
            }).Where(p => p != null).ToDictionary(p => p[0].ToUpper(), p => p[1]);


            var address = remoteEP.Address;
            Device device = null;
            if (ok)
            {
                if (kvps.TryGetValue("LOCATION", out string location))
                {
                    if (!string.IsNullOrEmpty(location))
                    {
                        if (kvps.TryGetValue("USN", out string USN))
                        {
                            if (!string.IsNullOrEmpty(USN))
                            {
                                const string uuid = "uuid:";
                                // A USN with no prefix gains "uuid:", and it must contain one of
                                // the URNs as a substring; the first match in configured order is
                                // used.
                                if (!USN.StartsWith(uuid))
                                {
                                    USN = uuid + USN;
                                }
                                if (USN.StartsWith(uuid) && (selectedUrn = urns.FirstOrDefault(p => USN.Contains(p))) != null && !string.IsNullOrEmpty(selectedUrn))
                                {
                                    var udn = USN.Substring(uuid.Length);
                                    var segmentEnd = udn.IndexOf(":");
                                    if (segmentEnd < 0)
                                    {
                                        segmentEnd = udn.Length;
                                    }
                                    // The UUID is the text between "uuid:" and the next colon:
                                    // "uuid:abc-1::urn:x" gives "abc-1"; with no colon the whole
                                    // remainder is used.
                                    var UUID = udn.Substring(0, segmentEnd);
                                    if (!string.IsNullOrEmpty(UUID))
                                    {
                                        // A relative or malformed LOCATION throws here. The device
                                        // starts with the sender address at age 0.
                                        var uri = new Uri(location);
                                        device = new Device { ListOfAddressAndAge = new[] { Tuple.Create(address, 0) }, Uri = uri, Urn = selectedUrn, Uuid = UUID };
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return device;
        }

        private Device ProcessDeviceMessage(IPEndPoint remoteEP, string body, params string[] urns)
        {
            return ProcessDeviceMessage(remoteEP, body, urns.AsEnumerable());
        }

        private string GetMulticastAddress(AddressFamily family)
        {
            string baseAddress;
            if (family == AddressFamily.InterNetworkV6)
            {
                if (siteLocal)
                {
                    baseAddress = "[ff05::c]"; // site local
                }
                else
                {
                    baseAddress = "[ff02::c]"; // link local
                }
            }
            else
            {
                baseAddress = "239.255.255.250";
            }
            return baseAddress;
        }

        #endregion

        #region Private Structs

        /// <summary>
        /// One interface address in one family, with its send and receive sockets and the lock that
        /// guards them.
        /// </summary>
        private class Client
        {
            public NetworkInterface Nic { get; set; }
            public IPAddress NicLocalAddress { get; set; }
            public AddressFamily AddressFamily { get; set; }
            public UdpClient SendClient { get; set; }
            public UdpClient ReceiveClient { get; set; }
            public string Address { get; set; }
            /// <summary>
            /// Counts as connected only when both sockets exist, the send socket is connected and
            /// the receive socket is bound.
            /// </summary>
            public bool Connected { get => (SendClient?.Client?.Connected == true) && (ReceiveClient?.Client?.IsBound == true); }
            public IPEndPoint BaseRemoteEP { get; set; }
            public IPEndPoint LocalEP { get; set; }
            public IPAddress IPAddress { get; set; }
            public short TimeToLive { get; internal set; }

            public object SyncObject { get; } = new object();
        }
        #endregion
    }
}
