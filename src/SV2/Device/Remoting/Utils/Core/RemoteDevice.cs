/*
 * Presents the device to the web service by keeping the friendly name, the applied pipeline and
 * the unit information under one lock and handing out deep copies of them. Audio level, user
 * action, storage and stream calls are passed to the pipeline controller or storage, logged, and
 * answered with the value the device reports back. Controller, device and network events update
 * the held state and raise the matching RemoteEvent after the lock is released. StartDeviceThread
 * starts a loop that raises statistics until Dispose cancels it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using SV2.Device.Interface;
using SV2.Device.Remoting.Types.Core;
using SV2.Types;
using Utilities.Device.Core;

namespace SV2.Device.Remoting.Utils.Core
{
    /// <summary>
    /// The device as the web service sees it: its information, its settings (the friendly name and
    /// the pipeline now applied, handed out frozen), its audio levels and user actions, its USB
    /// storage, its statistics and its log, with events when they change. Created by the device
    /// program over the device, its pipeline controller and its storage.
    /// </summary>
    public class RemoteDevice : IDisposable
    {
        /// <summary>
        /// The delay after each sample, so samples come slightly less often than once a second by
        /// the time taking one costs.
        /// </summary>
        private static readonly TimeSpan StatisticsPeriod = TimeSpan.FromSeconds(1);

        private readonly LowLevelFrontEnd lowLevelFrontEnd;
        private readonly PipelineController pipelineController;
        private readonly ExternalStorage externalStorage;
        private readonly UnitNetwork unitNetwork;
        private readonly Settings defaultSettings;
        private readonly DynamicSettings defaultDynamicSettings;
        /// <summary>
        /// Holds only the constructor's messages; Log passes no list to AddLog, so later messages
        /// reach listeners only through LogChanged.
        /// </summary>
        private readonly List<LogMessage> initLog = new List<LogMessage>();
        /// <summary>
        /// Guards friendlyName, appliedPipeline, information, initLog and the one-time creation of
        /// deviceThread.
        /// </summary>
        private readonly object sync = new object();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private string friendlyName;
        private Pipeline appliedPipeline;
        private Information information;
        private Task deviceThread;
        /// <summary>
        /// A default Time means no earlier sample, which TakeStatisticsAsync reports as 0 percent
        /// process usage.
        /// </summary>
        private (TimeSpan Cpu, DateTime Time) lastProcessTime;
        /// <summary>
        /// Stays (0, 0) until the first CpuUsage call, which then reports 0.
        /// </summary>
        private (long Idle, long Total) lastCpuTime;

        /// <summary>
        /// Over the device and the pipeline it applied at start, which is also its default.
        /// </summary>
        internal RemoteDevice(LowLevelFrontEnd lowLevelFrontEnd, PipelineController pipelineController, ExternalStorage externalStorage,
            UnitNetwork unitNetwork, Pipeline defaultPipeline, AggregateResult defaultPipelineResult)
        {
            this.lowLevelFrontEnd = lowLevelFrontEnd;
            this.pipelineController = pipelineController;
            this.externalStorage = externalStorage;
            this.unitNetwork = unitNetwork;
            friendlyName = lowLevelFrontEnd.DeviceInformation.m_szProductName;
            // Must be set before GetSettings on the next line, which builds the default settings
            // from a frozen copy of this pipeline.
            appliedPipeline = defaultPipeline;
            defaultSettings = GetSettings();
            // The levels the device has before anyone sets them.
            defaultDynamicSettings = GetDynamicSettings();
            // Built once here; only OnNetworkAddressChanged replaces it later.
            information = BuildInformation();

            AddLog(initLog, $"Device {friendlyName} started, serial {lowLevelFrontEnd.DeviceInformation.m_szSerialNumber}");
            AddLog(initLog, $"Default pipeline applied: {defaultPipelineResult}");

            // The pipeline the controller applied on its own becomes the applied one, so later
            // GetSettings and SetSettings calls start from it.
            pipelineController.UpdateSettingsChangedAutonomously += (sender, e) =>
            {
                lock (sync)
                {
                    appliedPipeline = e.Pipeline;
                }
                SettingsChangedAutonomously.Raise(this, new SettingsChangedEventArgs(GetSettings()));
            };
            // The controller re-applies the pipeline after an input change and after a failure.
            pipelineController.InputSignalChanged += (sender, e) =>
            {
                // Goes to LogChanged listeners only; the settings are raised again so clients read
                // the current pipeline.
                Log($"Input signal changed: {e}");
                SettingsChangedAutonomously.Raise(this, new SettingsChangedEventArgs(GetSettings()));
            };
            // Raised by the device rather than the controller, with the failing module's handle
            // and return code.
            lowLevelFrontEnd.StoppedOnFailure += (sender, e) =>
            {
                Log($"Module {e.ModuleHandle} stopped on failure ({e.ReturnCode}), pipeline re-applied");
                SettingsChangedAutonomously.Raise(this, new SettingsChangedEventArgs(GetSettings()));
            };
            // Removed again in Dispose; as a static event it would otherwise keep this object
            // referenced.
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
        }

        public RemoteEvent<InfoChangedEventArgs> InfoChanged { get; } = new RemoteEvent<InfoChangedEventArgs>();

        public RemoteEvent<StatisticsCreatedEventArgs> StatisticsCreated { get; } = new RemoteEvent<StatisticsCreatedEventArgs>();

        public RemoteEvent<SettingsChangedEventArgs> SettingsChangedAutonomously { get; } = new RemoteEvent<SettingsChangedEventArgs>();

        public RemoteEvent<LogChangedEventArgs> LogChanged { get; } = new RemoteEvent<LogChangedEventArgs>();

        public Information GetInformation()
        {
            lock (sync)
            {
                // A copy, so callers cannot change the held information.
                return information.DeepClone() as Information;
            }
        }

        /// <summary>
        /// The friendly name, the pipeline now applied (frozen) and the first interface's network
        /// settings.
        /// </summary>
        public Settings GetSettings()
        {
            // Read from the operating system on each call and outside the lock, so these values
            // can differ from the ones held in information.
            var ethernetInterface1 = new EthernetInterface
            {
                Ipv4Address = unitNetwork.GetEthernetInterfaceInformation(NetworkInterfaceId.Lan1)?.Ipv4Address,
                DnsDomain = IPGlobalProperties.GetIPGlobalProperties().DomainName,
            };
            lock (sync)
            {
                // Frozen returns a frozen deep copy, so the held pipeline itself is never frozen;
                // a null applied pipeline gives null.
                return new Settings { FriendlyName = friendlyName, Pipeline = Frozen(appliedPipeline), EthernetInterface1 = ethernetInterface1 };
            }
        }

        /// <summary>
        /// A new copy on each call keeps the stored defaults unchanged by callers.
        /// </summary>
        public Settings GetDefaultSettings() => defaultSettings.DeepClone() as Settings;

        public DynamicSettings GetDefaultDynamicSettings() => defaultDynamicSettings.DeepClone() as DynamicSettings;

        /// <summary>
        /// The log messages of the device's start; later ones come with <see cref="LogChanged"/>.
        /// </summary>
        public IEnumerable<LogMessage> GetInitLog()
        {
            lock (sync)
            {
                // A copied list, so callers enumerate it outside the lock while new entries may be
                // added.
                return initLog.ToList();
            }
        }

        /// <summary>
        /// Applies the settings' pipeline (the one now applied when they have none) with the stream
        /// credentials of the extra data, and takes their friendly name. Returns the apply's result
        /// and the settings now applied.
        /// </summary>
        public (AggregateResult, Settings) SetSettings(Settings settings, SettingsExtraData extraData, string userName, string remoteIp)
        {
            // Null settings change nothing and return a failure with no settings.
            if (settings == null)
            {
                return (AggregateResult.Failure(ResultValue.RequiredParameterMissingOrNull, "SetSettings", "No settings"), null);
            }
            Pipeline pipeline;
            lock (sync)
            {
                // Settings without a pipeline re-apply the current one; the copy is made under the
                // lock so an autonomous change cannot replace it mid-copy.
                pipeline = (settings.Pipeline ?? appliedPipeline).DeepClone() as Pipeline;
            }
            // Pipelines handed out by GetSettings are frozen, so the copy is unfrozen before it is
            // applied.
            pipeline.UnfreezeFromSerialization();
            // Blocks until the apply completes; the first credentials map is always empty and the
            // stream credentials come from extraData, empty when it has none.
            var result = pipelineController.ApplyChangesAsync(pipeline, new EncoderLocalPreview(), new Dictionary<string, Credentials>(),
                extraData?.StreamCredentials ?? new Dictionary<string, Credentials>(), true, false,
                unitNetwork.GetEthernetInterfaceInformation(NetworkInterfaceId.Lan1), unitNetwork.GetEthernetInterfaceInformation(NetworkInterfaceId.Lan2), false)
                .GetAwaiter().GetResult();
            lock (sync)
            {
                // The pipeline becomes the applied one whatever the result holds; a null, empty or
                // whitespace friendly name keeps the old one.
                appliedPipeline = pipeline;
                if (!string.IsNullOrWhiteSpace(settings.FriendlyName))
                {
                    friendlyName = settings.FriendlyName;
                }
            }
            Log($"Settings applied by {userName} from {remoteIp}: {result}");
            // Called after the lock is left; it takes the lock itself.
            return (result, GetSettings());
        }

        public (Result, int, DynamicSettings) SetInputGain(int portIndex, int gain)
        {
            // The set's result is returned with the gain read back from the controller, not with
            // the gain asked for, plus all current levels.
            var result = pipelineController.SetInputGain(portIndex, gain);
            pipelineController.GetInputGainAndMute(portIndex, out int applied, out _, out _);
            Log($"Input {portIndex} gain {gain}: {result}");
            return (result, applied, GetDynamicSettings());
        }

        public (Result, bool, DynamicSettings) SetInputMute(int portIndex, bool mute)
        {
            // The mute state returned is the one read back after the set.
            var result = pipelineController.SetInputMute(portIndex, mute);
            pipelineController.GetInputGainAndMute(portIndex, out _, out _, out bool applied);
            Log($"Input {portIndex} mute {mute}: {result}");
            return (result, applied, GetDynamicSettings());
        }

        public (Result, int, DynamicSettings) SetOutputVolume(int portIndex, int volume)
        {
            // The volume returned is the one read back after the set.
            var result = pipelineController.SetOutputVolume(portIndex, volume);
            pipelineController.GetOutputVolumeAndMute(portIndex, out int applied, out _, out _);
            Log($"Output {portIndex} volume {volume}: {result}");
            return (result, applied, GetDynamicSettings());
        }

        public (Result, bool, DynamicSettings) SetOutputMute(int portIndex, bool mute)
        {
            // The mute state returned is the one read back after the set.
            var result = pipelineController.SetOutputMute(portIndex, mute);
            pipelineController.GetOutputVolumeAndMute(portIndex, out _, out _, out bool applied);
            Log($"Output {portIndex} mute {mute}: {result}");
            return (result, applied, GetDynamicSettings());
        }

        public Result SetUserAction(Guid moduleID, UserAction userAction)
        {
            var result = pipelineController.SetUserAction(moduleID, userAction);
            Log($"User action {userAction} on {moduleID}: {result}");
            return result;
        }

        public Tuple<Result, UserAction> GetUserAction(Guid moduleID) => pipelineController.GetUserAction(moduleID);

        public List<StartableModuleInfo> GetStartableModulesInfo() => pipelineController.GetStartableModulesInfo();

        public Result Eject(string id)
        {
            // The storage's result is logged and returned as it is.
            var result = externalStorage.Eject(id);
            Log($"Eject {id}: {result}");
            return result;
        }

        /// <summary>
        /// Blocks the caller until the controller's asynchronous call completes.
        /// </summary>
        public StreamPrivateInformationList GetStreamPrivateInformationList() =>
            pipelineController.GetStreamPrivateInformationListAsync().GetAwaiter().GetResult();

        /// <summary>
        /// Starts taking statistics, one each <see cref="StatisticsPeriod"/>, raised with
        /// <see cref="StatisticsCreated"/>. Once; later calls do nothing.
        /// </summary>
        public void StartDeviceThread()
        {
            lock (sync)
            {
                // Created under the lock, so concurrent calls start one loop only.
                deviceThread ??= Task.Run(async () =>
                {
                    while (!stop.IsCancellationRequested)
                    {
                        try
                        {
                            // The first sample is raised at once, before any delay; an exception
                            // other than cancellation ends the task and with it the loop.
                            StatisticsCreated.Raise(this, new StatisticsCreatedEventArgs(await TakeStatisticsAsync()));
                            await Task.Delay(StatisticsPeriod, stop.Token);
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    }
                });
            }
        }

        public void Dispose()
        {
            // Unsubscribe, then cancel the loop, then wait at most five seconds for it to end.
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
            stop.Cancel();
            deviceThread?.Wait(TimeSpan.FromSeconds(5));
        }

        private async Task<Statistics> TakeStatisticsAsync()
        {
            // The same storage usage is both passed to the controller and put into the statistics.
            var storageUsages = externalStorage.BuildStorageUsage().ToArray();
            pipelineController.UpdateStorageInfo(storageUsages);
            var now = DateTime.UtcNow;
            var processTime = Process.GetCurrentProcess().TotalProcessorTime;
            // CPU seconds of this process per wall second per processor, as a percentage: 0.5 s
            // over 1 s on 4 processors gives 0.5 / 1 / 4 * 100 = 12.5.
            float processUsage = lastProcessTime.Time == default ? 0
                : (float)((processTime - lastProcessTime.Cpu).TotalSeconds / (now - lastProcessTime.Time).TotalSeconds / Environment.ProcessorCount * 100);
            lastProcessTime = (processTime, now);
            return new Statistics
            {
                CpuUsage = CpuUsage(),
                ProcessUsage = processUsage,
                Thermometers = (await lowLevelFrontEnd.RetrieveThermometersAsync()).Item2?.ToArray(),
                ModuleStatistics = await pipelineController.GetModuleStatisticsAsync(stop.Token),
                StorageUsages = storageUsages,
            };
        }

        /// <summary>
        /// Percentage of the machine's CPU time that was not idle since the last call (0 the
        /// first time), from /proc/stat.
        /// </summary>
        private float CpuUsage()
        {
            // The first line of /proc/stat is the aggregate cpu line; its label is skipped and the
            // remaining tick counts parsed.
            var fields = File.ReadLines("/proc/stat").First().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(long.Parse).ToArray();
            // Fields 3 and 4 are the idle and iowait ticks, both counted as idle; total is the sum
            // of every field.
            long idle = fields[3] + fields[4], total = fields.Sum();
            var (lastIdle, lastTotal) = lastCpuTime;
            lastCpuTime = (idle, total);
            // With idle up 300 and total up 400 since the last call, usage is 100 * (1 - 300 /
            // 400) = 25; the first call and an unchanged total give 0 and avoid dividing by zero.
            return lastTotal == 0 || total == lastTotal ? 0 : 100f * (1 - (float)(idle - lastIdle) / (total - lastTotal));
        }

        private DynamicSettings GetDynamicSettings()
        {
            // Inputs are the analog audio inputs plus the microphone when the device has one;
            // outputs are the analog audio outputs only.
            var inputs = lowLevelFrontEnd.AnalogAudioInputPortIndices.ToList();
            if (lowLevelFrontEnd.HasMicrophoneInput)
            {
                inputs.Add(lowLevelFrontEnd.MicrophoneInputPortIndex);
            }
            return new DynamicSettings
            {
                InputsSettings = inputs.Select(port =>
                {
                    // Each port's gain and mute are read from the controller at call time.
                    pipelineController.GetInputGainAndMute(port, out int gain, out _, out bool mute);
                    return new InputDynamicSettings { PortIndex = port, Gain = gain, Mute = mute };
                }).ToArray(),
                OutputsSettings = lowLevelFrontEnd.AnalogAudioOutputPortIndices.Select(port =>
                {
                    pipelineController.GetOutputVolumeAndMute(port, out int volume, out _, out bool mute);
                    return new OutputDynamicSettings { PortIndex = port, Volume = volume, Mute = mute };
                }).ToArray(),
            };
        }

        /// <summary>
        /// Always an encoder; an interface the unit lacks is null.
        /// </summary>
        private Information BuildInformation() => new Information
        {
            DeviceType = DeviceType.Encoder,
            EthernetInterface1 = unitNetwork.GetEthernetInterfaceInformation(NetworkInterfaceId.Lan1),
            EthernetInterface2 = unitNetwork.GetEthernetInterfaceInformation(NetworkInterfaceId.Lan2),
        };

        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            var newInformation = BuildInformation();
            lock (sync)
            {
                // Relies on Information's Equals; when it finds the rebuilt information equal,
                // nothing is stored and no event is raised.
                if (newInformation.Equals(information))
                {
                    return;
                }
                information = newInformation;
            }
            // Raised outside the lock with a copy made by GetInformation.
            InfoChanged.Raise(this, new InfoChangedEventArgs(GetInformation()));
        }

        private void Log(string message)
        {
            // AddLog with no list only builds the message, stamped now in UTC.
            LogChanged.Raise(this, new LogChangedEventArgs(AddLog(null, message)));
        }

        private static LogMessage AddLog(List<LogMessage> log, string message)
        {
            var logMessage = new LogMessage { Time = new SystemTime(DateTime.UtcNow), Message = message };
            // With a null list the message is only returned.
            log?.Add(logMessage);
            return logMessage;
        }

        private static Pipeline Frozen(Pipeline pipeline)
        {
            // Freezing the copy leaves the caller's pipeline unfrozen; null stays null.
            var frozen = pipeline?.DeepClone() as Pipeline;
            frozen?.FreezeForSerialization();
            return frozen;
        }
    }
}
