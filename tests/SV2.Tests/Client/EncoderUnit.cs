using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ServiceStack;
using SV2.Tests.DeviceServiceInterface;
using SV2Client;
using Units;
using Xunit;

namespace SV2.Tests.Client
{
    /// <summary>
    /// The SV2 encoder the client library finds and monitors: the device program (its tests'
    /// fixture) with its REST service on 127.0.0.6:443, and its unit-side SSDP answers (unicast
    /// first contact) at the same address.
    /// </summary>
    public sealed class EncoderUnit : DeviceProgram, IAsyncLifetime
    {
        public const string Address = "127.0.0.6";

        private readonly CancellationTokenSource stopSsdp = new CancellationTokenSource();
        private Task ssdp;

        public EncoderUnit() : base(Address + ":443")
        {
        }

        public string Uuid { get; } = Guid.NewGuid().ToString();

        public UnitUri Uri { get; } = new UnitUri("https://" + Address);

        async Task IAsyncLifetime.InitializeAsync()
        {
            await InitializeAsync();
            ssdp = new Sv2EncoderSsdp(new[] { IPAddress.Parse(Address) }, Uuid, null).RunAsync(stopSsdp.Token);
        }

        async Task IAsyncLifetime.DisposeAsync()
        {
            stopSsdp.Cancel();
            await ssdp;
            await DisposeAsync();
        }

        /// <summary>A client of the unit's REST service, signed in as its user.</summary>
        public JsonServiceClient CreateServiceClient() =>
            new JsonServiceClient(Uri.Primary.AbsoluteUri) { UserName = UserName, Password = Password, AlwaysSendBasicAuthHeader = true };

        /// <summary>The first monitored unit that meets the condition, within 15 s; null if none.</summary>
        public static async Task<UnitSnapshot> WaitForAsync(IUnitsMonitor monitor, Func<UnitSnapshot, bool> condition)
        {
            await WaitUntilAsync(() => monitor.Units.Any(condition));
            return monitor.Units.FirstOrDefault(condition);
        }

        /// <summary>Whether the condition is met within 15 s.</summary>
        public static async Task<bool> WaitUntilAsync(Func<bool> condition)
        {
            for (var waited = 0; !condition(); waited += 100)
            {
                if (waited >= 15000)
                {
                    return false;
                }
                await Task.Delay(100);
            }
            return true;
        }
    }

    /// <summary>Reports on the reporting thread, so a test sees each report once the call returns.</summary>
    internal sealed class ReportList<T> : IProgress<T>
    {
        private readonly List<T> items = new List<T>();

        public void Report(T value)
        {
            lock (items)
            {
                items.Add(value);
            }
        }

        public T[] Items
        {
            get
            {
                lock (items)
                {
                    return items.ToArray();
                }
            }
        }
    }
}
