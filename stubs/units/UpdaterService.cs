// Stand-in for a unit's updater service (README, "Stand-ins"): the /api/updater and /api/shared
// routes that Sv2Updater.WebUpdaterClient calls, over HTTPS with a self-signed certificate made at
// start and Basic sign-in with the user it is given, and the FTP copy into the same folder through
// UnitFtpServer (FubarDev.FtpServer). It answers from the state it keeps: version and device
// information, the lock (one host), the files received (MD5, size), the boot path the reboots
// switch, logs, time, network interfaces, Docker images, Panopto configuration. An update installs
// the component versions of the received manifest whose files were received.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SV2.WebServiceModel;
using Sv2Updater;

namespace Units
{
    public sealed class UpdaterService : IAsyncDisposable
    {
        private const string MaintenanceBootPath = "/dev/mmcblk0p1";
        private const string StandardBootPath = "/dev/mmcblk0p3";

        private readonly IPAddress address;
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        private readonly List<string> log = new List<string>();
        private readonly List<string> extraLog = new List<string>();
        private readonly List<InstalledDocker> installedDockers = new List<InstalledDocker>();
        private string userName;
        private string password;
        private string lockHost;
        private string sessionId;
        private string bootPath = StandardBootPath;
        private TimeSpan timeOffset;
        private string panoptoConfiguration;
        private string oemBrand;
        private string updateGroup;
        private bool updateRunning;
        private WebApplication web;
        private UnitFtpServer ftp;

        public UpdaterService(IPAddress address, string userName, string password)
        {
            this.address = address;
            this.userName = userName;
            this.password = password;
            Folder = Directory.CreateTempSubdirectory("updater-").FullName;
            Directory.CreateDirectory(DockerFolder);
        }

        /// <summary>Received files (the FTP root).</summary>
        public string Folder { get; }

        private string DockerFolder => Path.Combine(Folder, ".docker");

        /// <summary>What GET /api/updater/info reports; an update sets the component versions.</summary>
        public Dictionary<string, string> DeviceInformation { get; } = new Dictionary<string, string>
        {
            ["PRODUCTNAME"] = "SV2 encoder (stand-in)",
            ["HARDWAREVERSION"] = "2",
            ["SERIALNUMBER"] = "SV2SIM000001",
            ["PCBNUMBER"] = "SV2PCB-0102",
            ["SUBSYSID"] = "4d31",
            ["UPNPDEVICEPREFIX"] = "SV2",
            ["MANUFACTURER"] = "Example Manufacturer",
            ["MANUFACTURERURL"] = "https://manufacturer.example",
            ["MODELDESCRIPTION"] = "Networked video encoder",
            ["MODELURL"] = "https://manufacturer.example/sv2",
            ["FIRMWARE"] = "1.0.0",
            ["WEBUI"] = "1.0.0",
        };

        public List<DeviceNetworkInterface> NetworkInterfaces { get; } = new List<DeviceNetworkInterface>
        {
            new DeviceNetworkInterface { InterfaceName = "eth0", Dhcp = true, IPAddress = "192.0.2.20", Netmask = "255.255.255.0", Gateway = "192.0.2.1", DNSServerNames = "192.0.2.1" },
            new DeviceNetworkInterface { InterfaceName = "eth1", Dhcp = true, IPAddress = "198.51.100.20", Netmask = "255.255.255.0", Gateway = "198.51.100.1", DNSServerNames = "198.51.100.1" },
        };

        /// <summary>
        /// Runs the stand-in on 127.0.0.5 when the command line gives --updater-user and
        /// --updater-password, until stopped.
        /// </summary>
        public static Task RunAsync(string[] args, CancellationToken stop)
        {
            string user = UnitArgs.Value(args, "updater-user"), password = UnitArgs.Value(args, "updater-password");
            if (user == null || password == null)
            {
                Console.WriteLine("Updater service not started: give --updater-user NAME --updater-password PASSWORD");
                return Task.CompletedTask;
            }
            UpdaterService service = new UpdaterService(IPAddress.Parse("127.0.0.5"), user, password);
            return UnitArgs.RunAsync("Updater service on https://127.0.0.5/ and ftp://127.0.0.5/ (user " + user + ")", service.StartAsync, service, stop);
        }

