using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using ServiceStack;
using ServiceStack.Auth;
using SV2.Device.Interface;
using SV2.Device.Remoting.Utils.Core;
using SV2.Device.ServiceInterface.Core;
using SV2.Types;

using Utilities.Device.Core;

namespace SV2.Device
{
    /// <summary>
    /// The device program: brings up device 0 through <see cref="LowLevelFrontEnd"/> (session and
    /// event monitoring), logs what the device is and each input signal as it is detected, applies
    /// the factory-default pipeline through the pipeline controller, runs the RS232 console on the
    /// serial port named by --serial, and runs until stopped (Ctrl+C or SIGTERM), then tears the
    /// device down. With a REST address setting it serves the device's REST service there over
    /// HTTPS.
    /// </summary>
    internal static class Program
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        private static int Main(string[] args)
        {
            ConfigureLogging();
            var settings = ReadSettings(args);
            settings.TryGetValue("rest-address", out var restAddresses);
            settings.TryGetValue("user", out var userName);
            settings.TryGetValue("password", out var password);
            settings.TryGetValue("serial", out var serialPortName);

            using var stopRequested = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopRequested.Set();
            };
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                stopRequested.Set();
            });

            try
            {
                using (var lowLevelFrontEnd = new LowLevelFrontEnd(0))
                {
                    lowLevelFrontEnd.InputSignalChanged += (sender, e) => Log.Info($"Input signal detected: {e}");
                    lowLevelFrontEnd.StartSession();
                    // The controller subscribes to the device events before they are forwarded,
                    // so it sees the first input detection.
                    var pipelineController = CreatePipelineController(lowLevelFrontEnd);
                    lowLevelFrontEnd.StartEventsMonitoring();
                    LogDeviceInformation(lowLevelFrontEnd);
                    var (pipeline, result) = ApplyDefaultPipeline(lowLevelFrontEnd, pipelineController);
                    using var serialPort = OpenSerialPort(serialPortName);
                    using var consoleStop = new CancellationTokenSource();
                    var console = serialPort == null ? null : pipelineController.StartRS232Thread(consoleStop.Token, serialPort);
                    using var remoteDevice = CreateRemoteDevice(lowLevelFrontEnd, pipelineController, pipeline, result);
                    using var deviceContext = DeviceContextHelper.Instance;
                    var restService = restAddresses == null ? null : HostRestServiceAsync(restAddresses, userName, password).GetAwaiter().GetResult();

                    Log.Info("Device running; press Ctrl+C to stop");
                    stopRequested.Wait();
                    Log.Info("Stopping the device");
                    restService?.DisposeAsync().AsTask().GetAwaiter().GetResult();
                    consoleStop.Cancel();
                    console?.Join();
                }
                Log.Info("Device stopped");
                return 0;
            }
            catch (Exception e) when (e is LowLevelException || e is DllNotFoundException || e is ArgumentOutOfRangeException || e is IOException || e is UnauthorizedAccessException)
            {
                Log.Fatal($"Device bring-up failed: {e.Message}", e);
                return 1;
            }
            finally
            {
                NLog.LogManager.Shutdown();
            }
        }

        private static readonly UnitNetwork UnitNetwork = new UnitNetwork();

        private static readonly ExternalStorage ExternalStorage = new ExternalStorage();

        /// <summary>
        /// The certificate the REST service presents when the device has one (PKCS #12, no
        /// password); else one is made at start.
        /// </summary>
        private const string CertificateFile = "/rw/config/https.pfx";

        /// <summary>
        /// The command-line settings, given as <c>--name value</c>.
        /// </summary>
        internal static Dictionary<string, string> ReadSettings(string[] args)
        {
            var settings = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                settings[args[i].TrimStart('-')] = args[i + 1];
            }
            return settings;
        }

        /// <summary>
        /// The pipeline controller of the device's session, with HDCP off, and its events logged. It
        /// works from the stored state: network-share and stream credentials loaded, USB storage listed.
        /// </summary>
        internal static PipelineController CreatePipelineController(LowLevelFrontEnd lowLevelFrontEnd)
        {
            var recorderNetworkShare = new RecorderNetworkShare();
            recorderNetworkShare.Init();
            ExternalStorage.Refresh();
            var streamCredentials = new StreamCredentials();
            streamCredentials.Init();
            var pipelineController = new PipelineController(lowLevelFrontEnd, recorderNetworkShare, ExternalStorage,
                streamCredentials, UnitNetwork, false);
            pipelineController.NetServerStateChanged += (sender, e) => Log.Info($"Stream {e.ModuleID}: {e.FriendlyName} {e.ServerURL}");
            pipelineController.StreamActionChanged += (sender, e) => Log.Info($"Stream {e.ModuleID} active: {e.IsActive}");
            pipelineController.RecorderStateChanged += (sender, e) => Log.Info($"Recorder {e.ModuleID}: recording {e.IsRecording}");
            pipelineController.AudioSettingsOverridden += (sender, e) => Log.Info($"Audio settings of encoder {e.EncoderInfo.EncoderModuleID} overridden");
            pipelineController.UpdateSettingsChangedAutonomously += (sender, e) => Log.Info("Pipeline changed by the device");
            pipelineController.PassthroughChanged += (sender, e) => Log.Info($"Pass-through of input {e.VideoInPortIndex}: monitor present {e.MonitorIsPresent}");
            return pipelineController;
        }

        /// <summary>
        /// Applies the factory-default pipeline: its inputs are the device's video inputs (audio
        /// and video), its outputs the analog audio outputs. Returns the pipeline and the result.
        /// </summary>
        internal static Tuple<Pipeline, AggregateResult> ApplyDefaultPipeline(LowLevelFrontEnd lowLevelFrontEnd, PipelineController pipelineController)
        {
            var inputs = Enumerable.Range(0, (int)lowLevelFrontEnd.DeviceInformation.m_uiVinCount)
                .Select(port => new InputInformation { PortIndex = port, AVSupport = AVCombination.AudioAndVideo }).ToArray();
            var outputs = lowLevelFrontEnd.AnalogAudioOutputPortIndices
                .Select(port => new OutputInformation { PortIndex = port, AVSupport = AVCombination.Audio, AudioOutputType = AudioSignalType.Analog }).ToArray();
            var pipeline = DefaultFlexiblePipeline.Create(inputs, outputs, lowLevelFrontEnd);

            var result = pipelineController.ApplyChangesAsync(pipeline, new EncoderLocalPreview(), new Dictionary<string, Credentials>(),
                new Dictionary<string, Credentials>(), true, false, UnitNetwork.GetEthernetInterfaceInformation(NetworkInterfaceId.Lan1),
                UnitNetwork.GetEthernetInterfaceInformation(NetworkInterfaceId.Lan2), false).GetAwaiter().GetResult();
            Log.Info($"Default pipeline applied: {string.Join(", ", pipeline.Modules.Select(m => m.GetType().Name))}");
            foreach (var moduleResult in result.Results.DefaultIfEmpty(result))
            {
                Log.Info($"  {moduleResult}");
            }
            return Tuple.Create(pipeline, result);
        }

        /// <summary>
        /// The RS232 console's port, named on the command line by "--serial PORT", opened as the
        /// unit's RS232 settings default to (115200 baud, 8N1, no flow control); null when no port
        /// is named.
        /// </summary>
        internal static SerialPort OpenSerialPort(string portName)
        {
            if (portName == null)
            {
                return null;
            }
            var serialPort = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One) { Handshake = Handshake.None };
            serialPort.Open();
            Log.Info($"RS232 console on {serialPort.PortName}");
            return serialPort;
        }

        /// <summary>
        /// The device object the REST service calls, over the device and the pipeline applied at
        /// start, handed to the service; the service's context cache starts from it.
        /// </summary>
        internal static RemoteDevice CreateRemoteDevice(LowLevelFrontEnd lowLevelFrontEnd, PipelineController pipelineController, Pipeline pipeline, AggregateResult result)
        {
            var remoteDevice = new RemoteDevice(lowLevelFrontEnd, pipelineController, ExternalStorage, UnitNetwork, pipeline, result);
            WebServiceUtils.RemoteDevice = remoteDevice;
            DeviceContextHelper.Instance.Init();
            return remoteDevice;
        }

        /// <summary>
        /// Serves the REST service over HTTPS on the addresses given (comma-separated, each
        /// <c>address[:port]</c>, port 443 when none is given), with one user who may apply
        /// settings when a user name and password are given.
        /// </summary>
        internal static async Task<AppHost> HostRestServiceAsync(string addresses, string userName, string password)
        {
            var endPoints = addresses.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(address =>
            {
                var endPoint = IPEndPoint.Parse(address);
                if (endPoint.Port == 0 && !address.EndsWith(":0"))
                {
                    endPoint.Port = 443;
                }
                return endPoint;
            }).ToList();
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                Log.Warn("No user and password given: nobody can sign in to the REST service");
            }
            var host = new AppHost(new SingleUserAuthProvider(userName, password, "CanApply"), typeof(DeviceServices));
            await host.StartAsync(endPoints, LoadOrMakeCertificate(endPoints.Select(e => e.Address)));
            Log.Info($"REST service on {string.Join(", ", host.BaseUris)}");
            return host;
        }

        /// <summary>
        /// The device's certificate, or a self-signed one for the addresses served.
        /// </summary>
        internal static X509Certificate2 LoadOrMakeCertificate(IEnumerable<IPAddress> addresses)
        {
            if (System.IO.File.Exists(CertificateFile))
            {
                return X509CertificateLoader.LoadPkcs12FromFile(CertificateFile, null);
            }
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=SV2 encoder", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            foreach (var address in addresses)
            {
                names.AddIpAddress(address);
            }
            request.CertificateExtensions.Add(names.Build());
            using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }

        /// <summary>
        /// Logs to the console, from Info up.
        /// </summary>
        private static void ConfigureLogging()
        {
            var configuration = new NLog.Config.LoggingConfiguration();
            var console = new NLog.Targets.ConsoleTarget("console")
            {
                Layout = "${time} ${level:uppercase=true:padding=-5} ${message}${onexception:${newline}${exception:format=tostring}}"
            };
            configuration.AddRule(NLog.LogLevel.Info, NLog.LogLevel.Fatal, console);
            NLog.LogManager.Configuration = configuration;
        }

        private static void LogDeviceInformation(LowLevelFrontEnd lowLevelFrontEnd)
        {
            var info = lowLevelFrontEnd.DeviceInformation;
            Log.Info($"Device {lowLevelFrontEnd.DeviceIndex} of {LowLevelFrontEnd.DeviceCount}: {info.m_szProductName}, serial {info.m_szSerialNumber}, firmware {info.m_szFirmwareVersion}, CPU configuration {lowLevelFrontEnd.CPUConfiguration}");
            Log.Info($"Video inputs {info.m_uiVinCount} (pass-through {info.m_uiVinPassthroughCount}), video outputs {info.m_uiVoutCount} (on board {info.m_uiOnBoardVoutCount}), audio inputs {info.m_uiAinCount}, audio outputs {info.m_uiAoutCount}");
            Log.Info($"Analog audio inputs [{string.Join(", ", lowLevelFrontEnd.AnalogAudioInputPortIndices)}], microphone {lowLevelFrontEnd.MicrophoneInputPortIndex}, analog audio outputs [{string.Join(", ", lowLevelFrontEnd.AnalogAudioOutputPortIndices)}], DisplayPort audio output {lowLevelFrontEnd.DisplayPortAudioPortIndex}");

            for (uint port = 0; port < info.m_uiVinCount; port++)
            {
                lowLevelFrontEnd.GetPassthroughInformation(port, out bool isPassthroughCapable, out string modelName, out string manufacturerName, out VideoMode preferredMode);
                if (isPassthroughCapable)
                {
                    Log.Info($"Pass-through of input {port}: monitor {manufacturerName} {modelName}, preferred mode {preferredMode}");
                }
            }

            var thermometers = lowLevelFrontEnd.RetrieveThermometersAsync().GetAwaiter().GetResult();
            Log.Info($"Temperatures: {string.Join(", ", thermometers.Item2.Select(t => $"{t.Name} {t.Temperature:0.0} C"))}");
            Log.Info($"Board: power button {(lowLevelFrontEnd.IsPowerButtonEnabled() ? "enabled" : "disabled")}, wake on LAN {(lowLevelFrontEnd.IsWakeOnLanEnabled() ? "enabled" : "disabled")}, power recovery {lowLevelFrontEnd.GetPowerRecoveryPolicy()}");
        }
    }
}
