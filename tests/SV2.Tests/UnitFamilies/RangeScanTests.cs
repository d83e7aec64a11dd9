using SV2.Tests.Client;
using SV2Client;
using Xunit;

namespace SV2.Tests.UnitFamilies
{
    [Collection("Device")]
    public class RangeScanTests : IClassFixture<UnitFamiliesFixture>
    {
        private readonly UnitFamiliesFixture units;

        public RangeScanTests(UnitFamiliesFixture units)
        {
            this.units = units;
            units.SignIn();
        }

        [Fact]
        public async Task RangeScanFindsTheDecoderGarvevikAndZenreraUnits()
        {
            IPV4AddressRange.TryParse("127.0.0.2-127.0.0.4/8", out var range);
            var found = new ReportList<UnitDiscoveryEntry>();

            Assert.Equal(3, await UnitAccess.Instance.ScanAddressRangeAsync(range, CancellationToken.None, TimeSpan.FromSeconds(3), 8, found, new ReportList<UnitIPProgressInfo>()));

            var expected = new[] { (UnitURN.SV2Dec, units.Decoder.Uuid), (UnitURN.Garvevik1, units.Garvevik.Uuid), (UnitURN.ZenreRaEn, units.Zenrera.Uuid) };
            // Both sides are sorted by URN, so the comparison doesn't depend on the order in which
            // the scan reported its finds.
            Assert.Equal(expected.OrderBy(e => e.Item1), found.Items.Select(e => (e.UnitTypeUrn, e.Uuid)).OrderBy(e => e.Item1));
        }

        [Fact]
        public void ARangeOverTwoSubnetsSkipsTheirBroadcastAndNetworkAddresses()
        {
            IPV4AddressRange.TryParse("10.0.0.253-10.0.1.2/8", out var range);

            Assert.Equal(new[] { "10.0.0.253", "10.0.0.254", "10.0.1.1", "10.0.1.2" }, range.Select(uri => uri.Primary.Host));
        }
    }
}
