// Stand-in (README, "Stand-ins"): a Garvevik decoder unit, outside the tree. HTTPS on its address,
// port 443, and the same routes over plain HTTP on port 80 (where a range scan's first contact
// comes), answering GarvevikController's and the Garvevik context retriever's routes in protobuf
// from the state it keeps (the admin password, settings, clock, marks, the failsafe file), the
// first-contact info request, and an FTP server on port 21 (UnitFtpServer, anonymous, a
// temporary folder) into which an upload session's files go before the session ends.
using System.Net;
using Garvevik.Types;
using Garvevik.WebServiceModel;
using HttpMethods = ServiceStack.HttpMethods;

namespace Units
{
    public sealed class GarvevikUnit : IAsyncDisposable
    {
        private const string AdminUser = "admin";
        private const long Capacity = 64 * 1024 * 1024;
        private readonly object gate = new object();
        private readonly IPAddress address;
        private readonly string urn;
        private readonly UnitWebHost host;
        private readonly string ftpRoot = Path.Combine(Path.GetTempPath(), "garvevik-" + Guid.NewGuid().ToString("N"));
        private readonly HashSet<string> uploadSessions = new();
        private UnitFtpServer ftp;
        private string password;
        private DeviceSettingsData settings;
        private DecoderFailsafeInfo failsafe = new DecoderFailsafeInfo { TotalSize = Capacity, FreeSpaceSize = Capacity };
        private SystemTime clock;
        private GeneralData marks = new GeneralData { BootMark = 1, InfoMark = 1, SettingsMark = 1, StatisticsMark = 1, GeneralMark = 1 };

        /// <summary>A Garvevik decoder at address whose admin password is password.</summary>
        public GarvevikUnit(IPAddress address, string urn, string password)
        {
            this.address = address;
            this.urn = urn;
            this.password = password;
            settings = DefaultSettings();
            host = new UnitWebHost(address, 443, plainPort: 80);
            MapRoutes();
        }

        public string Uuid { get; } = Guid.NewGuid().ToString();

        /// <summary>The Garvevik unit of the program: 127.0.0.3 and --garvevik-password.</summary>
        public static Task RunAsync(string[] args, CancellationToken stop)
        {
            var password = UnitArgs.Value(args, "garvevik-password");
            if (password == null)
            {
                Console.WriteLine("Garvevik not started: no --garvevik-password");
                return Task.CompletedTask;
            }
            var unit = new GarvevikUnit(IPAddress.Parse("127.0.0.3"), SV2Client.UnitURN.Garvevik1, password);
            return UnitArgs.RunAsync($"Garvevik {unit.Uuid} at https://127.0.0.3/, http://127.0.0.3/ and ftp://127.0.0.3/", unit.StartAsync, unit, stop);
        }

        public async Task StartAsync()
        {
            Directory.CreateDirectory(ftpRoot);
            ftp = await UnitFtpServer.StartAsync(address, ftpRoot);
            await host.StartAsync();
        }

        public async ValueTask DisposeAsync()
        {
            await host.DisposeAsync();
            if (ftp != null)
            {
                await ftp.DisposeAsync();
            }
            if (Directory.Exists(ftpRoot))
            {
                Directory.Delete(ftpRoot, true);
            }
        }

