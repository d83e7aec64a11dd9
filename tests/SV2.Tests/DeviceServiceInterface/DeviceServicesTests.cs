/*
 * Calls the device's REST service over HTTPS through one DeviceProgram fixture that every test in
 * the class shares. Because of that sharing, settings changed by one test, such as the gain or the
 * friendly name, remain for the tests that follow. GET requests go out without credentials.
 * Changes go through SendAsync or SendForJsonAsync with Basic credentials. The helpers at the top
 * pull the Context and Result parts out of the JSON answers. One test hosts a second service with
 * another authentication provider. Another test calls the service class directly after clearing
 * the static remote-device reference.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using ServiceStack;
using ServiceStack.Auth;
using SV2.Device.Remoting.Utils.Core;
using SV2.Device.ServiceInterface.Core;
using SV2.Types;
using SV2.WebServiceModel;
using Xunit;

namespace SV2.Tests.DeviceServiceInterface
{
    /// <summary>
    /// The device's REST service over HTTPS, hosted by the device program's own wiring on the
    /// device stand-in.
    /// </summary>
    [Collection("Device")]
    public class DeviceServicesTests : IClassFixture<DeviceProgram>
    {
        private readonly DeviceProgram device;

        public DeviceServicesTests(DeviceProgram device)
        {
            this.device = device;
        }

        private static JsonElement ContextOf(JsonElement response) => response.GetProperty("Context");

        private static string ResultValueOf(JsonElement response) => response.GetProperty("Result").GetProperty("Value").GetString();

        /// <summary>
        /// The first entry of the startable-modules listing. The tests that use it then drive that
        /// module by its ModuleID.
        /// </summary>
        private async Task<string> FirstStreamerIdAsync() =>
            (await device.GetAsync("/api/context/settings/modules/startables")).GetProperty("StartableModulesInfo")[0].GetProperty("ModuleID").GetString();

        [Fact]
        public async Task ContextLeavesOutTheSectionsWhoseMarksTheCallerSendsBack()
        {
            var context = ContextOf(await device.GetAsync("/api/context"));
            var general = context.GetProperty("General");

            Assert.Equal("Encoder", context.GetProperty("Info").GetProperty("DeviceType").GetString());
            Assert.NotEmpty(context.GetProperty("Settings").GetProperty("Pipeline").GetProperty("Modules").EnumerateArray());
            // Only ports 2, 3 and 4 appear among the input dynamic settings, in that order.
            Assert.Equal(new[] { 2, 3, 4 }, context.GetProperty("DynamicSettings").GetProperty("InputsSettings").EnumerateArray().Select(i => i.GetProperty("PortIndex").GetInt32()));
            Assert.NotEmpty(context.GetProperty("Statistics")[0].GetProperty("Thermometers").EnumerateArray());
            Assert.Contains(context.GetProperty("Log").EnumerateArray(), l => l.GetProperty("Message").GetString().StartsWith("Device "));

            // Builds a query that sends back every mark from the first answer, with only the boot
            // mark free to change. For example, with BootMark 7, Marks(7) repeats the current
            // state, while Marks(8) no longer matches the device's boot mark.
            string Marks(long bootMark) => $"/api/context?BootMark={bootMark}&InfoMark={general.GetProperty("InfoMark")}&SettingsMark={general.GetProperty("SettingsMark")}" +
                $"&DynamicSettingsMark={general.GetProperty("DynamicSettingsMark")}&StatisticsMark={general.GetProperty("StatisticsMark")}&LogMark={general.GetProperty("LogMark")}";
            long bootMark = general.GetProperty("BootMark").GetInt64();
            var unchanged = ContextOf(await device.GetAsync(Marks(bootMark)));
            var afterReboot = ContextOf(await device.GetAsync(Marks(bootMark + 1)));

            // When every mark matches, the changeable sections are left out. General is still
            // returned, and it carries the current marks.
            Assert.False(unchanged.TryGetProperty("Info", out _));
            Assert.False(unchanged.TryGetProperty("Settings", out _));
            Assert.False(unchanged.TryGetProperty("DynamicSettings", out _));
            Assert.Equal(general.GetProperty("SettingsMark").GetInt64(), unchanged.GetProperty("General").GetProperty("SettingsMark").GetInt64());
            // When the boot mark does not match, Info and Settings are sent again even though
            // their own marks match.
            Assert.True(afterReboot.TryGetProperty("Info", out _));
            Assert.True(afterReboot.TryGetProperty("Settings", out _));
        }

        [Fact]
        public async Task FriendlyNameDefaultsModulesAndStreamsAreReadWithoutSigningIn()
        {
            var context = ContextOf(await device.GetAsync("/api/context"));
            var defaults = await device.GetAsync("/api/context/default");
            var streams = await device.GetAsync("/api/context/streams");

            Assert.Equal(context.GetProperty("Settings").GetProperty("FriendlyName").GetString(),
                (await device.GetAsync("/api/context/settings/friendly_name")).GetProperty("FriendlyName").GetString());
            // The default friendly name is the product name from the device information of the
            // front end.
            Assert.Equal(device.LowLevelFrontEnd.DeviceInformation.m_szProductName, defaults.GetProperty("Settings").GetProperty("FriendlyName").GetString());
            Assert.Equal(defaults.GetProperty("Settings").GetRawText(), (await device.GetAsync("/api/context/settings/default")).GetRawText());
            Assert.Equal(defaults.GetProperty("DynamicSettings").GetRawText(), (await device.GetAsync("/api/context/dynamicsettings/default")).GetRawText());
            Assert.Equal(context.GetProperty("Settings").GetProperty("Pipeline").GetProperty("Modules").GetRawText(),
                (await device.GetAsync("/api/context/settings/modules")).GetProperty("Modules").GetRawText());
            Assert.Equal(2, (await device.GetAsync("/api/context/settings/modules/startables")).GetProperty("StartableModulesInfo").GetArrayLength());
            // The stream URIs are compared by path only and sorted, so neither the host, the port
            // nor the order in which they are listed matters.
            Assert.Equal(new[] { "/S1", "/S2" }, streams.GetProperty("Streams").EnumerateArray().Select(s => new Uri(s.GetProperty("Uri").GetString()).AbsolutePath).OrderBy(p => p));

            // The service compresses what it answers for callers that accept it.
            var request = new HttpRequestMessage(HttpMethod.Get, "/api/context/settings/friendly_name");
            request.Headers.AcceptEncoding.ParseAdd("gzip");
            // Exactly one content encoding, gzip, is expected when the request says it accepts
            // gzip.
            Assert.Equal("gzip", Assert.Single((await device.Client.SendAsync(request)).Content.Headers.ContentEncoding));
        }

        [Fact]
        public async Task UserActionStopsAndStartsAStreamer()
        {
            var streamer = await FirstStreamerIdAsync();

            // The PUT names the action in the path. The GET routes that follow read back whether
            // the module is stopped or started, and which user action it has.
            var stop = await device.SendForJsonAsync(HttpMethod.Put, $"/api/context/settings/modules/startables/{streamer}/Stop");
            var stopped = await device.GetAsync($"/api/context/settings/modules/startables/{streamer}/stop");
            var action = await device.GetAsync($"/api/context/settings/modules/startables/{streamer}");
            await device.SendForJsonAsync(HttpMethod.Put, $"/api/context/settings/modules/startables/{streamer}/Start");
            var started = await device.GetAsync($"/api/context/settings/modules/startables/{streamer}/start");

            Assert.Equal("Success", ResultValueOf(stop));
            Assert.True(stopped.GetProperty("Stopped").GetBoolean());
            Assert.Equal("Stop", action.GetProperty("UserAction").GetString());
            Assert.True(started.GetProperty("Started").GetBoolean());
        }

        [Fact]
        public async Task AudioLevelsAreSetAndComeBackInTheContext()
        {
            var gain = await device.SendForJsonAsync(HttpMethod.Put, "/api/context/dynamicsettings/inputs/2/gain/75");
            var inputMute = await device.SendForJsonAsync(HttpMethod.Put, "/api/context/dynamicsettings/inputs/2/mute/true");
            var volume = await device.SendForJsonAsync(HttpMethod.Put, "/api/context/dynamicsettings/outputs/2/volume/40");
            var outputMute = await device.SendForJsonAsync(HttpMethod.Put, "/api/context/dynamicsettings/outputs/2/mute/true");

            Assert.Equal(("Success", 75), (ResultValueOf(gain), gain.GetProperty("Gain").GetInt32()));
            Assert.True(inputMute.GetProperty("Mute").GetBoolean());
            Assert.Equal(("Success", 40), (ResultValueOf(volume), volume.GetProperty("Volume").GetInt32()));
            Assert.True(outputMute.GetProperty("Mute").GetBoolean());
            // The volume answer carries the updated context. Its first output entry is port 2,
            // with the volume just set.
            var output = ContextOf(volume).GetProperty("DynamicSettings").GetProperty("OutputsSettings")[0];
            Assert.Equal((2, 40), (output.GetProperty("PortIndex").GetInt32(), output.GetProperty("Volume").GetInt32()));
            // The input gain and mute are checked in a fresh context read, not in the PUT's
            // answer.
            var input = ContextOf(await device.GetAsync("/api/context")).GetProperty("DynamicSettings").GetProperty("InputsSettings")[0];
            Assert.Equal((2, 75, true), (input.GetProperty("PortIndex").GetInt32(), input.GetProperty("Gain").GetInt32(), input.GetProperty("Mute").GetBoolean()));
        }

        [Fact]
        public async Task NewSettingsAreAppliedAndTheirFriendlyNameComesBackInTheNextContext()
        {
            var before = ContextOf(await device.GetAsync("/api/context")).GetProperty("General");
            var defaults = await device.GetAsync("/api/context/settings/default");
            var name = "Studio " + Guid.NewGuid().ToString("N")[..6];
            // The settings as the device wrote them (its own JSON), with another friendly name.
            var settings = defaults.GetRawText().Replace($"\"FriendlyName\":{JsonSerializer.Serialize(defaults.GetProperty("FriendlyName").GetString())}", $"\"FriendlyName\":\"{name}\"");

            var applied = await device.SendForJsonAsync(HttpMethod.Put, "/api/context/settings", $"{{\"Settings\":{settings}}}");
            // Only the boot and settings marks from before are sent. The settings mark has changed
            // since then, so the Settings section comes back.
            var after = ContextOf(await device.GetAsync($"/api/context?BootMark={before.GetProperty("BootMark")}&SettingsMark={before.GetProperty("SettingsMark")}"));

            Assert.True(applied.TryGetProperty("Result", out _));
            Assert.Equal(name, ContextOf(applied).GetProperty("Settings").GetProperty("FriendlyName").GetString());
            Assert.Equal(name, after.GetProperty("Settings").GetProperty("FriendlyName").GetString());
            Assert.True(after.GetProperty("General").GetProperty("SettingsMark").GetInt64() > before.GetProperty("SettingsMark").GetInt64());
            Assert.Equal(name, (await device.GetAsync("/api/context/settings/friendly_name")).GetProperty("FriendlyName").GetString());
        }

        [Fact]
        public async Task EjectOfAnUnknownStorageFails()
        {
            var eject = await device.SendForJsonAsync(HttpMethod.Post, "/api/usb/no-such-drive/eject");

            Assert.False(eject.GetProperty("Result").GetProperty("IsSuccess").GetBoolean());
        }

        [Fact]
        public async Task TimeIsSetToTheCurrentTime()
        {
            var now = DateTime.UtcNow;
            // Every field of the current UTC time is sent as its own number in the JSON body.
            var time = await device.SendForJsonAsync(HttpMethod.Put, "/api/context/general/time",
                $"{{\"Time\":{{\"Year\":{now.Year},\"Month\":{now.Month},\"Day\":{now.Day},\"Hour\":{now.Hour},\"Minute\":{now.Minute},\"Second\":{now.Second},\"Millisecond\":{now.Millisecond}}}}}");

            Assert.Equal("Success", time.GetProperty("Value").GetString());
        }

        [Fact]
        public async Task ChangesAreRefusedWithoutSignInAndValuesOutOfRangeAreReported()
        {
            // signedIn false leaves out the Authorization header altogether.
            var unsigned = await device.SendAsync(HttpMethod.Put, "/api/context/dynamicsettings/inputs/2/gain/60", signedIn: false);
            var wrongPassword = await device.SendAsync(HttpMethod.Post, "/api/usb/no-such-drive/eject", password: "not-the-password");
            // A gain of 101 is refused: it is answered through the Result value, not through an
            // HTTP error status.
            var gain = await device.SendForJsonAsync(HttpMethod.Put, "/api/context/dynamicsettings/inputs/2/gain/101");
            // Month 13 is invalid, and the time request reports it through its own Value field.
            var time = await device.SendForJsonAsync(HttpMethod.Put, "/api/context/general/time", "{\"Time\":{\"Year\":2026,\"Month\":13,\"Day\":1}}");

            Assert.Equal(HttpStatusCode.Unauthorized, unsigned.StatusCode);
            // The 401 answer carries one WWW-Authenticate challenge, with the Basic scheme.
            Assert.Equal("Basic", Assert.Single(unsigned.Headers.WwwAuthenticate).Scheme);
            Assert.Equal("Unauthorized", JsonDocument.Parse(await unsigned.Content.ReadAsStringAsync()).RootElement.GetProperty("ResponseStatus").GetProperty("ErrorCode").GetString());
            Assert.Equal(HttpStatusCode.Unauthorized, wrongPassword.StatusCode);
            Assert.Equal("ParameterOutOfAllowableRange", ResultValueOf(gain));
            Assert.Equal("Error_TimeValueOutOfRange", time.GetProperty("Value").GetString());
        }

        [Fact]
        public async Task ChangesNeedTheCanApplyPermissionButEjectOnlyASignIn()
        {
            // A second host with a single-user provider and the fixture's credentials. Port 0
            // takes any free loopback port, and await using disposes the host when the test ends.
            await using var host = new AppHost(new SingleUserAuthProvider(device.UserName, device.Password), typeof(DeviceServices));
            await host.StartAsync(new[] { new IPEndPoint(IPAddress.Loopback, 0) }, SV2.Device.Program.LoadOrMakeCertificate(new[] { IPAddress.Loopback }));
            using var client = DeviceProgram.CreateClient(host);
            string credentials = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{device.UserName}:{device.Password}"));
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", credentials);

            var gain = await client.PutAsync("/api/context/dynamicsettings/inputs/2/gain/60", null);
            var eject = await client.PostAsync("/api/usb/no-such-drive/eject", null);

            // The user signs in here, yet the gain change is refused with 403. The eject of an
            // unknown drive gets 200, because its failure is reported in the body.
            Assert.Equal(HttpStatusCode.Forbidden, gain.StatusCode);
            Assert.Equal(HttpStatusCode.OK, eject.StatusCode);
        }

        [Fact]
        public void WithoutTheDeviceObjectAnAudioLevelChangeReportsAnInternalError()
        {
            // The remote device is a static value shared with the fixture's service. It is saved
            // here and restored in the finally block, so later tests still have it.
            var remoteDevice = WebServiceUtils.RemoteDevice;
            WebServiceUtils.RemoteDevice = null;
            try
            {
                // The service method is called directly, without HTTP. With no device object
                // present, the result reports Error_InternalRemoting.
                var response = (SetInputGainResponse)new DeviceServices().Put(new SetInputGainRequest { PortIndex = 2, Gain = 50 });

                Assert.Equal(ResultValue.Error_InternalRemoting, response.Result.Value);
            }
            finally
            {
                WebServiceUtils.RemoteDevice = remoteDevice;
            }
        }
    }
}