        public async Task StartAsync()
        {
            ftp = await UnitFtpServer.StartAsync(address, Folder);

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            // Started and stopped by its owner, not by Ctrl+C (the program's own handler stops it).
            builder.Services.AddSingleton<IHostLifetime, UnitWebHost.ProgramLifetime>();
            X509Certificate2 certificate = UnitWebHost.CreateCertificate(address);
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.Limits.MaxRequestBodySize = null;
                options.Listen(address, 443, listen => listen.UseHttps(certificate));
            });
            builder.Services.Configure<FormOptions>(options => { options.ValueLengthLimit = int.MaxValue; options.MultipartBodyLengthLimit = long.MaxValue; });
            web = builder.Build();
            web.Use(async (context, next) =>
            {
                await gate.WaitAsync();
                extraLog.Add(Now() + " " + context.Request.Method + " " + context.Request.Path + context.Request.QueryString);
                gate.Release();
                await next();
            });
            MapRoutes();
            await web.StartAsync();
        }

        public async ValueTask DisposeAsync()
        {
            if (web != null)
            {
                await web.StopAsync();
                await web.DisposeAsync();
            }
            if (ftp != null)
            {
                await ftp.DisposeAsync();
            }
            Directory.Delete(Folder, true);
        }

        private void MapRoutes()
        {
            // Updater service: version, identity, lock
            Get("/api/updater/version", context => JsonConvert.SerializeObject(new { CurrentVersion = 11, MinimumSupportedVersion = 0 }));
            Get("/api/updater/info", context => JsonConvert.SerializeObject(DeviceInformation));
            Get("/api/updater/friendlyName/{type}", context => DeviceInformation["PRODUCTNAME"] + " " + DeviceInformation["SERIALNUMBER"]);
            Post("/api/updater/lock", body => LockedByOther(body) ?? Result("Success", "Locked by " + (lockHost = (string)body["hostAddress"])));
            Post("/api/updater/unlock", body => LockedByOther(body) ?? Result("Success", "Unlocked by " + (string)body["hostAddress"], () => lockHost = null));
            Post("/api/updater/reset", body => Result("Success", "Reset: lock, session and received files dropped", () =>
            {
                lockHost = null;
                sessionId = null;
                foreach (string file in Directory.GetFiles(Folder)) File.Delete(file);
            }));
            Post("/api/updater/req", body => LockedByOther(body) ?? Result("Success", "Request file of " + Convert.FromBase64String((string)body["RequestContents"]).Length + " bytes accepted"));
            Map("POST", "/api/updater/oem", true, async context => Result("Success", "OEM brand set: " + (oemBrand = await new StreamReader(context.Request.Body).ReadToEndAsync())));
            Post("/api/shared/change_configure_credential", body => Result("Success", "Configure credential of " + (userName = (string)body["Name"]),
                () => password = Uri.UnescapeDataString((string)body["Password"])));

            // Copy and update
            Post("/api/updater/transfer", body => LockedByOther(body) ?? Session(body, "FTP"));
            Post("/api/updater/transferHttp", body => LockedByOther(body) ?? Session(body, "HTTP"));
            Get("/api/updater/md5", context => JsonConvert.SerializeObject(new FileMd5Response { Md5Sum = Md5(FilePath(context.Request.Query["FileName"])) }));
            Get("/api/updater/size", context => JsonConvert.SerializeObject(new FileSizeResponse { Size = Size(FilePath(context.Request.Query["FileName"])) }));
            Get("/api/updater/fileSize/{file}", context => File.Exists(FilePath(context)) ? Size(FilePath(context)).ToString() : "File does not exist");
            Delete("/api/updater/delete/{file}", context => Result(File.Exists(FilePath(context)) ? "Success" : "FileNotFound", "Deleted " + FilePath(context), () => File.Delete(FilePath(context))));
            Map("POST", "/api/updater/uploadHttp", true, async context => await Receive(context, Folder, FileMode.Create));
            Map("POST", "/api/updater/uploadHttpChunksFast", true, async context => await Receive(context, Folder, FileMode.Append));
            Map("POST", "/api/updater/uploadHttpChunks", true, async context =>
            {
                IFormCollection form = await context.Request.ReadFormAsync();
                using (FileStream file = new FileStream(FilePath(form["fileName"]), FileMode.Append))
                {
                    byte[] data = Convert.FromBase64String(form["data"]);
                    await file.WriteAsync(data);
                }
                return Result("Success", null);
            });
            Post("/api/updater/update", body => (string)body["sessionID"] == sessionId && sessionId != null ? Update((int)body["Parameter"]) : Result("InvalidSession", null));
            Get("/api/updater/running", context => JsonConvert.SerializeObject(new { Running = updateRunning }));
            Post("/api/updater/serverstatus", body => ServerStatus(body), false);

            // Reboot modes
            Get("/api/updater/bootpath", context => bootPath + "\n");
            Post("/api/updater/reboot", body => Result("Success", "Rebooting into " + (bootPath = (string)body["RebootIntoMaintenance"] == "True" ? MaintenanceBootPath : StandardBootPath)));

            // Logs, time, network
            Get("/api/updater/log", context => string.Join("\n", log));
            Get("/api/updater/extralog", context => string.Join("\n", extraLog));
            Delete("/api/updater/deletelogs", context => Result("Success", null, () => { log.Clear(); extraLog.Clear(); }));
            Post("/api/shared/time", body => DateTime.TryParse((string)body["Time"], out DateTime time)
                ? Result("Success", "Time set to " + time.ToString("s"), () => timeOffset = time - DateTime.Now) : Result("InvalidTime", null));
            Get("/api/shared/networkinterfaces", context => JsonConvert.SerializeObject(NetworkInterfaces));
            Post("/api/shared/staticipv4", body => SetInterface(body, false));
            Post("/api/shared/dhcpipv4", body => SetInterface(body, true));

            // Docker, provider group
            Get("/api/updater/docker/status", context => JsonConvert.SerializeObject(new { Status = DockerStatus.Unavailable.ToString(), InstalledDockerList = installedDockers }));
            Post("/api/updater/docker/startupload", body => Docker("Upload started", () => { foreach (string file in Directory.GetFiles(DockerFolder)) File.Delete(file); }));
            Map("POST", "/api/updater/docker/upload", true, async context => await Receive(context, DockerFolder, FileMode.Append));
            Post("/api/updater/docker/install", body => Docker("Installed", () =>
            {
                foreach (string file in Directory.GetFiles(DockerFolder))
                {
                    installedDockers.Add(new InstalledDocker { Name = Path.GetFileNameWithoutExtension(file), Version = Md5(file).Substring(0, 12) });
                    File.Delete(file);
                }
            }));
            Post("/api/updater/provider/v1/group", body => JsonConvert.SerializeObject(new ProviderJoinGroupResponse { Status = "Success", Name = updateGroup = (string)body["UpdateGroup"] }));

            // Panopto
            Get("/api/updater/panoptostate", context => JsonConvert.SerializeObject(new { State = updateRunning ? "busy" : "idle" }));
            Get("/api/panopto/public/configure", context => panoptoConfiguration ?? "No configuration found", true);
            Post("/api/panopto/public/configure", body => Result("Success", "Panopto configured", () => panoptoConfiguration = JToken.Parse(body["Settings"].ToString()).ToString(Formatting.None)));
            Post("/api/panopto/public/formatssd", body => bootPath != MaintenanceBootPath ? Result("NotInMaintenanceMode", null) : Result("Success", "SSD formatted", () => panoptoConfiguration = null));
        }

        private void Get(string pattern, Func<HttpContext, string> handler, bool signIn = false)
        {
            Map("GET", pattern, signIn, context => Task.FromResult(handler(context)));
        }

        private void Delete(string pattern, Func<HttpContext, string> handler)
        {
            Map("DELETE", pattern, true, context => Task.FromResult(handler(context)));
        }

        private void Post(string pattern, Func<JObject, string> handler, bool signIn = true)
        {
            Map("POST", pattern, signIn, async context =>
            {
                string text = await new StreamReader(context.Request.Body).ReadToEndAsync();
                return handler(string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text));
            });
        }

        private void Map(string verb, string pattern, bool signIn, Func<HttpContext, Task<string>> handler)
        {
            web.MapMethods(pattern, new[] { verb }, async context =>
            {
                if (signIn && !SignedIn(context))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    context.Response.Headers.WWWAuthenticate = "Basic realm=\"updater\"";
                    return;
                }
                string response;
                await gate.WaitAsync();
                try
                {
                    response = await handler(context);
                }
                catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException || e is NullReferenceException)
                {
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                    response = e.Message;
                }
                finally
                {
                    gate.Release();
                }
                await context.Response.WriteAsync(response);
            });
        }

        private bool SignedIn(HttpContext context)
        {
            string header = context.Request.Headers.Authorization;
            return header == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
        }

        /// <summary>The refusal when another host holds the lock, or null.</summary>
        private string LockedByOther(JObject body)
        {
            if (updateRunning)
            {
                return Result("UpdateInProgress", null);
            }
            string host = (string)body["hostAddress"];
            return lockHost != null && lockHost != host ? Result("LockedByOtherUpdater", null) : null;
        }

        private string Result(string result, string logLine, Action change = null)
        {
            if (result == "Success")
            {
                change?.Invoke();
                if (logLine != null)
                {
                    log.Add(Now() + " " + logLine);
                }
            }
            return JsonConvert.SerializeObject(new { Result = result });
        }

        private string Session(JObject body, string copy)
        {
            sessionId = Guid.NewGuid().ToString();
            log.Add(Now() + " " + copy + " transfer session " + sessionId + " for " + (string)body["hostAddress"]);
            return JsonConvert.SerializeObject(new { SessionID = sessionId });
        }

        /// <summary>
        /// Installs each component of the received manifest whose files were all received; fails
        /// when no manifest or no component was received.
        /// </summary>
        private string Update(int parameter)
        {
            updateRunning = true;
            List<string> installed = new List<string>();
            foreach (MatroxSv2FirmwareComponents.UpdatePackageContents package in ReadReceivedManifest())
            {
                foreach (MatroxSv2FirmwareComponents.FirmwareComponent component in package.FirmwareComponentList)
                {
                    if (component.FileList.SelectMany(entry => entry.Split(' ')).All(file => File.Exists(FilePath(file))))
                    {
                        DeviceInformation[component.Name] = component.VersionList[0];
                        installed.Add(component.Name + " " + component.VersionList[0]);
                    }
                }
            }
            updateRunning = false;
            return Result(installed.Count > 0 ? "Success" : "UpdatePackageRejected", "Update (parameter " + parameter + ") installed " + string.Join(", ", installed));
        }

        private List<MatroxSv2FirmwareComponents.UpdatePackageContents> ReadReceivedManifest()
        {
            List<MatroxSv2FirmwareComponents.UpdatePackageContents> packages = new MatroxSv2FirmwareComponents().ReadContentsFile(Folder);
            packages.FirstOrDefault()?.FileLock.Close();
            return packages;
        }

        /// <summary>
        /// Status of a peer with the given persistent information: OK when each value is this unit's,
        /// else RequiresUpdate with the files received here.
        /// </summary>
        private string ServerStatus(JObject body)
        {
            bool same = body["DeviceInfo"].Values<string>().Select(item => item.Split('=', 2))
                .All(pair => DeviceInformation.TryGetValue(pair[0], out string value) && value == pair[1]);
            List<string> files = same ? new List<string>() : Directory.GetFiles(Folder).Select(Path.GetFileName).ToList();
            return JsonConvert.SerializeObject(new { Status = same ? "OK" : "RequiresUpdate", Files = files });
        }

        private string SetInterface(JObject body, bool dhcp)
        {
            DeviceNetworkInterface networkInterface = NetworkInterfaces.FirstOrDefault(item => item.InterfaceName == (string)body["InterfaceName"]);
            if (networkInterface == null)
            {
                return JsonConvert.SerializeObject(new { Result = false });
            }
            networkInterface.Dhcp = dhcp;
            if (!dhcp)
            {
                networkInterface.IPAddress = (string)body["StaticIP"];
                networkInterface.Netmask = (string)body["Netmask"];
                networkInterface.Gateway = (string)body["Gateway"];
                networkInterface.DNSServerNames = (string)body["DNSServerNames"];
            }
            log.Add(Now() + " " + networkInterface.InterfaceName + (dhcp ? " DHCP" : " static " + networkInterface.IPAddress));
            return JsonConvert.SerializeObject(new { Result = true });
        }

        private string Docker(string logLine, Action change)
        {
            change();
            log.Add(Now() + " Docker: " + logLine);
            return JsonConvert.SerializeObject(DockerStatus.Unavailable.ToString());
        }

        private static async Task<string> Receive(HttpContext context, string folder, FileMode mode)
        {
            IFormFile upload = (await context.Request.ReadFormAsync()).Files[0];
            using (FileStream file = new FileStream(Path.Combine(folder, Path.GetFileName(upload.FileName)), mode))
            {
                await upload.CopyToAsync(file);
            }
            return JsonConvert.SerializeObject(new { Result = "Success" });
        }

        private string FilePath(HttpContext context) => FilePath((string)context.Request.RouteValues["file"]);

        private string FilePath(string fileName) => Path.Combine(Folder, Path.GetFileName(fileName ?? string.Empty));

        private static string Md5(string path)
        {
            if (!File.Exists(path))
            {
                return string.Empty;
            }
            using (FileStream stream = File.OpenRead(path))
            {
                return Convert.ToHexString(MD5.HashData(stream)).ToLowerInvariant();
            }
        }

        private static long Size(string path) => File.Exists(path) ? new FileInfo(path).Length : 0;

        private string Now() => (DateTime.Now + timeOffset).ToString("yyyy-MM-dd HH:mm:ss");
    }
}
