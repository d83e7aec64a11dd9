// First-commit members of PipelineController written against another vocabulary than the
// SV2 data model (alarm-driven recorder scheduling, SRT client re-query through NetUtils, a
// callback-topic event): they name types and members that exist nowhere in this tree
// (PipelineChangeAsyncLock, ProcessorSourceBase, RecorderSettings.SchedulerEnabled, NetUtils,
// SRTSettings.StreamerType, StartQueryStreamProperties, Callback_Topics, CallbackTopic). Moved
// here unchanged from QUALETRO/Device/Interface/PipelineController.cs and
// PipelineController.Events.cs; this file is kept out of the build (see README). The SV2 schedule
// is evaluated when a pipeline is applied, and the SRT caller monitor in
// PipelineController.Pipeline.cs is the one the constructor starts.
namespace SV2.Device.Interface
{
    internal partial class PipelineController
    {
        /// <summary>
        /// Starts a named thread that, once a second, recomputes each recorder's SchedulerEnabled
        /// flag under the LowLevelRecorder lock. The flag is built from the alarm settings of the
        /// sources upstream of the recorder, and the user's action then adjusts it. The thread
        /// stops when the token is seen cancelled at the top of a pass or when an exception escapes
        /// the loop.
        /// </summary>
        private void StartRecordingSchedulerThread(CancellationToken cancelToken)
        {
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        if (cancelToken.IsCancellationRequested)
                            break;
                        // Blocks this dedicated thread until it holds the async lock, so a pass
                        // never overlaps another holder of LowLevelRecorder, such as the SRT
                        // monitor thread.
                        PipelineChangeAsyncLock.LowLevelRecorder.LockAsync().Wait();

                        // Every recorder is reset to false first, so the OR below starts fresh on
                        // each pass. Without the reset, a flag set by a source would stay set
                        // after that source's alarm was turned off.
                        foreach (var recorder
                            in currentFunctionalPipeline.Modules.OfType<Recorder>())
                            recorder.Settings.SchedulerEnabled = false;

                        // Every recorder downstream of a source of this kind gets that source's
                        // NominalInputAlarmEnabled ORed into its flag. One enabled source is
                        // enough: a recorder fed by two sources with alarms false and true ends up
                        // true.
                        foreach (var recorderSource in currentFunctionalPipeline.Modules.Where(m => m is ProcessorSourceBase))
                        {
                            List<IModule> downstreamModules = new List<IModule>();

                            // The list is passed in as an accumulator, and the call adds the
                            // modules that depend on recorderSource to it.
                            GetDownstreamDependentModules(recorderSource, downstreamModules);
                            foreach (var dsm in downstreamModules)
                            {
                                var recMod = (dsm as Recorder);
                                if ((recMod != null) && (recorderSource is ProcessorSourceBase))
                                    recMod.Settings.SchedulerEnabled |= (recorderSource as ProcessorSourceBase).Settings.NominalInputAlarmEnabled;
                            }
                        }

                        // Keeps only the recorders whose flag has a value that is true, so null
                        // and false are both left out. ToList takes a snapshot before the loop
                        // below changes flags.
                        var activeRecorders
                            = currentFunctionalPipeline.Modules
                                .OfType<Recorder>().Where(r =>
                                    (r.Settings.SchedulerEnabled.HasValue) && (r.Settings.SchedulerEnabled.Value))
                                .ToList();

                        foreach (var recorder in activeRecorders)
                        {
                            // The user action has the final say over the flag for recorders the
                            // sources enabled. Stop clears it.
                            switch (recorder.Settings.UserAction)
                            {
                                // Every recorder in this list already holds true, so Start leaves
                                // it unchanged and so does any action other than Start or Stop.
                                // Only Stop changes the flag here.
                                case UserAction.Start:
                                    recorder.Settings.SchedulerEnabled = true;
                                    break;
                                case UserAction.Stop:
                                    recorder.Settings.SchedulerEnabled = false;
                                    break;
                            }
                        }
                        // The lock is released before the sleep, so the other holders of
                        // LowLevelRecorder can run during the one-second pause.
                        PipelineChangeAsyncLock.LowLevelRecorder.Release();
                        // Cancellation is checked only at the top of a pass, so stopping can take
                        // up to this pause plus one pass.
                        Thread.Sleep(1000);
                    }
                }
                catch (OperationCanceledException)
                {
                    Log.Error("[PipelineController] Monitoring ended gracefully.", exception: null);
                }
                catch (Exception ex)
                {
                    Log.Error("[PipelineController] Exception ouccrued!", exception: ex);
                }
                finally
                {
                    Log.Info("[PipelineController] Monitoring task exiting...");
                }

            }) { Name = "PipeCtl/RecSchd" }.Start();
        }

        /// <summary>
        /// Starts a named thread that, every 1.5 s and under the same LowLevelRecorder lock, walks
        /// the SRT streamers set up as continuous or triggered clients. For each one whose IP state
        /// is anything other than NotObtained, it asks the library to query the stream properties
        /// again toward the streamer's host and port. Nothing here compares the address with the
        /// previous pass, so the query is repeated on each pass for as long as the state stays
        /// obtained.
        /// </summary>
        private void StartSrtUnicastIPChangeMonitorThread(CancellationToken cancelToken)
        {
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        if (cancelToken.IsCancellationRequested)
                            break;
                        PipelineChangeAsyncLock.LowLevelRecorder.LockAsync().Wait();

                        foreach (var mod in currentFunctionalPipeline.Modules)
                        {
                            if (mod is Streamer<SRTSettings>)
                            {
                                var streamer = mod as Streamer<SRTSettings>;
                                var srtSettings = streamer.Settings;
                                var protocol = srtSettings.Protocol;
                                var streamerType = srtSettings.StreamerType;
                                // A module is handled only when its protocol is SRT and its mode
                                // is one of the two client modes. Any other protocol or mode is
                                // skipped.
                                if ((protocol == StreamingProtocol.SRT))
                                {
                                    if ((streamerType == SRTSettings.Mode.ContinuousClient) ||
                                        (streamerType == SRTSettings.Mode.TriggeredClient))
                                    {
                                        // This part is specific to SRT Unicast Triggered client:
                                        // we have to release and reestablish SRT connection if we have IP address change
                                        var ipObtainedState = NetUtils.GetIpAddressObtainedState(mod.ModuleID.ToString());
                                        // Any state other than NotObtained counts as obtained.
                                        bool? ipObtained = (ipObtainedState != NetUtils.IpAdressObtainedState.NotObtained);
                                        if (ipObtained.GetValueOrDefault())
                                        {
                                            try
                                            {
                                                var streamProperties = streamer.Properties;
                                                var ipAddr = NetUtils.EthernetInterface.IPAddress;
                                                var mediaSockAddr = NetUtils.EthernetInterface.MediaIPAddress;
                                                var newStreamingDestination = $"srt://{streamProperties.HostName}:{streamProperties.Port}";
                                                // The dictionary indexer throws when the module has
                                                // no instance. Like any other failure in this block,
                                                // that exception is swallowed by the catch below, so
                                                // the streamer is skipped for this pass only.
                                                var instance = this.xmslInstanceDataByModuleID[mod.ModuleID];
                                                var apNameNa = $"{StreamingProtocol.SRT}.{mod.ModuleID}.streamer{(((mod.ModuleID.GetHashCode() % 2) == 0) ? "" : ".")}";
                                                // The access point name is prefixed with the media
                                                // address, its dots replaced by underscores, so
                                                // a.b.c.d becomes a_b_c_d. Without a media address
                                                // the prefix is 0_0_0_0.
                                                var arNetworkAPName = (mediaSockAddr != null)
                                                    ? $"{mediaSockAddr.ToString().Replace('.', '_')}/{apNameNa}"
                                                    : $"0_0_0_0/{apNameNa}";
                                                // Passes the module ID, the library instance handle,
                                                // the built access point name and the destination to
                                                // the query.
                                                StartQueryStreamProperties(
                                                    mod.ModuleID,
                                                    instance.Handle,
                                                    arNetworkAPName,
                                                    false,
                                                    newStreamingDestination);
                                            }
                                            catch
                                            {
                                                // mediaSockAddr is not obtained yet; ignore
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The lock is released before the sleep, so the recorder scheduler thread
                        // can take it in between passes.
                        PipelineChangeAsyncLock.LowLevelRecorder.Release();
                        Thread.Sleep(1500);
                        // Let SRT/IP registration complete and wait for  SRT property querying.
                    }
                }
                catch (OperationCanceledException)
                {
                    Log.Error("[PipelineController] Monitoring ended gracefully.", exception: null);
                }
                catch (Exception ex)
                {
                    Log.Error("[PipelineController] Exception ouccrued!", exception: ex);
                }
                finally
                {
                    Log.Info("[PipelineController] Monitoring task exiting...");
                }

            })
            { Name = "PipeCtl/SrtMonitoring" }.Start();
        }

        /// <summary>
        /// Handles library return-code callbacks and acts only on the input-signal-detection topic.
        /// Each report is merged into a per-port record under inputSignalInfoAsyncLock, so reports
        /// for the same port are applied one at a time. As an async void method, it gives its
        /// caller no task to await.
        /// </summary>
        async void XmslModuleReturnCodeHandlerAsync(XMSLModuleReturnCodeEventArgs e)
        {
            if (e.CallbackTopic == (uint)Callback_Topics.DEVICE_INPUT_SIGNAL_DETECTION)
            {
                using (await inputSignalInfoAsyncLock.LockAsync().ConfigureAwait(false))
                {
                    // Events of any other type under this topic are ignored.
                    var signalQueryEventArgs = e as InputSignalChangedEventArgs;
                    if (signalQueryEventArgs != null)
                    {
                        // These flags decide which half of the stored record a report may touch,
                        // and the other half keeps its earlier values. An audio-only report, for
                        // example, leaves the stored video presence and parameters unchanged.
                        var hasAudio = signalQueryEventArgs.DetectionPerformed.HasFlag(AVCombination.Audio);
                        var hasVideo = signalQueryEventArgs.DetectionPerformed.HasFlag(AVCombination.Video);

                        // The first report for a port creates that port's record and sets its
                        // index. Later reports update the same record.
                        if (!inputSignalInfoByPortIndex.TryGetValue(signalQueryEventArgs.InputPortIndex, out var sourceInputSignalInfo))
                        {
                            inputSignalInfoByPortIndex[signalQueryEventArgs.InputPortIndex] = sourceInputSignalInfo = new InputSignalInfo();
                            sourceInputSignalInfo.InputPortIndex = signalQueryEventArgs.InputPortIndex;
                        }

                        // Update specified fields of the continuously monitored input signal info.
                        if (signalQueryEventArgs.TimedOut)
                        {
                            // We have a time out, which means that there is no AV signal presence on
                            // the supposed HDMI input source.
                            // Therefore, we want to reset the source's detected video and audio signal
                            // presence to false, indicating that no signal is actually present.
                            if (hasAudio)
                                sourceInputSignalInfo.IsAudioPresent = false;
                            // A timeout clears only the presence flags. The last stored parameters
                            // stay in the record.
                            if (hasVideo)
                                sourceInputSignalInfo.IsVideoPresent = false;
                        }
                        else
                        {
                            // A proper input signal status is returned from the device.
                            if (hasAudio)
                            {
                                // Presence and parameters are both taken from the report,
                                // replacing the stored values even when the report's parameters
                                // are null.
                                sourceInputSignalInfo.IsAudioPresent = signalQueryEventArgs.IsAudioSignalPresent;
                                sourceInputSignalInfo.AudioParameters = signalQueryEventArgs.AudioParameters;
                            }

                            if (hasVideo)
                            {
                                sourceInputSignalInfo.IsVideoPresent = signalQueryEventArgs.IsVideoSignalPresent;
                                sourceInputSignalInfo.VideoParameters = signalQueryEventArgs.VideoParameters;
                            }
                        }
                    }
                }
            }
        }
    }
}
