using System.Net;
using SV2Client;
using Units;
using Xunit;

namespace SV2.Tests.UnitFamilies
{
    /// <summary>
    /// The decoder, Garvevik and ZenreRa stand-ins on their addresses, each added to UnitAccess's
    /// monitor and monitored until its context and privileges are in. UnitAccess is one per
    /// process: tests that use it share the "Device" collection (the SV2 encoder's tests open the
    /// device), each class with this fixture of its own.
    /// </summary>
    public sealed class UnitFamiliesFixture : IAsyncLifetime
    {
        public const string User = "admin";
        public readonly string DecoderPassword = Guid.NewGuid().ToString("N");
        public readonly string GarvevikPassword = Guid.NewGuid().ToString("N");
        public readonly string ZenreraPassword = Guid.NewGuid().ToString("N");
        private DecoderUnit decoderUnit;
        private GarvevikUnit garvevikUnit;
        private ZenreraUnit zenreraUnit;

        public UnitSnapshot Decoder { get; private set; }
        public UnitSnapshot Garvevik { get; private set; }
        public UnitSnapshot Zenrera { get; private set; }

        public async Task InitializeAsync()
        {
            decoderUnit = new DecoderUnit(IPAddress.Parse("127.0.0.2"), UnitURN.SV2Dec, User, DecoderPassword);
            garvevikUnit = new GarvevikUnit(IPAddress.Parse("127.0.0.3"), UnitURN.Garvevik1, GarvevikPassword);
            zenreraUnit = new ZenreraUnit(IPAddress.Parse("127.0.0.4"), User, ZenreraPassword);
            await Task.WhenAll(decoderUnit.StartAsync(), garvevikUnit.StartAsync(), zenreraUnit.StartAsync());
            SignIn();
            var added = await Task.WhenAll(AddAsync(UnitURN.SV2Dec, "https://127.0.0.2/"), AddAsync(UnitURN.Garvevik1, "https://127.0.0.3/"), AddAsync(UnitURN.ZenreRaEn, "https://127.0.0.4/"));
            (Decoder, Garvevik, Zenrera) = (added[0], added[1], added[2]);
        }

        /// <summary>Gives UnitAccess the stand-ins' credentials (other tests may have set others).</summary>
        public void SignIn()
        {
            UnitAccess.Instance.SV2Credentials = new SV2.Types.Credentials(User, DecoderPassword);
            UnitAccess.Instance.GarvevikPassword = GarvevikPassword;
            UnitAccess.Instance.MaeveXvUsername = User;
            UnitAccess.Instance.MaeveXvPassword = ZenreraPassword;
        }

        /// <summary>The monitor's snapshot of the unit once it satisfies done (bounded wait).</summary>
        public static async Task<UnitSnapshot> SnapshotAsync(string uuid, Func<UnitSnapshot, bool> done)
        {
            for (var deadline = DateTime.UtcNow.AddSeconds(20); DateTime.UtcNow < deadline; await Task.Delay(50))
            {
                var unit = UnitAccess.Instance.Monitor.Units.FirstOrDefault(u => u.Uuid == uuid);
                if (unit != null && done(unit))
                {
                    return unit;
                }
            }
            throw new TimeoutException($"unit {uuid} not as awaited");
        }

        private static async Task<UnitSnapshot> AddAsync(string urn, string address)
        {
            var outcome = await UnitAccess.Instance.Monitor.TryAddUnitWithOutcomeAsync(urn, new UnitUri(address), CancellationToken.None);
            Assert.Equal(UnitDiscoveryState.FoundValidUnit, outcome);
            var uuid = UnitAccess.Instance.Monitor.Units.First(u => u.Urn == urn && u.UnitUri.Primary.Host == new Uri(address).Host).Uuid;
            return await SnapshotAsync(uuid, u => u.Context != null && u.UserPrivileges != null);
        }

        public async Task DisposeAsync()
        {
            foreach (var unit in new[] { Decoder, Garvevik, Zenrera }.Where(u => u != null))
            {
                await UnitAccess.Instance.Monitor.RemoveUnitAsync(unit.Uuid, CancellationToken.None);
            }
            await Task.WhenAll(new IAsyncDisposable[] { decoderUnit, garvevikUnit, zenreraUnit }.Where(u => u != null).Select(u => u.DisposeAsync().AsTask()));
        }
    }
}
