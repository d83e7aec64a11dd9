using SV2Client;
using Xunit;

namespace SV2.Tests.UnitFamilies
{
    [Collection("Device")]
    public class ZenreraControllerTests : IClassFixture<UnitFamiliesFixture>
    {
        private readonly UnitFamiliesFixture units;

        public ZenreraControllerTests(UnitFamiliesFixture units)
        {
            this.units = units;
            units.SignIn();
        }

        [Fact]
        public async Task PasswordChangedIsTheOneThenCheckedAndAWrongOneIsRefused()
        {
            var controller = UnitAccess.Instance.ZenreRaController;
            var unit = units.Zenrera;
            const string user = UnitFamiliesFixture.User;
            var newPassword = Guid.NewGuid().ToString("N");

            var changed = await controller.ChangeDevicePasswordAsync(unit.Uuid, unit.UnitUri, user, units.ZenreraPassword, user, newPassword, CancellationToken.None);
            try
            {
                Assert.True(changed.IsSuccess);
                // The test treats a null result from GetUserPrivilegesAsync as the old password
                // being refused.
                Assert.Null(await controller.GetUserPrivilegesAsync(unit.Uuid, unit.UnitUri, user, units.ZenreraPassword, CancellationToken.None));
                Assert.True((await controller.GetUserPrivilegesAsync(unit.Uuid, unit.UnitUri, user, newPassword, CancellationToken.None)).IsAdmin);
            }
            finally
            {
                // Runs in finally, so a failed assertion still restores the password. It
                // authenticates with the new password to set the fixture's one back.
                await controller.ChangeDevicePasswordAsync(unit.Uuid, unit.UnitUri, user, newPassword, user, units.ZenreraPassword, CancellationToken.None);
            }
        }
    }
}
