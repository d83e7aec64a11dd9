// Stand-in of the SV2 encoder's unit-side SSDP answers (the device program, outside the tree, has
// none): the unicast first contact on UDP 11900 at each of the device's addresses, and the
// answer to a multicast M-SEARCH heard on the machine's non-loopback interface. The control point
// on this machine sends its M-SEARCH with multicast loopback off, so no socket of the machine
// receives it; the stand-in reads it from the interface's traffic through a packet socket (root),
// as a unit on the network would hear it, and answers to the sender's address and port. Each
// answer is "HTTP/1.1 200 OK" with LOCATION https://<address>/ and USN uuid:<uuid>::<urn>, for
// an M-SEARCH whose ST is the SV2 URN or ssdp:all.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using SV2Client;

namespace Units
{
    public sealed class Sv2EncoderSsdp
    {
        public const int UnicastPort = 11900;
        private static readonly IPAddress MulticastGroup = IPAddress.Parse("239.255.255.250");
        private const int MulticastPort = 1900;

        /// <summary>
        /// The device's uuid: one for this machine, made from its host name, so that it stays the
        /// same from run to run.
        /// </summary>
        public static readonly string DeviceUuid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes("SV2 encoder " + Dns.GetHostName()))).ToString();

        private readonly IReadOnlyList<IPAddress> unicastAddresses;
        private readonly string uuid;
        private readonly IPAddress multicastInterface;

        /// <param name="unicastAddresses">The device's addresses, where it answers the unicast first contact.</param>
        /// <param name="multicastInterface">The address of the interface whose multicast M-SEARCHes it answers; none when null.</param>
        public Sv2EncoderSsdp(IEnumerable<IPAddress> unicastAddresses, string uuid, IPAddress multicastInterface)
        {
            this.unicastAddresses = unicastAddresses.ToList();
            this.uuid = uuid;
            this.multicastInterface = multicastInterface;
        }

        /// <summary>The device program's stand-in line: its loopback address and the machine's interface address.</summary>
        public static Task RunAsync(string[] args, CancellationToken stop)
        {
            var interfaceAddress = InterfaceAddress();
            var addresses = new[] { IPAddress.Loopback, interfaceAddress }.Where(a => a != null).ToList();
            Console.WriteLine($"SV2 encoder SSDP answers ({DeviceUuid}) on {string.Join(", ", addresses)}");
            return new Sv2EncoderSsdp(addresses, DeviceUuid, interfaceAddress).RunAsync(stop);
        }

        public Task RunAsync(CancellationToken stop)
        {
            var loops = unicastAddresses.Select(address => AnswerUnicastAsync(address, stop)).ToList();
            if (multicastInterface != null)
            {
                // The tap is open before this returns, so no search sent afterwards is missed.
                var tap = new Socket(AddressFamily.Packet, SocketType.Dgram, (ProtocolType)IPAddress.HostToNetworkOrder((short)0x0003));
                loops.Add(Task.Run(() => AnswerMulticast(tap, multicastInterface, stop)));
            }
            return Task.WhenAll(loops);
        }

        /// <summary>The first IPv4 address of the machine's first non-loopback interface that is up.</summary>
        public static IPAddress InterfaceAddress() => NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses.Select(u => u.Address))
            .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);

        /// <summary>The answer to an M-SEARCH for the SV2 URN (or ssdp:all) from this address; null for any other datagram.</summary>
        public string Answer(string request, IPAddress address)
        {
            var lines = request.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            var target = lines.Skip(1).Where(l => l.StartsWith("ST:", StringComparison.OrdinalIgnoreCase)).Select(l => l.Substring(3).Trim()).FirstOrDefault();
            if (lines.Length == 0 || !lines[0].StartsWith("M-SEARCH", StringComparison.OrdinalIgnoreCase) || (target != UnitURN.SV2 && target != "ssdp:all"))
            {
                return null;
            }
            return $"HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nEXT:\r\nLOCATION: https://{address}/\r\nST: {UnitURN.SV2}\r\nUSN: uuid:{uuid}::{UnitURN.SV2}\r\n\r\n";
        }

        private async Task AnswerUnicastAsync(IPAddress address, CancellationToken stop)
        {
            using var udp = new UdpClient(new IPEndPoint(address, UnicastPort));
            while (!stop.IsCancellationRequested)
            {
                UdpReceiveResult datagram;
                try
                {
                    datagram = await udp.ReceiveAsync(stop);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                if (Answer(Encoding.UTF8.GetString(datagram.Buffer), address) is string answer)
                {
                    await udp.SendAsync(Encoding.UTF8.GetBytes(answer), datagram.RemoteEndPoint, stop);
                }
            }
        }

        /// <summary>
        /// Reads the IPv4 datagrams of the machine's interfaces (a cooked packet socket: each starts
        /// at its IP header) and answers the M-SEARCHes sent to the SSDP group, from the interface
        /// address.
        /// </summary>
        private void AnswerMulticast(Socket tap, IPAddress interfaceAddress, CancellationToken stop)
        {
            using var closeTap = tap;
            using var sender = new UdpClient(new IPEndPoint(interfaceAddress, 0));
            using var closeOnStop = stop.Register(tap.Close);
            var frame = new byte[65536];
            while (!stop.IsCancellationRequested)
            {
                int length;
                try
                {
                    length = tap.Receive(frame);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    break;
                }
                // IPv4, UDP, to the SSDP group and port.
                if (length < 28 || frame[0] >> 4 != 4 || frame[9] != 17 || !new IPAddress(frame.AsSpan(16, 4)).Equals(MulticastGroup))
                {
                    continue;
                }
                int udpStart = (frame[0] & 0x0F) * 4;
                if ((frame[udpStart + 2] << 8 | frame[udpStart + 3]) != MulticastPort)
                {
                    continue;
                }
                var from = new IPEndPoint(new IPAddress(frame.AsSpan(12, 4)), frame[udpStart] << 8 | frame[udpStart + 1]);
                var request = Encoding.UTF8.GetString(frame, udpStart + 8, length - udpStart - 8);
                if (Answer(request, interfaceAddress) is string answer)
                {
                    sender.Send(Encoding.UTF8.GetBytes(answer), from);
                }
            }
        }
    }
}
