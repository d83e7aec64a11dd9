using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Matrox;
using Newtonsoft.Json;
using Sv2Updater;
using Units;
using Xunit;
using Status = Sv2Updater.WebUpdaterClient.Status;

namespace SV2.Tests.Updater
{
    /// <summary>
    /// WebUpdaterClient against the updater service stand-in (stubs/units) on 127.0.0.5, started
    /// anew for each test. The client keeps the manifest it read in a static list, so the tests of
    /// this class run one at a time and clear it.
    /// </summary>
    public class WebUpdaterClientTests : IAsyncLifetime
    {
        private const string Address = "127.0.0.5";
        private const string User = "admin";
        private readonly string password = Guid.NewGuid().ToString("N");
        /// <summary>
        /// The trailing separator is needed because file paths are built by plain concatenation,
        /// such as sourceFolder + "firmware.bin".
        /// </summary>
        private readonly string sourceFolder = Directory.CreateTempSubdirectory("updater-source-").FullName + Path.DirectorySeparatorChar;
        private UpdaterService unit;

        public async Task InitializeAsync()
        {
            // Cleared at both start and end, so no test reads a manifest another test left in the
            // static list.
            WebUpdaterClient.ClearList();
            unit = new UpdaterService(IPAddress.Parse(Address), User, password);
            await unit.StartAsync();
        }

        public async Task DisposeAsync()
        {
            WebUpdaterClient.ClearList();
            await unit.DisposeAsync();
            Directory.Delete(sourceFolder, true);
        }

        [Fact]
        public void ContactFindsThePackageThenCopiesItOverHttpAndOverFtpAndUpdates()
        {
            WritePackage();

            WebUpdaterClient client = Contact();
            Assert.Equal(Status.RequiresUpdate, client.DeviceStatus);
            Assert.Equal(11, client.WebServiceVersion.CurrentVersion);
            Assert.Equal("SV2PCB-0102", client.PcbNumber);
            Assert.Equal("1.0.0", client.Version);

            Assert.True(client.CopyPackage(false, true));
            // The MD5 and size of the local firmware.bin are computed and compared with what the
            // unit reports for the copied file, showing the copy arrived whole.
            MatroxSv2FirmwareComponents.GetFileInfo(sourceFolder + "firmware.bin", false, out long size, out string md5, true);
            Assert.Equal(md5, client.GetFileMd5("firmware.bin"));
            Assert.Equal(size, client.GetFileSize("firmware.bin"));

            // After a reset drops the received files, the update copies them over FTP.
            Assert.Equal(Status.Success, client.Reset());
            Assert.Equal(Status.Success, client.Lock());
            Assert.True(client.StartUpdateProcess(0));
            // The last log line about a transfer session must name FTP.
            Assert.Contains("FTP transfer session", client.GetLog().Last(line => line.Contains("transfer session")));

            // A fresh client, built after the update, is expected to see the unit on the offered
            // 2.0.0 and therefore UpToDate.
            WebUpdaterClient updated = Contact();
            Assert.Equal(Status.UpToDate, updated.DeviceStatus);
            Assert.Equal("2.0.0", updated.Version);
        }

        [Theory]
        [InlineData("Other Manufacturer", "SV2PCB", "", 1, 3, "2.0.0", Status.Unsupported)]
        [InlineData("", "SV2PCB", "", 1, 3, "2.0.0", Status.RequiresUpdate)]
        [InlineData("Example Manufacturer", "SV2PCB:4D31", "", 1, 3, "2.0.0", Status.RequiresUpdate)]
        [InlineData("Example Manufacturer", "SV2PCB:4D32", "", 1, 3, "2.0.0", Status.Unsupported)]
        [InlineData("Example Manufacturer", "DECPCB", "", 1, 3, "2.0.0", Status.Unsupported)]
        [InlineData("Example Manufacturer", "SV2PCB", "SV2PCB-0102", 1, 3, "2.0.0", Status.Unsupported)]
        [InlineData("Example Manufacturer", "SV2PCB", "", 3, 5, "2.0.0", Status.Unsupported)]
        [InlineData("Example Manufacturer", "SV2PCB", "", 1, 3, "1.0.0", Status.UpToDate)]
        public void ManifestMatchesTheUnitByManufacturerProductRevisionAndHardwareVersion(string manufacturer, string productIdentifier, string excludedPcbRevision,
            int minimumHardwareVersion, int maximumHardwareVersion, string firmwareVersion, Status expected)
        {
            WritePackage(manufacturer, productIdentifier, excludedPcbRevision, minimumHardwareVersion, maximumHardwareVersion, firmwareVersion);

            WebUpdaterClient client = Contact();

            Assert.Equal(expected, client.DeviceStatus);
            // SupportedProduct is expected true for every status but Unsupported.
            Assert.Equal(expected != Status.Unsupported, client.SupportedProduct);
        }

