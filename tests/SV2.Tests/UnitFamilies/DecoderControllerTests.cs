using System.Net;
using System.Security.Cryptography;
using SV2.Types;
using SV2.WebServiceModel;
using SV2Client;
using Units;
using Xunit;
using static SV2Client.SV2DecController;

namespace SV2.Tests.UnitFamilies
{
    [Collection("Device")]
    public class DecoderControllerTests : IClassFixture<UnitFamiliesFixture>, IDisposable
    {
        /// <summary>
        /// 64 KiB parts. The round-trip file is 2 × 65,536 + 123 = 131,195 bytes, so it takes two
        /// full parts and a 123-byte remainder. The cancelled file is exactly three parts.
        /// </summary>
        private const ulong PartSize = 64 * 1024;
        private readonly UnitFamiliesFixture units;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, which
        /// Dispose removes with its contents.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("decoder-tests-").FullName;

        public DecoderControllerTests(UnitFamiliesFixture units)
        {
            this.units = units;
            // UnitAccess is shared by every class in the "Device" collection, so credentials
            // another class may have set are replaced with this fixture's before each test.
            units.SignIn();
        }

        private static SV2DecController Controller => UnitAccess.Instance.SV2DecController;

        private UnitSnapshot Unit => units.Decoder;

        public void Dispose() => Directory.Delete(folder, true);

        private string LocalFile(string name, int length)
        {
            var path = Path.Combine(folder, name);
            // Byte i is (i × 31 + 7) truncated to a byte. For example, i = 0, 1, 2 give 7, 38, 69,
            // and i = 9 gives 286 − 256 = 30.
            File.WriteAllBytes(path, Enumerable.Range(0, length).Select(i => (byte)(i * 31 + 7)).ToArray());
            return path;
        }

        [Fact]
        public async Task FileUploadedInPartsIsListedAndDownloadsBackTheSame()
        {
            var local = LocalFile("clip.bin", (int)(PartSize * 2 + 123));

            // The file is uploaded, looked up, downloaded to copy.bin and deleted before any
            // assertion runs, so a failing assertion doesn't leave clip.bin on the shared unit.
            var upload = await Controller.UploadLocalFilesAsync(Unit.Uuid, Unit.UnitUri, new List<FileUploadInfo> { new FileUploadInfo(local, "clip.bin") }, PartSize, null);
            var remote = (await Controller.GetFileInLocalStorageAsync(Unit.Uuid, Unit.UnitUri, "clip.bin")).File;
            var copy = Path.Combine(folder, "copy.bin");
            var download = await Controller.DownloadLocalFilesAsync(Unit.Uuid, Unit.UnitUri, new List<FileDownloadInfo> { new FileDownloadInfo(remote, copy) }, PartSize, null);
            await Controller.DeleteFileAsync(Unit.Uuid, Unit.UnitUri, "clip.bin");

            Assert.True(upload.IsSuccess);
            Assert.Equal(new FileInfo(local).Length, remote.FileSize);
            Assert.True(download.IsSuccess);
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(copy));
        }

        [Fact]
        public async Task UploadLargerThanTheFreeSpaceSendsNothing()
        {
            var local = Path.Combine(folder, "huge.bin");
            using (var file = File.Create(local))
            {
                // SetLength makes a 65 MiB file without writing its contents. The test expects
                // that size to exceed the unit's free space.
                file.SetLength(65 * 1024 * 1024);
            }

            var error = await Assert.ThrowsAsync<AggregateException>(() => Controller.UploadLocalFilesAsync(Unit.Uuid, Unit.UnitUri, new List<FileUploadInfo> { new FileUploadInfo(local, "huge.bin") }, PartSize, null));

            // The refusal is expected as an AggregateException around one IOException whose Data
            // holds the "NotEnoughAvailableSpace" key. The unit's listing must show no huge.bin
            // afterwards.
            Assert.True(Assert.IsType<IOException>(Assert.Single(error.InnerExceptions)).Data.Contains("NotEnoughAvailableSpace"));
            Assert.DoesNotContain((await Controller.GetListOfFilesInLocalStorageAsync(Unit.Uuid, Unit.UnitUri)).Files, f => f.Uri.AbsolutePath.EndsWith("/huge.bin"));
        }

        [Fact]
        public async Task CancelledUploadEndsCancelledAndLeavesNoPartOnTheUnit()
        {
            var local = LocalFile("cancelled.bin", (int)(PartSize * 3));
            using var cancel = new CancellationTokenSource();
            // Free space is read before the upload, so an unchanged figure after cancelling shows
            // that no part was left taking space on the unit.
            var freeBefore = (await Controller.GetListOfFilesInLocalStorageAsync(Unit.Uuid, Unit.UnitUri)).TotalSizeAvailable;

            // CancelOnReport cancels the same token the upload runs with. The cancellation is
            // expected as an OperationCanceled result value, not an exception.
            var result = await Controller.UploadLocalFilesAsync(Unit.Uuid, Unit.UnitUri, new List<FileUploadInfo> { new FileUploadInfo(local, "cancelled.bin") }, PartSize, new CancelOnReport(cancel), cancel.Token);

            Assert.Equal(ResultValue.OperationCanceled, result.Value);
            Assert.Equal(freeBefore, (await Controller.GetListOfFilesInLocalStorageAsync(Unit.Uuid, Unit.UnitUri)).TotalSizeAvailable);
        }

