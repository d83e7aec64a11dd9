// Stand-in (README, "Stand-ins"): a ZenreRa encoder unit, outside the tree. HTTPS on its address,
// port 8443, answering ZenreraController's JSON routes (its context and the fallback ones, the
// active stream's status and settings, the signed-in user, the password, the authentication
// method, reboot) from the state it keeps. Every route needs Basic sign-in as the unit's one user;
// this stand-in has no directory, so it offers basic authentication only.
using System.Net;
using Zenrera.Types;
using Zenrera.WebServiceModel;
using HttpMethods = ServiceStack.HttpMethods;

namespace Units
{
    public sealed class ZenreraUnit : IAsyncDisposable
    {
        public const int Port = 8443;
        private readonly object gate = new object();
        private readonly IPAddress address;
        private readonly UnitWebHost host;
        private readonly StreamSettingsRtsp rtsp = new StreamSettingsRtsp { Port = 554, Name = "live" };
        private string user;
        private string password;
        private int boots = 1;

        /// <summary>A ZenreRa encoder at address whose user is userName/password.</summary>
        public ZenreraUnit(IPAddress address, string userName, string password)
        {
            this.address = address;
            user = userName;
            this.password = password;
            host = new UnitWebHost(address, Port);
            MapRoutes();
        }

        public string Uuid { get; } = Guid.NewGuid().ToString();

        /// <summary>The ZenreRa unit of the program: 127.0.0.4, --zenrera-user and --zenrera-password.</summary>
        public static Task RunAsync(string[] args, CancellationToken stop)
        {
            var (user, password) = (UnitArgs.Value(args, "zenrera-user") ?? "admin", UnitArgs.Value(args, "zenrera-password"));
            if (password == null)
            {
                Console.WriteLine("ZenreRa not started: no --zenrera-password");
                return Task.CompletedTask;
            }
            var unit = new ZenreraUnit(IPAddress.Parse("127.0.0.4"), user, password);
            return UnitArgs.RunAsync($"ZenreRa {unit.Uuid} at https://127.0.0.4:{Port}/ (user {user})", unit.StartAsync, unit, stop);
        }

        public Task StartAsync() => host.StartAsync();

        public ValueTask DisposeAsync() => host.DisposeAsync();

        private void MapRoutes()
        {
            host.Map<GetContext>(HttpMethods.Get, (r, c) => SignedIn(c, () => new Context { ssdpInfo = Ssdp(), deviceInfo = Device(), streamActive = Active() }));
            host.Map<GetSystemSsdpInfoRequest>(HttpMethods.Get, (r, c) => SignedIn(c, Ssdp));
            host.Map<GetDeviceInfoRequest>(HttpMethods.Get, (r, c) => SignedIn(c, Device));
            host.Map<GetSettingsStreamActiveIdRequest>(HttpMethods.Get, (r, c) => SignedIn(c, Active));
            host.Map<GetStreamSettingsStatus>(HttpMethods.Get, (r, c) => SignedIn(c, () => new StreamStatus { Status = "streaming" }));
            host.Map<GetStreamSettingsRtspRequest>(HttpMethods.Get, (r, c) => SignedIn(c, () => rtsp));
            host.Map<GetUserInfoRequest>(HttpMethods.Get, (r, c) => SignedIn(c, () => new UserInfo { Authetication = true, User = user, Password = password }));
            host.Map<SetUserPasswordRequest>(HttpMethods.Post, (r, c) => SignedIn(c, () =>
            {
                if (string.IsNullOrEmpty(r.User) || string.IsNullOrEmpty(r.Password))
                {
                    throw new UnitError(400, "A user and a password are needed.");
                }
                (user, password) = (r.User, r.Password);
                return new Result(ResultValue.Success, nameof(SetUserPasswordRequest));
            }));
            host.Map<GetAuthenticationMethodRequest>(HttpMethods.Get, (r, c) => SignedIn(c, () => new AuthenticationMethod { Auth_method = "basic_auth" }));
            host.Map<SetAuthenticationMethodRequest>(HttpMethods.Post, (r, c) => SignedIn(c, () =>
                r.auth_method == "basic_auth" ? new Result(ResultValue.Success, nameof(SetAuthenticationMethodRequest)) : throw new UnitError(400, "Only basic_auth is offered.")));
            host.Map<RebootRequest>(HttpMethods.Post, (r, c) => SignedIn(c, () =>
            {
                boots++;
                return new UpdateResponse { Result = new CommandResult() };
            }));
        }

        private object SignedIn(UnitCall call, Func<object> handler)
        {
            lock (gate)
            {
                if (call.UserName != user || call.Password != password)
                {
                    throw new UnitError(401);
                }
                return handler();
            }
        }

        private SsdpInfo Ssdp() => new SsdpInfo { Unique_id = Uuid, Friendly_name = "ZenreRa-" + address.ToString().Replace('.', '-'), Model = "ZenreRa encoder stand-in", Ssdp_state = true };

        private DeviceInfo Device() => new DeviceInfo { Model = "ZenreRa encoder stand-in", Serialnumber = Uuid, General = $"boot {boots}", FriendlyName = Ssdp().Friendly_name };

        private static SettingsStreamActive Active() => new SettingsStreamActive { active = "RTSP" };
    }
}
