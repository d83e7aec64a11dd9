/*
 * Sends wake-up magic packets to a machine. The payload is 102 bytes: six 0xFF bytes followed by
 * the six-byte hardware address repeated sixteen times. For each up, non-loopback adapter, and
 * each of its local addresses in the destination's family, it starts one task per port, 7 and 9.
 * Each task unicasts three times from that local address, then optionally broadcasts twenty times.
 * Socket errors are logged inside each task, and the method completes once every task has
 * finished.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SV2Client
{
    class UnitWakeOnLAN
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(UnitWakeOnLAN));
        /// <summary>
        /// Delays run only between sends, so a unicast run spans about 200 ms (3 sends, 2 gaps) and
        /// a broadcast run about 1.9 s (20 sends, 19 gaps).
        /// </summary>
        private static readonly int MaxNumberOfUnitcastAttempts = 3;
        private static readonly int MaxNumberOfBroadcastAttempts = 20;
        public static async Task WakeUpAsync(PhysicalAddress macAddress, IPAddress destinationAddress, bool broadcastAlso = false)
        {
            // A PhysicalAddress whose length is not six bytes fails the length check in the
            // overload below.
            await WakeUpAsync(macAddress.GetAddressBytes(), destinationAddress, broadcastAlso).ConfigureAwait(false);
        }

        public static async Task WakeUpAsync(byte[] macAddress, IPAddress destinationAddress, bool broadcastAlso = false)
        {
            if (macAddress == null)
            {
                throw new ArgumentNullException("macAddress", "MAC Address must be specified");
            }
            if (macAddress.Length != 6)
            {
                throw new ArgumentOutOfRangeException("macAddress", "MAC Address is always 6 bytes");
            }
            if (destinationAddress == null)
            {
                throw new ArgumentNullException("destinationAddress", "Destination IP address must be specified");
            }

            // Length works out as 6 + 16 × 6 = 102 bytes.
            List<byte> packet = new List<byte>();
            packet.AddRange(new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff });

            for (int i = 0; i < 16; i++)
            {
                packet.AddRange(macAddress);
            }

            List<Int32> wolPortList = new List<int>() { 7, 9 };
            List<Task> taskList = new List<Task>();
            // If no adapter or address qualifies, taskList stays empty, and WhenAll completes at
            // once with nothing sent.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback && adapter.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation unicastAddress in adapter.GetIPProperties().UnicastAddresses)
                    {
                        // A socket bound to an address of one family cannot reach the other, so
                        // mismatched local addresses are skipped.
                        if (unicastAddress.Address.AddressFamily != destinationAddress.AddressFamily)
                        {
                            continue;
                        }
                        foreach (int port in wolPortList)
                        {
                            // port and unicastAddress are foreach variables, so each lambda
                            // captures its own copy.
                            taskList.Add(Task.Run(async () =>
                            {
                                int wolPort = port;
                                // Port 0 lets the OS choose the source port; binding to this local
                                // address fixes which interface the packet leaves from.
                                IPEndPoint localIpEndPoint = new IPEndPoint(unicastAddress.Address, 0);
                                try
                                {
                                    using (UdpClient client = new UdpClient(localIpEndPoint))
                                    {
                                        // Unicast if we know the IP Address
                                        client.Connect(destinationAddress, wolPort);
                                        for (int iter = 0; iter < MaxNumberOfUnitcastAttempts; iter++)
                                        {
                                            // Connect fixed the remote endpoint, so SendAsync
                                            // needs none here.
                                            await client.SendAsync(packet.ToArray(), packet.Count).ConfigureAwait(false);
                                            if (iter != (MaxNumberOfUnitcastAttempts - 1)) // skip if last iteration
                                            {
                                                await Task.Delay(100).ConfigureAwait(false);
                                            }
                                        }
                                    }
                                }
                                catch (SocketException ex)
                                {
                                    // Only SocketException is caught. Any other exception faults
                                    // this task, and WhenAll below rethrows it.
                                    Log.Warn($"{nameof(WakeUpAsync)} Socket Exception occurred.{Environment.NewLine}{ex}", nameof(WakeUpAsync));
                                }

                                // Runs even when unicast failed, because that failure was already
                                // caught above.
                                if (broadcastAlso)
                                {
                                    try
                                    { // Broadcast it
                                        using (UdpClient broadCastClient = new UdpClient(localIpEndPoint))
                                        {
                                            broadCastClient.EnableBroadcast = true;
                                            broadCastClient.Connect(IPAddress.Broadcast, wolPort);
                                            for (int iter = 0; iter < MaxNumberOfBroadcastAttempts; iter++)
                                            {
                                                await broadCastClient.SendAsync(packet.ToArray(), packet.Count).ConfigureAwait(false);
                                                if (iter != (MaxNumberOfBroadcastAttempts - 1)) // skip if last iteration
                                                {
                                                    await Task.Delay(100).ConfigureAwait(false);
                                                }
                                            }
                                        }
                                    }
                                    catch (SocketException ex)
                                    {
                                        Log.Warn($"{nameof(WakeUpAsync)} Socket Exception occurred.{Environment.NewLine}{ex}", nameof(WakeUpAsync));
                                    }
                                }
                            }));
                        }
                    }
                }
            }

            // Waits for every adapter, address and port task, so the method returns only after all
            // sends, delays and broadcasts have finished.
            await Task.WhenAll(taskList).ConfigureAwait(false);
        }
    }
}