        [Fact]
        public async Task PartWhoseChecksumDoesNotMatchFailsTheDownloadAndLeavesNoLocalFile()
        {
            var body = new byte[] { 1, 2, 3, 4 };
            await using var unit = new UnitWebHost(IPAddress.Parse("127.0.0.2"), 8444);
            // The host answers the part request with four bytes but sends a Content-MD5 computed
            // over the single byte 9, in BitConverter's dash-separated hex, so body and header
            // can't agree.
            unit.MapRaw("GET", "/json/reply/GetPartNRequest", async (v, c) =>
            {
                c.Http.Response.Headers["Content-MD5"] = BitConverter.ToString(MD5.HashData(new byte[] { 9 }));
                await c.Http.Response.Body.WriteAsync(body);
            });
            await unit.StartAsync();
            // The remote entry is built by hand rather than listed, and points at the ad hoc host.
            // FileSize 4 is far below PartSize, so one part request covers it.
            var remote = new SV2.Types.Decoder.ContextDetails.MediaInformationLocalStorage { Uri = new Uri("https://127.0.0.2:8444/api/decoder/localStorage/part.bin"), FileSize = body.Length };
            var copy = Path.Combine(folder, "part.bin");

            var error = await Assert.ThrowsAsync<AggregateException>(() => Controller.DownloadLocalFilesAsync(Unit.Uuid, new UnitUri("https://127.0.0.2:8444/"), new List<FileDownloadInfo> { new FileDownloadInfo(remote, copy) }, PartSize, null));

            Assert.IsType<IOException>(Assert.Single(error.InnerExceptions));
            // Besides the single IOException, no file may remain at the copy's path.
            Assert.False(File.Exists(copy));
        }

        [Fact]
        public async Task WrongPasswordFailsAuthenticationAndAsksForCredentialsWhileAUserWithoutRightsIsDenied()
        {
            var asked = 0;
            // Counts how often ValidateCredentialsRequested fires. The handler is detached in
            // finally because the controller is shared, and it would otherwise keep counting in
            // later tests.
            EventHandler ask = (sender, e) => asked++;
            Controller.ValidateCredentialsRequested += ask;
            try
            {
                // A fresh GUID in the name keeps each run's operator distinct from users that
                // earlier runs may have left on the unit.
                var operatorUser = new UserEdition { User = new User { Name = "operator-" + Guid.NewGuid().ToString("N") }, Password = "operator password" };
                var (added, users) = await Controller.SetUsersAsync(Unit.Uuid, Unit.UnitUri, new List<UserEdition> { operatorUser }, CancellationToken.None);

                // Admin with a wrong password is expected to fail authentication and raise the
                // credentials request exactly once. The operator, with its own correct password,
                // is expected to be denied changing admin's password.
                var wrong = await Controller.ChangeUserPasswordAsync(Unit.Uuid, Unit.UnitUri, new Credentials(UnitFamiliesFixture.User, "wrong"), UnitFamiliesFixture.User, "new", CancellationToken.None);
                var denied = await Controller.ChangeUserPasswordAsync(Unit.Uuid, Unit.UnitUri, new Credentials(operatorUser.User.Name, operatorUser.Password), UnitFamiliesFixture.User, "new", CancellationToken.None);

                Assert.True(added.IsSuccess);
                Assert.Contains(users, u => u.Name == operatorUser.User.Name);
                Assert.Equal(ResultValue.AuthenticationFailed, wrong.Value);
                Assert.Equal(1, asked);
                Assert.Equal(ResultValue.AuthenticationPermissionDenied, denied.Value);
                // Neither change went through, so the controller's own admin credentials are
                // expected to still authorize.
                Assert.True((await Controller.GetUserPrivilegesAsync(Unit.Uuid, Unit.UnitUri, CancellationToken.None)).IsAuthorized);
            }
            finally
            {
                Controller.ValidateCredentialsRequested -= ask;
            }
        }

        [Fact]
        public async Task EmptyAnswerIsReportedAsSuch()
        {
            await using var unit = new UnitWebHost(IPAddress.Parse("127.0.0.2"), 8444);
            // Returning null from the handler gives an answer with no body, which SetTimeAsync is
            // expected to report as WebResponseEmpty.
            unit.Map<TimeRequest>("PUT", (r, c) => null);
            await unit.StartAsync();

            var result = await Controller.SetTimeAsync(Unit.Uuid, new UnitUri("https://127.0.0.2:8444/"), new SystemTime(DateTime.UtcNow), CancellationToken.None);

            Assert.Equal(ResultValue.WebResponseEmpty, result.Value);
        }

        /// <summary>Cancels as soon as the first part is reported sent.</summary>
        private sealed class CancelOnReport : IProgress<DownloadFileProgressInfo>
        {
            private readonly CancellationTokenSource cancel;

            public CancelOnReport(CancellationTokenSource cancel) => this.cancel = cancel;

            public void Report(DownloadFileProgressInfo value)
            {
                // Only a report with bytes past zero cancels. Later reports call Cancel again,
                // which is a no-op on an already cancelled source.
                if (value.FileBytesReceived > 0)
                {
                    cancel.Cancel();
                }
            }
        }
    }
}
