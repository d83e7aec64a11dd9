// Stand-in (README, "Stand-ins"): an SV2 decoder unit, outside the tree. HTTPS on its address, port
// 443, answering the routes of SV2DecController and of the decoder's context retriever from the
// state it keeps (users and passwords, settings, clock, logs, local storage), and the unicast SSDP
// first contact on UDP 11900 at the same address. A user that is not an administrator may read but
// not change; wrong credentials get 401 with the LDAP code 49, as the unit's sign-in does.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using HttpMethods = ServiceStack.HttpMethods;
using ServiceStack;
using SV2.Types;
using SV2.Types.Decoder;
using SV2.Types.Decoder.ContextDetails;
using SV2.Types.Decoder.Extensions;
using SV2.WebServiceModel;
using SV2.WebServiceModel.Decoder;
using SV2.WebServiceModel.LocalStorage;
using Context = SV2.Types.Decoder.Context;
using Information = SV2.Types.Decoder.ContextDetails.Information;
using Settings = SV2.Types.Decoder.ContextDetails.Settings;
using Statistics = SV2.Types.Decoder.ContextDetails.Statistics;
using SetSettingsRequest = SV2.WebServiceModel.Decoder.SetSettingsRequest;
using GetDefaultSettingsRequest = SV2.WebServiceModel.Decoder.GetDefaultSettingsRequest;
using RebootRequest = SV2.WebServiceModel.Decoder.RebootRequest;

namespace Units
{
    public sealed class DecoderUnit : IAsyncDisposable
    {
        public const int SsdpPort = 11900;
        private const ulong Capacity = 64 * 1024 * 1024;
        private readonly object gate = new object();
        private readonly IPAddress address;
        private readonly string urn;
        private readonly UnitWebHost host;
        private readonly Dictionary<string, (string Password, User User)> users = new();
        private readonly List<string> log = new();
        private readonly Dictionary<Guid, string> logPackages = new();
        private readonly Dictionary<string, List<byte[]>> storedFiles = new();
        private readonly Dictionary<string, (string Filename, SortedDictionary<int, byte[]> Parts)> uploads = new();
        private Settings settings;
        private Dictionary<Uri, Credentials> streamCredentials = new();
        private SystemTime clock;
        private Context cache;
        private ulong boots;
        private UdpClient ssdp;
        private Task ssdpLoop;

        /// <summary>A decoder at address with one administrator, userName/password.</summary>
        public DecoderUnit(IPAddress address, string urn, string userName, string password)
        {
            this.address = address;
            this.urn = urn;
            users[userName] = (password, new User { Name = userName, IsAdmin = true });
            settings = DefaultSettings();
            cache = NewCache();
            host = new UnitWebHost(address, 443);
            MapRoutes();
        }

        public string Uuid { get; } = Guid.NewGuid().ToString();

        /// <summary>The decoder of the program: 127.0.0.2, --decoder-user and --decoder-password.</summary>
        public static Task RunAsync(string[] args, CancellationToken stop)
        {
            var (user, password) = (UnitArgs.Value(args, "decoder-user") ?? "admin", UnitArgs.Value(args, "decoder-password"));
            if (password == null)
            {
                Console.WriteLine("SV2 decoder not started: no --decoder-password");
                return Task.CompletedTask;
            }
            var unit = new DecoderUnit(IPAddress.Parse("127.0.0.2"), SV2Client.UnitURN.SV2Dec, user, password);
            return UnitArgs.RunAsync($"SV2 decoder {unit.Uuid} at https://127.0.0.2/ (user {user})", unit.StartAsync, unit, stop);
        }

        public async Task StartAsync()
        {
            await host.StartAsync();
            ssdp = new UdpClient(new IPEndPoint(address, SsdpPort));
            ssdpLoop = AnswerSsdpAsync();
        }

        public async ValueTask DisposeAsync()
        {
            ssdp?.Dispose();
            if (ssdpLoop != null)
            {
                await ssdpLoop;
            }
            await host.DisposeAsync();
        }