        [Fact]
        public async Task UnitLockedByAnotherHostOrAWrongPasswordRefusesTheUpdate()
        {
            WritePackage();
            Assert.Equal(Status.Unauthorized, Contact("not-the-password").DeviceStatus);

            using (HttpClient otherHost = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator }))
            {
                otherHost.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(User + ":" + password)));
                HttpResponseMessage response = await otherHost.PostAsync("https://" + Address + "/api/updater/lock", new StringContent("{\"hostAddress\":\"other-host\"}"));
                Assert.Contains("Success", await response.Content.ReadAsStringAsync());
            }

            WebUpdaterClient client = Contact();
            Assert.Equal(Status.Locked, client.DeviceStatus);
            // Unlock is expected to return Locked, since the lock belongs to the other host, and
            // the update must not start.
            Assert.Equal(Status.Locked, client.Unlock());
            Assert.False(client.StartUpdateProcess(0));
        }

        [Fact]
        public async Task CopyEndsWhenAPackageFileIsMissing()
        {
            WritePackage();
            // Removes the WEBUI component's file while the manifest still lists it.
            File.Delete(sourceFolder + "webui.bin");
            WebUpdaterClient client = Contact();

            // Runs on a pool thread with a 30-second bound, so a copy that never ends fails the
            // test through WaitAsync's TimeoutException instead of hanging.
            Assert.False(await Task.Run(() => client.CopyPackage(false, true)).WaitAsync(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public async Task UnreachableUnitRunsNoUpdate()
        {
            WebUpdaterClient client = new WebUpdaterClient(Address + ":1", User, MatroxCommon.GetSecureString(password), sourceFolder);
            Assert.Equal(Status.Incompatible, client.DeviceStatus);

            await Task.Run(() => client.UpdateWebServiceVersion()).WaitAsync(TimeSpan.FromSeconds(30));
            // With no answer, the web service version is expected to stay at −1.
            Assert.Equal(-1, client.WebServiceVersion.CurrentVersion);
        }

        private WebUpdaterClient Contact(string password = null)
        {
            // The constructor takes the password in GetSecureString's form. A null argument means
            // the test's real password.
            return new WebUpdaterClient(Address, User, MatroxCommon.GetSecureString(password ?? this.password), sourceFolder);
        }

        /// <summary>
        /// A manifest with one package (FIRMWARE primary, WEBUI secondary) and its two files; the
        /// stand-in unit is SV2PCB-0102, subsystem 4d31, hardware version 2, firmware 1.0.0.
        /// </summary>
        private void WritePackage(string manufacturer = "Example Manufacturer", string productIdentifier = "SV2PCB:4D31", string excludedPcbRevision = "SV2PCB-0100",
            int minimumHardwareVersion = 1, int maximumHardwareVersion = 3, string firmwareVersion = "2.0.0")
        {
            MatroxSv2FirmwareComponents.UpdatePackageContents package = new MatroxSv2FirmwareComponents.UpdatePackageContents
            {
                Manufacturer = manufacturer,
                ProductIdentifierList = { productIdentifier },
                MinimumHardwareVersion = minimumHardwareVersion,
                MaximumHardwareVersion = maximumHardwareVersion,
                FirmwareComponentList =
                {
                    new MatroxSv2FirmwareComponents.FirmwareComponent { Name = "FIRMWARE", ComponentImportance = MatroxSv2FirmwareComponents.Importance.Primary, VersionList = { firmwareVersion }, FileList = { "firmware.bin" } },
                    new MatroxSv2FirmwareComponents.FirmwareComponent { Name = "WEBUI", ComponentImportance = MatroxSv2FirmwareComponents.Importance.Secondary, VersionList = { "2.0.0" }, FileList = { "webui.bin" } },
                },
            };
            if (excludedPcbRevision != "")
            {
                package.ExcludedPcbRevisionList.Add(excludedPcbRevision);
            }
            // The manifest is a JSON array holding this single package, written under
            // ContentsFileName.
            File.WriteAllText(sourceFolder + MatroxSv2FirmwareComponents.ContentsFileName, JsonConvert.SerializeObject(new[] { package }));
            // The firmware file's text includes its version, so packages of different versions
            // have different bytes and MD5s.
            File.WriteAllText(sourceFolder + "firmware.bin", "firmware " + firmwareVersion);
            File.WriteAllText(sourceFolder + "webui.bin", "web interface 2.0.0");
        }
    }
}