        private void MapRoutes()
        {
            // First contact and the monitor's context need no sign-in.
            host.Map<InfoRequest>(HttpMethods.Get, (r, c) => new InfoRequestResponse { UnitTypeUrn = urn, ProductUuid = Uuid, PresentOnNetwork = true });
            host.Map<ContextRequest>(HttpMethods.Get, (r, c) =>
            {
                lock (gate)
                {
                    return new ContextRequestResponse { ContextData = ContextFor(r), Result = Success(ResultSource.Uninitialized) };
                }
            });
            host.Map<GetUserRoleRequest>(HttpMethods.Get, (r, c) => SignedIn(c, () =>
                r.Username == AdminUser ? new GetUserRoleRequestResponse { Role = UserRole.Administrator } : throw new UnitError(404, $"No user {r.Username}.")));
            host.Map<SetUserAccessCodeRequest>(HttpMethods.Patch, (r, c) => SignedIn(c, () =>
            {
                if (r.Username != AdminUser || string.IsNullOrEmpty(r.AccessCode))
                {
                    return new Result(ResultValue.OperationInvalid, ResultSource.Uninitialized, $"No access code set for {r.Username}.");
                }
                password = r.AccessCode;
                marks.GeneralMark++;
                return Success(ResultSource.Uninitialized);
            }));
            host.Map<GetDefaultSettingsRequest>(HttpMethods.Get, (r, c) => SignedIn(c, () => new GetDeviceSettingsRequestResponse { Settings = DefaultSettings(), Result = Success(ResultSource.Uninitialized) }));
            host.Map<SetSettingsRequest>(HttpMethods.Put, (r, c) => SignedIn(c, () =>
            {
                settings = r.UnitSettings ?? throw new UnitError(400, "No settings.");
                marks.SettingsMark++;
                return new SetSettingsRequestResponse { Results = { Success(ResultSource.Uninitialized) }, ContextData = ContextFor(new ContextRequest()) };
            }));
            host.Map<TimeRequest>(HttpMethods.Put, (r, c) => SignedIn(c, () =>
            {
                clock = r.Time;
                marks.GeneralMark++;
                return Success(ResultSource.Uninitialized);
            }));
            host.Map<CommandReboot>(HttpMethods.Post, (r, c) => SignedIn(c, () =>
            {
                marks = new GeneralData { BootMark = marks.BootMark + 1, InfoMark = 1, SettingsMark = 1, StatisticsMark = 1, GeneralMark = 1 };
                return Success(ResultSource.Reboot);
            }));
            host.Map<BeginFileUpload>(HttpMethods.Post, (r, c) => SignedIn(c, () =>
            {
                var key = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(Path.Combine(ftpRoot, key));
                uploadSessions.Add(key);
                return new BeginFileUploadResponse { SessionKey = key, UploadFolder = key, Results = { Success(ResultSource.Uninitialized) } };
            }));
            host.Map<EndFileUpload>(HttpMethods.Post, (r, c) => SignedIn(c, () => new EndFileUploadResponse { Results = { EndUpload(r.SessionKey) }, ContextData = ContextFor(new ContextRequest()) }));
            host.Map<DeleteFiles>(HttpMethods.Delete, (r, c) => SignedIn(c, () =>
            {
                foreach (var file in Directory.GetFiles(ftpRoot))
                {
                    File.Delete(file);
                }
                failsafe = new DecoderFailsafeInfo { TotalSize = Capacity, FreeSpaceSize = Capacity };
                marks.InfoMark++;
                return new DeleteFilesResponse { Results = { Success(ResultSource.Uninitialized) }, ContextData = ContextFor(new ContextRequest()) };
            }));
        }

        /// <summary>
        /// Ends an upload session: the file uploaded into its folder becomes the failsafe file.
        /// </summary>
        private Result EndUpload(string sessionKey)
        {
            if (sessionKey == null || !uploadSessions.Remove(sessionKey))
            {
                return new Result(ResultValue.OperationInvalid, ResultSource.Uninitialized, $"No upload session {sessionKey}.");
            }
            var folder = Path.Combine(ftpRoot, sessionKey);
            var uploaded = Directory.GetFiles(folder).Select(f => new FileInfo(f)).OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
            if (uploaded == null)
            {
                Directory.Delete(folder, true);
                return new Result(ResultValue.OperationFailed, ResultSource.Uninitialized, "Nothing was uploaded.");
            }
            foreach (var file in Directory.GetFiles(ftpRoot))
            {
                File.Delete(file);
            }
            uploaded.MoveTo(Path.Combine(ftpRoot, uploaded.Name));
            Directory.Delete(folder, true);
            failsafe = new DecoderFailsafeInfo { Active = true, FileName = uploaded.Name, FileSize = uploaded.Length, TotalSize = Capacity, FreeSpaceSize = Capacity - uploaded.Length };
            marks.InfoMark++;
            return Success(ResultSource.Uninitialized);
        }

        /// <summary>Runs a handler on the kept state when the request signs in as admin with the password.</summary>
        private object SignedIn(UnitCall call, Func<object> handler)
        {
            lock (gate)
            {
                if (call.UserName != AdminUser || call.Password != password)
                {
                    throw new UnitError(401);
                }
                return handler();
            }
        }

        private static Result Success(ResultSource source) => new Result(ResultValue.Success, source);

        /// <summary>The context: each part whose mark moved since the caller's (all of it after a reboot).</summary>
        private ContextData ContextFor(ContextRequest callerMarks)
        {
            var all = callerMarks.BootMark != marks.BootMark;
            var info = new DecoderInfoData { DeviceType = DeviceType.Decoder, SerialNumber = Uuid, FailsafeInfo = failsafe };
            marks.Time = clock;
            return new ContextData
            {
                General = (GeneralData)marks.DeepClone(),
                Info = all || callerMarks.InfoMark != marks.InfoMark ? info : null,
                Settings = all || callerMarks.SettingsMark != marks.SettingsMark ? settings : null,
                Statistics = all || callerMarks.StatisticsMark != marks.StatisticsMark ? new DeviceStatistics[] { new DecoderStatistics { Mark = marks.StatisticsMark } } : null,
            };
        }

        private DeviceSettingsData DefaultSettings() => new DecoderSettingsData { FriendlyName = "Garvevik-" + address.ToString().Replace('.', '-') };
    }
}