        private void MapRoutes()
        {
            // The context is read without signing in, as the monitor does.
            host.Map<DecoderContextRequest>(HttpMethods.Get, (r, c) => { lock (gate) { return new DecoderContextResponse { Context = ContextFor(r.MarkMap) }; } });
            host.Map<UserAccessRequest>(HttpMethods.Get, (r, c) => Locked(c, false, user => new UserAccessResponse { IsAdmin = user.IsAdmin, IsDefaultAdmin = user.IsDefaultAdmin, Permissions = user.Permissions }));
            host.Map<GetDefaultSettingsRequest>(HttpMethods.Get, (r, c) => Locked(c, false, user => new GetDefaultSettingsResponse { Settings = DefaultSettings() }));
            host.Map<SetSettingsRequest>(HttpMethods.Put, (r, c) => Locked(c, true, user =>
            {
                settings = r.Settings;
                streamCredentials = r.StreamCredentials ?? new Dictionary<Uri, Credentials>();
                Log($"{user.Name} applied the settings of {settings.FriendlyName}");
                return new SetSettingsResponse { Context = ContextFor(r.MarkMap) };
            }));
            host.Map<RebootRequest>(HttpMethods.Post, (r, c) => Locked(c, true, user =>
            {
                Log($"{user.Name} rebooted the unit");
                cache = NewCache();
                return new Result(ResultValue.Success, nameof(RebootRequest));
            }));
            host.Map<TimeRequest>(HttpMethods.Put, (r, c) => Locked(c, true, user =>
            {
                clock = r.Time;
                Log($"{user.Name} set the clock to {clock.Year:D4}-{clock.Month:D2}-{clock.Day:D2} {clock.Hour:D2}:{clock.Minute:D2}:{clock.Second:D2}");
                return new Result(ResultValue.Success, nameof(TimeRequest));
            }));
            host.Map<SetUserPasswordRequest>(HttpMethods.Post, (r, c) => Locked(c, false, user =>
            {
                if (!users.TryGetValue(r.UserName ?? string.Empty, out var account))
                {
                    return new Result(ResultValue.NotFound, nameof(SetUserPasswordRequest), r.UserName);
                }
                if (r.UserName != user.Name && !user.IsAdmin)
                {
                    throw new UnitError(403, "Only an administrator sets another user's password.");
                }
                users[r.UserName] = (r.Password, account.User);
                Log($"{user.Name} set the password of {r.UserName}");
                return new Result(ResultValue.Success, nameof(SetUserPasswordRequest));
            }));
            host.Map<GetUsers>(HttpMethods.Get, (r, c) => Locked(c, true, user => new GetUsersResponse { Users = users.Values.Select(u => u.User).ToList() }));
            host.Map<SetUsersRequest>(HttpMethods.Put, (r, c) => Locked(c, true, user =>
            {
                foreach (var edition in r.Users ?? new List<UserEdition>())
                {
                    var known = users.TryGetValue(edition.User.Name, out var account);
                    users[edition.User.Name] = (known && !edition.OverwritePassword ? account.Password : edition.Password, edition.User);
                    Log($"{user.Name} {(known ? "changed" : "added")} the user {edition.User.Name}");
                }
                cache.IncMark(MarkMap.GeneralUserAccountKey);
                return new SetUsersResponse { Result = AggregateResult.Success(nameof(SetUsersRequest)), Users = users.Values.Select(u => u.User).ToList() };
            }));
            host.Map<ConfigureDebugControlRequest>(HttpMethods.Post, (r, c) => Locked(c, true, user =>
            {
                Log($"{user.Name} set the debug control string {r.ControlString}");
                return new ConfigureDebugControlResponse { Result = new Result(ResultValue.Success, nameof(ConfigureDebugControlRequest)) };
            }));
            host.Map<GetActiveStreamPreviewRequest>(HttpMethods.Get, (r, c) => Locked<object>(c, false, user => throw new UnitError(404, $"No active stream {r.StreamId}: the stand-in decodes no stream.")));
            MapLogs();
            MapLocalStorage();
        }

