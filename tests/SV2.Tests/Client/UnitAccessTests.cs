using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ServiceStack;
using SV2.Types;
using SV2.WebServiceModel;
using SV2Client;
using SV2Client.Internal;
using Xunit;

namespace SV2.Tests.Client
{
    /// <summary>
    /// UnitAccess, as the library joins it, with the device program as the SV2 encoder it finds
    /// and monitors.
    /// </summary>
    [Collection("Device")]
    public class UnitAccessTests : IClassFixture<EncoderUnit>
    {
        private readonly EncoderUnit unit;
        private readonly CancellationToken token = new CancellationTokenSource(TimeSpan.FromMinutes(1)).Token;

        public UnitAccessTests(EncoderUnit unit)
        {
            this.unit = unit;
        }

        private async Task<UnitAccess> AddUnitAsync(ReportList<UnitProgressSnapshot> reports)
        {
            var access = UnitAccess.Instance;
            access.SV2Credentials = new Credentials { UserName = unit.UserName, Password = unit.Password };
            access.Monitor.RegisterProgress(reports);
            Assert.Equal(UnitDiscoveryState.FoundValidUnit, await access.Monitor.TryAddUnitWithOutcomeAsync(UnitURN.SV2, unit.Uri, token));
            return access;
        }

        [Fact]
        public async Task AddedUnitIsMonitoredWithItsDefaultsAndSeesASettingsChange()
        {
            var reports = new ReportList<UnitProgressSnapshot>();
            using var access = await AddUnitAsync(reports);

            var monitored = await EncoderUnit.WaitForAsync(access.Monitor, u => u.Context is Context && u.DefaultSettings is Settings);
            Assert.Equal(unit.Uuid, monitored.Uuid);
            Assert.True(monitored.IsPresent);
            Assert.Equal(UnitResponsiveness.Responsive, monitored.Responsiveness);
            Assert.Equal(UnitCapabilities.CanEncode, monitored.Capabilities);
            Assert.Equal(((Settings)monitored.DefaultSettings).FriendlyName, monitored.LastKnownFriendlyName);

            var client = unit.CreateServiceClient();
            var settings = client.Get(new ContextRequest()).Context.Settings;
            settings.FriendlyName = "Renamed " + Guid.NewGuid().ToString("N");
            client.Put(new SetSettingsRequest { Settings = settings });

            Assert.True(await EncoderUnit.WaitUntilAsync(() => reports.Items.Any(r => r.ProgressType == UnitSnapshotProgressType.UnitChanged && r.Snapshot.LastKnownFriendlyName == settings.FriendlyName)));
        }

        [Fact]
        public async Task AddressWhereNoUnitAnswersAddsNothing()
        {
            using var access = UnitAccess.Instance;
            // The host answers a ping (loopback) but no unit answers the first contact.
            Assert.Equal(UnitDiscoveryState.FoundIncompatibleUnit, await access.Monitor.TryAddUnitWithOutcomeAsync(UnitURN.SV2, new UnitUri("https://127.0.0.7"), token));
            Assert.Empty(access.Monitor.Units);
        }

        [Fact]
        public async Task ExcludedUnitLeavesTheMonitorAndComesBackWhenRestored()
        {
            var reports = new ReportList<UnitProgressSnapshot>();
            using var access = await AddUnitAsync(reports);

            await access.Monitor.Exclusion.ExcludeUuidAsync(unit.Uuid, token);
            Assert.Empty(access.Monitor.Units);
            Assert.Equal(new[] { unit.Uuid }, access.Monitor.Exclusion.ExcludedUuids);
            Assert.Contains(reports.Items, r => r.ProgressType == UnitSnapshotProgressType.UnitRemoved && r.Snapshot.Uuid == unit.Uuid);

            Assert.True(await access.Monitor.Exclusion.RestoreUuidAsync(unit.Uuid, token));
            Assert.Equal(unit.Uuid, Assert.Single(access.Monitor.Units).Uuid);
            Assert.Equal(2, reports.Items.Count(r => r.ProgressType == UnitSnapshotProgressType.UnitAdded));
        }

        [Fact]
        public async Task RangeScanReportsTheUnitInTheRangeToTheCallerAndTheMonitor()
        {
            using var access = UnitAccess.Instance;
            IPV4AddressRange.TryParse(EncoderUnit.Address + "-127.0.0.7/24", out var range);
            var found = new ReportList<UnitDiscoveryEntry>();
            var scanned = new ReportList<UnitIPProgressInfo>();

            Assert.Equal(1, await access.ScanAddressRangeAsync(range, token, TimeSpan.FromSeconds(2), 4, found, scanned));

            var entry = Assert.Single(found.Items);
            Assert.Equal((UnitURN.SV2, unit.Uuid), (entry.UnitTypeUrn, entry.Uuid));
            Assert.NotNull(await EncoderUnit.WaitForAsync(access.Monitor, u => u.Uuid == unit.Uuid));
            Assert.Contains(scanned.Items, p => p.IPCountScanned == 2 * UnitURN.SupportedURNs.Count - 1);
        }

        [Fact]
        public async Task ContextMarksCarriedToTheNextReadLeaveOutUnchangedSections()
        {
            using var access = UnitAccess.Instance;
            var retriever = new SV2ContextRetriever(unit.Uuid, unit.Uri);
            var first = (Context)await retriever.RetrieveNewContextAsync(token);
            Assert.NotNull(first.Settings);
            Assert.NotNull(first.Info);

            var next = (Context)await retriever.RetrieveNewContextAsync(token);
            Assert.Null(next.Settings);
            Assert.Equal(first.General.BootMark, next.General.BootMark);

            var carried = new SV2ContextRetriever(unit.Uuid, unit.Uri);
            carried.LoadContextRetrieverMarks(retriever.SaveContextRetrieverMarks());
            Assert.Null(((Context)await carried.RetrieveNewContextAsync(token)).Settings);
            Assert.NotNull(((Context)await new SV2ContextRetriever(unit.Uuid, unit.Uri).RetrieveNewContextAsync(token)).Settings);
        }

        [Fact]
        public async Task RecordedMonitoringPlayedBackGivesTheUnitAndItsContext()
        {
            var recording = new StringWriter();
            var access = UnitAccess.Instance;
            await ((UnitsMonitor)access.Monitor).StartRecordingAsync(recording);
            string name;
            using (access = await AddUnitAsync(new ReportList<UnitProgressSnapshot>()))
            {
                name = (await EncoderUnit.WaitForAsync(access.Monitor, u => u.Context is Context)).LastKnownFriendlyName;
                await ((UnitsMonitor)access.Monitor).StopRecordingAsync();
            }

            using var playback = UnitAccess.Instance;
            var reports = new ReportList<UnitProgressSnapshot>();
            playback.Monitor.RegisterProgress(reports);
            ((UnitsMonitor)playback.Monitor).StartPlayback(new StringReader(recording.ToString()), false);

            var played = await EncoderUnit.WaitForAsync(playback.Monitor, u => u.Context is Context context && context.Settings != null);
            Assert.Equal((unit.Uuid, UnitURN.SV2, name), (played.Uuid, played.Urn, played.LastKnownFriendlyName));
            Assert.Equal(UnitSnapshotProgressType.UnitAdded, reports.Items[0].ProgressType);
        }
    }
}
