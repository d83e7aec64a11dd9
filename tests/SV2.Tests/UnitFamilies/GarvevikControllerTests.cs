/*
 * Runs GarvevikController and FtpCommunication against the Garvevik unit held by
 * UnitFamiliesFixture, which xUnit shares across this class's tests. The constructor signs in
 * again before every test, so a test that clears the stored password cannot leave the next one
 * signed out. The Device collection keeps these tests from running alongside the device tests.
 */
using Garvevik.Types;
using SV2Client;
using Xunit;

namespace SV2.Tests.UnitFamilies
{
    [Collection("Device")]
    public class GarvevikControllerTests : IClassFixture<UnitFamiliesFixture>
    {
        private readonly UnitFamiliesFixture units;

        public GarvevikControllerTests(UnitFamiliesFixture units)
        {
            this.units = units;
            units.SignIn();
        }

        [Fact]
        public async Task SettingsAppliedComeBackInTheMonitoredContext()
        {
            var unit = units.Garvevik;
            // The settings are cloned so the unit's context object is not changed before the
            // controller applies them.
            var settings = (DeviceSettingsData)((ContextData)unit.Context).Settings.DeepClone();
            // A fresh GUID makes the name unique, so a match below cannot come from an earlier
            // run.
            settings.FriendlyName = "Garvevik " + Guid.NewGuid().ToString("N");

            var (results, snapshot) = await UnitAccess.Instance.GarvevikController.SetSettingsAsync(unit.Uuid, unit.UnitUri, settings, CancellationToken.None);

            Assert.True(results.IsCompleteSuccess());
            // The snapshot returned by SetSettingsAsync must already carry the new name.
            Assert.Equal(settings.FriendlyName, ((ContextData)snapshot.Context).Settings.FriendlyName);
            // The predicate on LastKnownFriendlyName ties the monitored state to this test's name.
            await UnitFamiliesFixture.SnapshotAsync(unit.Uuid, u => u.LastKnownFriendlyName == settings.FriendlyName);
        }

        [Fact]
        public async Task APasswordIsCheckedBeforeOneIsStored()
        {
            // With the stored password cleared, the call can only succeed with the password passed
            // to it.
            UnitAccess.Instance.GarvevikPassword = null;
            try
            {
                var privileges = await UnitAccess.Instance.GarvevikController.GetUserPrivilegesAsync(units.Garvevik.Uuid, units.Garvevik.UnitUri, units.GarvevikPassword, CancellationToken.None);

                // privileges?.IsAdmin is a nullable bool, so a null result fails just like false.
                Assert.True(privileges?.IsAdmin);
            }
            finally
            {
                // Signing in again restores the stored password for later tests.
                units.SignIn();
            }
        }

        [Fact]
        public async Task UploadOfAMissingFileFails()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");

            // The file name is a fresh GUID, so the file does not exist and the upload reports
            // false.
            Assert.False(await FtpCommunication.SendFileAsync(missing, $"ftp://{units.Garvevik.UnitUri.Primary.Host}/failsafe.png", null));
        }

        [Fact]
        public async Task UploadToAPortNoServerListensOnFailsAfterAFewAttempts()
        {
            string local = Path.GetTempFileName();
            try
            {
                // Port 1 is used so no FTP server answers.
                var upload = FtpCommunication.SendFileAsync(local, $"ftp://{units.Garvevik.UnitUri.Primary.Host}:1/failsafe.png", null);

                // The upload must finish within 30 s, before the delay does.
                Assert.Same(upload, await Task.WhenAny(upload, Task.Delay(TimeSpan.FromSeconds(30))));
                Assert.False(await upload);
            }
            finally
            {
                File.Delete(local);
            }
        }
    }
}