        private void MapLogs()
        {
            host.Map<CreateLogPackageRequest>(HttpMethods.Post, (r, c) => Locked(c, false, user =>
            {
                var package = Guid.NewGuid();
                logPackages[package] = string.Join("\n", log) + "\n";
                var details = new PackageDetails { Filename = "unit.log", Size = Encoding.UTF8.GetByteCount(logPackages[package]) };
                return new CreateLogPackageResponse { Uuid = package, DownloadPath = $"/logs/{package}/", PackagesDetails = { details } };
            }));
            host.MapRaw(HttpMethods.Get, "/logs/{Package}/{Filename}", async (v, c) =>
            {
                string text;
                lock (gate)
                {
                    logPackages.TryGetValue(Guid.TryParse(v["Package"], out var package) ? package : Guid.Empty, out text);
                }
                c.Http.Response.StatusCode = text == null || v["Filename"] != "unit.log" ? 404 : 200;
                await c.Http.Response.WriteAsync(text ?? string.Empty);
            });
            host.Map<DeleteLogFilesRequest>(HttpMethods.Delete, (r, c) => Locked(c, true, user =>
            {
                if (r.Criteria == LogDeletionCriteria.DeleteAllPackagesAndLogs)
                {
                    logPackages.Clear();
                    log.Clear();
                }
                foreach (var package in r.PackageUuids ?? new List<Guid>())
                {
                    logPackages.Remove(package);
                }
                return new Result(ResultValue.Success, nameof(DeleteLogFilesRequest));
            }));
        }

