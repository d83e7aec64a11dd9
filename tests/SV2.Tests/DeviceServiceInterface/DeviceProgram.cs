using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using ServiceStack;
using SV2.Device;
using SV2.Device.Interface;
using SV2.Device.Remoting.Utils.Core;
using SV2.Device.ServiceInterface.Core;
using Xunit;

namespace SV2.Tests.DeviceServiceInterface
{
    /// <summary>
    /// The device program over the device stand-in, joined as its start joins it, with its REST
    /// service on 127.0.0.1 (a free port; a derived fixture names another address) and one user,
    /// and an HTTPS client that accepts the self-signed certificate. Ready once the first statistics are in the context (the context
    /// cache has attached to the device for good).
    /// </summary>
    public class DeviceProgram : IAsyncLifetime
    {
        private readonly string restAddress;
        private RemoteDevice remoteDevice;

        public DeviceProgram() : this("127.0.0.1:0")
        {
        }

        protected DeviceProgram(string restAddress)
        {
            this.restAddress = restAddress;
        }

        public string UserName { get; } = "admin";

        public string Password { get; } = Guid.NewGuid().ToString("N");

        internal LowLevelFrontEnd LowLevelFrontEnd { get; private set; }

        public AppHost Host { get; private set; }

        public HttpClient Client { get; private set; }

        public async Task InitializeAsync()
        {
            LowLevelFrontEnd = new LowLevelFrontEnd(0);
            LowLevelFrontEnd.StartSession();
            var controller = Program.CreatePipelineController(LowLevelFrontEnd);
            LowLevelFrontEnd.StartEventsMonitoring();
            var (pipeline, result) = Program.ApplyDefaultPipeline(LowLevelFrontEnd, controller);
            remoteDevice = Program.CreateRemoteDevice(LowLevelFrontEnd, controller, pipeline, result);
            Host = await Program.HostRestServiceAsync(restAddress, UserName, Password);
            Client = CreateClient(Host);
            for (int i = 0; i < 100 && (await GetAsync("/api/context")).GetProperty("Context").GetProperty("General").GetProperty("StatisticsMark").GetInt64() == 0; i++)
            {
                await Task.Delay(100);
            }
        }

        public async Task DisposeAsync()
        {
            Client.Dispose();
            await Host.DisposeAsync();
            DeviceContextHelper.Instance.Dispose();
            remoteDevice.Dispose();
            LowLevelFrontEnd.Dispose();
        }

        public static HttpClient CreateClient(AppHost host) =>
            new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true }) { BaseAddress = host.BaseUris[0] };

        public async Task<JsonElement> GetAsync(string path)
        {
            var response = await Client.GetAsync(path);
            response.EnsureSuccessStatusCode();
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        /// <summary>
        /// Sends a request signed in as the user (unless signedIn is false) with a JSON body.
        /// </summary>
        public Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string json = null, bool signedIn = true, string password = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            if (signedIn)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{UserName}:{password ?? Password}")));
            }
            return Client.SendAsync(request);
        }

        public async Task<JsonElement> SendForJsonAsync(HttpMethod method, string path, string json = null)
        {
            var response = await SendAsync(method, path, json);
            response.EnsureSuccessStatusCode();
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }
    }
}