        private void MapLocalStorage()
        {
            host.Map<GetListFilesRequest>(HttpMethods.Get, (r, c) => Locked(c, false, user => new GetListFilesResponse
            {
                Files = storedFiles.Keys.Select(Describe).ToList(),
                TotalSizeAvailable = Free(),
            }));
            host.Map<GetFileRequest>(HttpMethods.Get, (r, c) => Locked(c, false, user => new GetFileResponse { File = Describe(StoredName(r.Filename)) }));
            host.Map<DeleteFileRequest>(HttpMethods.Delete, (r, c) => Locked(c, true, user =>
            {
                var removed = storedFiles.Remove(r.Filename ?? string.Empty);
                foreach (var session in uploads.Where(u => u.Value.Filename == r.Filename).Select(u => u.Key).ToList())
                {
                    removed |= uploads.Remove(session);
                }
                return new DeleteFileResponse { Result = new Result(removed ? ResultValue.Success : ResultValue.NotFound, nameof(DeleteFileRequest), r.Filename) };
            }));
            host.Map<DeleteLocalStorageRequest>(HttpMethods.Delete, (r, c) => Locked(c, true, user =>
            {
                storedFiles.Clear();
                uploads.Clear();
                return new DeleteLocalStorageResponse { Result = new Result(ResultValue.Success, nameof(DeleteLocalStorageRequest)) };
            }));
            host.Map<CreateFileUploadSessionRequest>(HttpMethods.Post, (r, c) => Locked(c, true, user =>
            {
                var session = Guid.NewGuid().ToString("N");
                uploads[session] = (r.Filename, new SortedDictionary<int, byte[]>());
                return new CreateFileUploadSessionResponse { SessionId = session };
            }));
            host.MapRaw(HttpMethods.Put, "/api/decoder/localStorage/{Filename}/{Part}", async (v, c) =>
            {
                var body = new MemoryStream();
                await c.Http.Request.Body.CopyToAsync(body);
                var part = body.ToArray();
                await WriteJsonAsync(c, () => Locked(c, true, user =>
                {
                    if (!uploads.TryGetValue(c.Http.Request.Headers["SessionId"].ToString(), out var upload) || upload.Filename != v["Filename"])
                    {
                        throw new UnitError(404, "No upload session of that file.");
                    }
                    if (c.Http.Request.Headers["Content-MD5"].ToString() != BitConverter.ToString(MD5.HashData(part)))
                    {
                        throw new UnitError(400, "The part's checksum does not match its Content-MD5.");
                    }
                    if ((ulong)part.Length > Free())
                    {
                        throw new UnitError(507, "Not enough space in local storage.");
                    }
                    upload.Parts[int.Parse(v["Part"])] = part;
                    return new PutNewUploadPartResponse { Result = new Result(ResultValue.Success, "PutNewUploadPart") };
                }));
            });
            host.Map<PatchPartsToCreateFileRequest>(HttpMethods.Patch, (r, c) => Locked(c, true, user =>
            {
                if (!uploads.TryGetValue(r.SessionId ?? string.Empty, out var upload) || upload.Filename != r.Filename)
                {
                    throw new UnitError(404, "No upload session of that file.");
                }
                if (upload.Parts.Keys.Where((part, index) => part != index).Any())
                {
                    return new PatchPartsToCreateFileResponse { Result = new Result(ResultValue.MissingValue, nameof(PatchPartsToCreateFileRequest), "A part is missing.") };
                }
                uploads.Remove(r.SessionId);
                storedFiles[r.Filename] = upload.Parts.Values.ToList();
                Log($"{user.Name} stored {r.Filename}");
                return new PatchPartsToCreateFileResponse { Result = new Result(ResultValue.Success, nameof(PatchPartsToCreateFileRequest)) };
            }));
            // Part N of a file, raw, with its MD5; part 0 has no value to fill the route with, so
            // it also comes as /json/reply/GetPartNRequest?Filename=...
            Func<Dictionary<string, string>, UnitCall, Task> sendPart = async (v, c) =>
            {
                var query = c.Http.Request.Query;
                var filename = v.TryGetValue("Filename", out var name) ? name : query["Filename"].ToString();
                var index = int.Parse(v.TryGetValue("PartN", out var n) ? n : query["PartN"].FirstOrDefault() ?? "0");
                byte[] part = null;
                await WriteJsonAsync(c, () => Locked<object>(c, false, user =>
                {
                    var parts = storedFiles[StoredName(filename)];
                    part = index >= 0 && index < parts.Count ? parts[index] : throw new UnitError(404, "No such part.");
                    return null;
                }));
                if (part != null)
                {
                    c.Http.Response.Headers["Content-MD5"] = BitConverter.ToString(MD5.HashData(part));
                    c.Http.Response.ContentType = "application/octet-stream";
                    await c.Http.Response.Body.WriteAsync(part);
                }
            };
            host.MapRaw(HttpMethods.Get, "/api/decoder/localStorage/{Filename}/{PartN}", sendPart);
            host.MapRaw(HttpMethods.Get, "/json/reply/GetPartNRequest", sendPart);
        }

        /// <summary>Runs a handler on the kept state for a signed-in user (an administrator when admin).</summary>
        private T Locked<T>(UnitCall call, bool admin, Func<User, T> handler)
        {
            lock (gate)
            {
                if (call.UserName == null || !users.TryGetValue(call.UserName, out var account) || account.Password != call.Password)
                {
                    throw new UnitError(401, "49");
                }
                if (admin && !account.User.IsAdmin)
                {
                    throw new UnitError(403, $"{call.UserName} is not an administrator.");
                }
                return handler(account.User);
            }
        }

        /// <summary>A handler's answer as JSON, or its refusal as an error status with a ResponseStatus.</summary>
        private static async Task WriteJsonAsync(UnitCall call, Func<object> handler)
        {
            try
            {
                var body = handler();
                if (body != null)
                {
                    call.Http.Response.ContentType = "application/json";
                    await call.Http.Response.WriteAsync(ServiceStack.Text.JsonSerializer.SerializeToString(body, body.GetType()));
                }
            }
            catch (UnitError e)
            {
                call.Http.Response.StatusCode = e.Status;
                if (e.Status == 401)
                {
                    call.Http.Response.Headers.WWWAuthenticate = "Basic realm=\"unit\"";
                }
                await call.Http.Response.WriteAsync(ServiceStack.Text.JsonSerializer.SerializeToString(new ServiceClientBase.ErrorResponse { ResponseStatus = new ResponseStatus { Message = e.Message } }));
            }
        }

        private string StoredName(string filename) =>
            storedFiles.ContainsKey(filename ?? string.Empty) ? filename : throw new UnitError(404, $"No file {filename} in local storage.");

        private MediaInformationLocalStorage Describe(string filename) => new MediaInformationLocalStorage
        {
            Uri = new Uri($"https://{address}/api/decoder/localStorage/{Uri.EscapeDataString(filename)}"),
            FileSize = storedFiles[filename].Sum(p => (long)p.Length),
            IsComplete = true,
        };

        /// <summary>The room left in local storage: parts of files and of uploads take it.</summary>
        private ulong Free() => Capacity - (ulong)storedFiles.Values.Concat(uploads.Values.Select(u => u.Parts.Values.ToList())).Sum(p => p.Sum(b => (long)b.Length));

        private void Log(string line) => log.Add($"{DateTime.UtcNow:O} {line}");

        /// <summary>The context parts newer than the marks the caller has, with the unit's marks.</summary>
        private Context ContextFor(MarkMap callerMarks)
        {
            var source = new Context
            {
                Info = new Information
                {
                    StaticInformation = new StaticInformation { DeviceType = DeviceType.Decoder, SerialNumber = Uuid, ProductName = "SV2 decoder stand-in" },
                    GenericInformation = new GenericInformation { EthernetInterface1 = new EthernetInterfaceInformation { OperationalStatus = OperationalStatus.Up, Ipv4Address = address.ToString() } },
                },
                Settings = settings,
                Statistics = new Statistics { UtcTime = clock, FreeBytesOnDisk = Free() },
            };
            return cache.UpdateFromAndFillResponse(source, callerMarks ?? new MarkMap());
        }

        private Context NewCache() => new Context { MarkMap = new MarkMap { [MarkMap.GeneralBootKey] = ++boots }, Info = new Information() };

        /// <summary>
        /// The factory settings: the unit's own address (a domain that resolves nowhere, so clients
        /// keep to the address) and an empty pipeline.
        /// </summary>
        private Settings DefaultSettings() => new Settings
        {
            FriendlyName = "Decoder-" + address.ToString().Replace('.', '-'),
            EthernetInterface = new EthernetInterface { Ipv4Address = address.ToString(), DnsDomain = "invalid" },
            Pipeline = new SV2.Types.Decoder.Pipeline(),
            TimeSettings = new SV2.Types.Decoder.ContextDetails.TimeSettings(),
        };

        /// <summary>Answers a unicast M-SEARCH for the decoder's URN (or ssdp:all) from port 11900.</summary>
        private async Task AnswerSsdpAsync()
        {
            while (true)
            {
                UdpReceiveResult datagram;
                try
                {
                    datagram = await ssdp.ReceiveAsync();
                }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
                {
                    return;
                }
                var lines = Encoding.UTF8.GetString(datagram.Buffer).Split("\r\n");
                var target = lines.FirstOrDefault(l => l.StartsWith("ST:", StringComparison.OrdinalIgnoreCase))?.Substring(3).Trim();
                if (lines[0].StartsWith("M-SEARCH", StringComparison.OrdinalIgnoreCase) && (target == urn || target == "ssdp:all"))
                {
                    var answer = $"HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nEXT:\r\nLOCATION: https://{address}/\r\nST: {urn}\r\nUSN: uuid:{Uuid}::{urn}\r\n\r\n";
                    await ssdp.SendAsync(Encoding.UTF8.GetBytes(answer), datagram.RemoteEndPoint);
                }
            }
        }
    }
}
