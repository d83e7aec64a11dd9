/*
 * Turns user start/stop choices into native source calls and reacts to native notifications for
 * the pipeline controller. ApplyUserActionToXMSLFollowingPipeline goes through each capture module
 * of a pipeline and calls start or stop on its native handle, gathering per-module results into
 * one aggregate. The notification handlers (hot plug, net server ready, file open/closed) take
 * pipelineChangeAsyncLock and look up the module behind the event's handle through
 * xmslInstanceDataByModuleID and currentFunctionalPipeline. They then raise the matching public
 * event. The compatibility and active-capture helpers compare upstream capture modules with
 * per-port signal info; the compatibility check reads that info under inputSignalInfoAsyncLock.
 */
namespace SV2.Device.Interface
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using Nito.AsyncEx;
    using Utilities.Device.Core;
    using static SV2.Device.Interface.NativeMethods;
    using AudioCaptureSettings = SV2.Types.AudioCaptureSettings;
    using Credentials = SV2.Types.Credentials;
    using Encoder = SV2.Types.Encoder;
    using EncoderLocalPreview = SV2.Types.EncoderLocalPreview;
    using FrameRate = SV2.Types.FrameRate;
    using IModule = SV2.Types.IModule;
    using RTMPSettings = SV2.Types.RTMPSettings;
    using RTSPSettings = SV2.Types.RTSPSettings;
    using SRTSettings = SV2.Types.SRTSettings;
    using HLSSettings = SV2.Types.HLSSettings;
    using AnalogAudioCaptureSettings = SV2.Types.AnalogAudioCaptureSettings;
    using MicrophoneCaptureSettings = SV2.Types.MicrophoneCaptureSettings;
    using Pipeline = SV2.Types.Pipeline;
    using Recorder = SV2.Types.Recorder;
    using RecorderSettings = SV2.Types.RecorderSettings;
    using Size = SV2.Types.Size;
    using UserAction = SV2.Types.UserAction;
    using VideoCapture = SV2.Types.VideoCapture;
    using VideoCaptureSettings = SV2.Types.VideoCaptureSettings;
    using EncoderSettings = SV2.Types.EncoderSettings;
    using VideoProcessorSource = SV2.Types.VideoProcessorSource;
    using StreamingProtocolSettingsBase = SV2.Types.StreamingProtocolSettingsBase;
    using MPEG2TSSettings = SV2.Types.MPEG2TSSettings;
    using RTPSettings = SV2.Types.RTPSettings;
    using AnalogAudioCapture = SV2.Types.AnalogAudioCapture;
    using MicrophoneCapture = SV2.Types.MicrophoneCapture;
    using AnalogAudioOutput = SV2.Types.AnalogAudioOutput;
    using AudioCapture = SV2.Types.AudioCapture;
    using AVProcessor = SV2.Types.AVProcessor;
    using SV2.Types;
    using System.Threading;
    using Nito.AsyncEx.Synchronous;
    using System.IO;

    /// <summary>
    /// This class controls the XMSL pipeline and its modules
    /// </summary>
    partial class PipelineController
    {
        /// <summary>
        /// Decides whether a streamer or recorder's stored audio/video expectation still matches
        /// what its upstream captures can deliver now. It builds the audio and video expectations
        /// from the upstream captures' port signal info and fail-safe settings. It then narrows
        /// them by the feeding encoder's content types and compares the result with ExpectsAudio
        /// and ExpectsVideo. When native data or upstream roots are missing, the caller's
        /// considerCompatibleOnInsufficientData is the answer.
        /// </summary>
        private bool IsStreamerOrRecorderAVSettingCompatibleWithCurrentInputSignals(IModule terminalModule, bool considerCompatibleOnInsufficientData)
        {
            XmslModuleData terminalModuleXmslData;
            // Without native instance data there is nothing to compare against, so the caller's
            // flag is returned.
            if (!xmslInstanceDataByModuleID.TryGetValue(terminalModule.ModuleID, out terminalModuleXmslData))
            {
                return considerCompatibleOnInsufficientData;
            }

            var upstreamCaptureModules = new List<IModule>();
            // GetUpstreamRootModules fills the list with the roots feeding terminalModule; an
            // empty list means no capture feeds it.
            GetUpstreamRootModules(terminalModule, upstreamCaptureModules);
            if (upstreamCaptureModules.Count == 0)
            {
                return considerCompatibleOnInsufficientData;
            }

            // Both flags start false and are only ever raised inside the loop, so one qualifying
            // capture is enough: two video captures where only one has signal still give a video
            // expectation of true.
            bool storedAudioExpectation = false;
            bool storedVideoExpectation = false;
            // The per-port signal map is read under inputSignalInfoAsyncLock. This is the
            // synchronous Lock, so the calling thread blocks while waiting.
            using (inputSignalInfoAsyncLock.Lock())
            {
                foreach (var upstreamCaptureModule in upstreamCaptureModules)
                {
                    var audioCapture = upstreamCaptureModule as AudioCapture;
                    var analogAudioCapture = upstreamCaptureModule as AnalogAudioCapture;
                    var microphoneCapture = upstreamCaptureModule as MicrophoneCapture;
                    var videoCapture = upstreamCaptureModule as VideoCapture;
                    if (audioCapture != null || analogAudioCapture != null || microphoneCapture != null || videoCapture != null)
                    {
                        // The null-coalescing chain takes the port from whichever cast succeeded.
                        // videoCapture is only reached when the three audio casts are null, and
                        // the enclosing check makes it non-null then.
                        int portIndex = audioCapture?.PortIndex ?? analogAudioCapture?.PortIndex ?? microphoneCapture?.PortIndex ?? videoCapture.PortIndex;
                        // Only the audio module types feed isStarting. For a VideoCapture the
                        // chain falls through to UserAction.Stop, so video relies on its own
                        // UserAction check further down.
                        bool isStarting =
                            ((audioCapture?.Settings?.UserAction ??
                            analogAudioCapture?.Settings?.UserAction ??
                            microphoneCapture?.Settings?.UserAction) ?? UserAction.Stop) == UserAction.Start;

                        InputSignalInfo portSignalInfo;
                        // A port without an entry in inputSignalInfoByPortIndex adds nothing to
                        // either expectation.
                        if (inputSignalInfoByPortIndex.TryGetValue(portIndex, out portSignalInfo))
                        {
                            //Retreive these two settings values for each AudioCapture module - not just microphone
                            if (Pipeline.IsAnAudioCaptureModule(upstreamCaptureModule))
                            {
                                // A capture that is not set to Start never raises the audio
                                // expectation, even when audio is present on its port.
                                if (isStarting)
                                {
                                    if (portSignalInfo.IsAudioPresent)
                                    {
                                        storedAudioExpectation = true;
                                    }
                                    else
                                    {
                                        //no audio present case: see if AudioCapture module is set to send a fail-sage "audio" source
                                        if (audioCapture != null)
                                        {
                                            // With no audio on the port, an AudioCapture still
                                            // counts as providing audio when fail-safe audio is
                                            // enabled. The OR keeps a true already set by an
                                            // earlier module.
                                            storedAudioExpectation = storedAudioExpectation || audioCapture.Settings.FailSafeAudioEnabled;
                                        }
                                        // A microphone capture's fail-safe flag also counts
                                        // if both casts ever succeed.
                                        if (microphoneCapture != null)
                                        {
                                            storedAudioExpectation = storedAudioExpectation || microphoneCapture.Settings.FailSafeMicInput;
                                        }
                                        Log.Info($"AudioCapture fail safe provide audio = {storedAudioExpectation}");
                                    }
                                }
                            }
                            if (videoCapture != null)
                            {
                                // Present video raises the expectation whatever the capture's
                                // UserAction is; only the fail-safe path below checks for Start.
                                if (portSignalInfo.IsVideoPresent)
                                {
                                    storedVideoExpectation = true;
                                }
                                else
                                //no video present case: see if AV procesor is set to send a fail-safe video source
                                {
                                    // Without video, the capture still counts when it is set to
                                    // Start and one of its outputs is a VideoProcessorSource
                                    // feeding an AVProcessor that has an entry in
                                    // xmslFailSafeByAVProcessorID.
                                    foreach (var out_ in videoCapture.Outs)
                                    {
                                        var videoProcessorSource = out_ as VideoProcessorSource;
                                        if (videoProcessorSource != null &&
                                            videoProcessorSource.Out != null)
                                        {
                                            var avProcessor = videoProcessorSource.Out as AVProcessor;
                                            if (avProcessor != null &&
                                                videoCapture.Settings.UserAction == UserAction.Start &&
                                                xmslFailSafeByAVProcessorID.ContainsKey(avProcessor.ModuleID))
                                            {
                                                storedVideoExpectation = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Roots of any other type are logged and skipped, leaving both
                        // expectations as they were.
                        Log.Warn($"{terminalModule.GetType().Name} {terminalModule.ModuleID} has upstream root " +
                            $"module {upstreamCaptureModule?.GetType().Name ?? "null"} {upstreamCaptureModule?.ModuleID.ToString() ?? string.Empty} which " +
                            $"is neither a audio or video capture module - should not happen");
                    }
                }
            }

            //Supporting upstream  usecases  and Streamer settings
            var streamerOrRecorder = terminalModule as IInModule;
            // The encoder is the terminal module's In. A terminal that is not an IInModule, or is
            // fed by something other than an Encoder, skips this narrowing.
            var encoder = streamerOrRecorder?.In as Encoder;
            if (encoder != null)
            {
                //apply necessary settings from the encoder DSP combination algorithem
                if (encoder.Settings.ContentTypesUsed == AVCombination.Audio)
                {
                    // An audio-only encoder drops any video expectation and a video-only one drops
                    // audio. For example, audio and video present with ContentTypesUsed equal to
                    // Audio gives audio true and video false.
                    storedVideoExpectation = false;
                }
                if (encoder.Settings.ContentTypesUsed == AVCombination.Video)
                {
                    storedAudioExpectation = false;
                }
            }

            bool isCompatible = true;
            // When nothing is expected, the module counts as compatible whatever it expects.
            // Otherwise both flags must match exactly, so a module expecting audio and video while
            // only video is available is incompatible.
            if ((!storedAudioExpectation && !storedVideoExpectation))
            {
                isCompatible = true;
            }
            else
            {
                isCompatible = (terminalModuleXmslData.ExpectsAudio == storedAudioExpectation &&
                            terminalModuleXmslData.ExpectsVideo == storedVideoExpectation);
            }
            return isCompatible;
        }

        /// <summary>
        /// Applies each capture module's UserAction to its native source: Start calls
        /// Xmsl_StartSource on the stored handle, and any other action calls Xmsl_StopSource. Each
        /// capture module adds one Result. The aggregate becomes a single Success when all of them
        /// succeeded; otherwise it carries every individual result.
        /// </summary>
        private AggregateResult ApplyUserActionToXMSLFollowingPipeline(Pipeline pipeline)
        {
            var moduleName = nameof(ApplyUserActionToXMSLFollowingPipeline);

            List<Result> results = new List<Result>();
            //Get all source modules (not dependent on other modules for input)
            var allInputModules = pipeline.Modules.Where(m => Pipeline.IsACaptureModule(m));
            foreach (var module in allInputModules)
            {
                VideoCapture videoInput = module as VideoCapture;
                AudioCapture audioInput = module as AudioCapture;
                AnalogAudioCapture analogAudioInput = module as AnalogAudioCapture;
                MicrophoneCapture microphoneInput = module as MicrophoneCapture;

                XmslModuleData moduleData;
                if (xmslInstanceDataByModuleID.TryGetValue(module.ModuleID, out moduleData))
                {
                    // The action comes from whichever cast matched, tried in the order video,
                    // audio, analog audio, microphone.
                    var userAction = (videoInput?.Settings.UserAction) ??
                                    (audioInput?.Settings.UserAction) ??
                                    (analogAudioInput?.Settings.UserAction) ??
                                    (microphoneInput.Settings.UserAction);

                    LowLevelReturnCode retCode;
                    // Any action other than Start leads to Xmsl_StopSource, not only an explicit
                    // Stop.
                    if (userAction == UserAction.Start)
                    {
                        retCode = Xmsl_StartSource(moduleData.Handle);
                    }
                    else
                    {
                        retCode = Xmsl_StopSource(moduleData.Handle);
                    }

                    if (retCode == LowLevelReturnCode.Success)
                    {
                        string rcInfo = string.Format("{0} module #{1} {2} is {3}",
                            module.GetType().Name, module.ModuleID, moduleData.Handle,
                            userAction == UserAction.Start ? "started" : "stopped");
                        // On success the local-preview cache receives the new start state for this
                        // handle; a failed call leaves the cache as it was.
                        LocalPreview_UpdateCacheWithStartState(moduleData.Handle, userAction);
                        Log.Info(rcInfo);
                        results.Add(new LowLevelResult(retCode, moduleName, rcInfo));
                    }
                    else
                    {
                        string rcInfo = string.Format("{0} module #{1} {2} failed {3} command with return code {4}",
                            module.GetType().Name,
                            module.ModuleID,
                            moduleData.Handle,
                            userAction == UserAction.Start ? "Start" : "Stop",
                            retCode);
                        Log.Error(rcInfo);
                        results.Add(new LowLevelResult(retCode, moduleName, rcInfo));
                    }
                }
                else
                {
                    // Note process xml is only loaded when there is a compatible video signal
                    //This branch is hit for all non-managed capture modules (FNE's VideoCapture is one such example)
                    var rcInfo = string.Format("Unable to find XMSL handle for {0} module #{1} - assuming no input", module.GetType().Name, module.ModuleID);
                    Log.Warn(rcInfo);
                    // A capture with no native handle is reported as UnexpectedError, so the
                    // aggregate is not a success even though no native call failed.
                    results.Add(new Result(ResultValue.UnexpectedError, moduleName, rcInfo));
                }
            }

            // When every module succeeded, the per-module details are replaced by a single Success
            // result.
            if (AggregateResult.AreAllSuccess(results))
            {
                return new AggregateResult(ResultValue.Success, moduleName);
            }

            return new AggregateResult(results);
        }

        /// <summary>
        /// Maps a pipeline module type to its native module type name. All three audio capture
        /// types share one name, and null or unlisted types get placeholder texts instead of
        /// throwing. Matching is by exact type, so a subclass of a listed type falls through to the
        /// unknown placeholder.
        /// </summary>
        private string GetXMSLModuleTypeFromPipelineModule(Type moduleType)
        {
            if (moduleType == null)
            {
                return "(No module)";
            }
            if (moduleType == typeof(VideoCapture))
            {
                return "VideoCapture";
            }
            if (moduleType == typeof(AudioCapture) || moduleType == typeof(AnalogAudioCapture) || moduleType == typeof(MicrophoneCapture))
            {
                return "AudioCapture";
            }
            if (moduleType == typeof(AVProcessor))
            {
                return "Compositor"; //XMSL handles the distinction of fail-safe setups
            }
            if (moduleType == typeof(Recorder))
            {
                return "FileWriter";
            }
            // The generic check is needed because Streamer is closed over each protocol's settings
            // type: Streamer<RTSPSettings> and Streamer<SRTSettings> both map here.
            if (moduleType.IsGenericType && moduleType.GetGenericTypeDefinition() == typeof(Streamer<>))
            {
                return "NetServer";
            }
            if (moduleType == typeof(AnalogAudioOutput))
            {
                return "AudioPlayback";
            }

            return "(Unknown module type)";
        }

        #region XMSL notifications

        //Note: pipelineChangeLock must be acquired before accessing pipeline

        private async void MonitorHotPlugDetectedHandlerAsync(object sender, XMSLMonitorHotPlugDetectedEventArgs e)
        {
            // The whole plug change is handled under pipelineChangeAsyncLock, as the note above
            // requires, because the DisplayPort branch reads the values last passed to apply.
            using (await pipelineChangeAsyncLock.LockAsync().ConfigureAwait(false))
            {
                bool isHotPlugged = e.IsPlugged;

                bool passthroughCapable = false;
                var edidName = string.Empty;
                var hdmiEDIDName = string.Empty;
                VideoMode edidVideoMode = new VideoMode();
                // For the non-DisplayPort outputs, the passthrough state of the related input port
                // is queried and PassthroughChanged is raised. On unplug only the capability is
                // queried, so the EDID names stay empty and the video mode stays at its default.
                if (!e.IsOnBoardDisplayPort) //means it is HDMI OUT 1 or HDMI OUT 0
                {
                    if (e.IsPlugged)
                    {
                        lowLevelFrontEnd.GetPassthroughInformation(e.VideoInPortIndex, out passthroughCapable, out hdmiEDIDName, out edidName, out edidVideoMode);
                    }
                    else
                    {
                        passthroughCapable = lowLevelFrontEnd.IsPassthroughCapable(e.VideoInPortIndex);
                    }

                    PassthroughChanged?.Invoke(this, new PassthroughEventArgs(passthroughCapable, isHotPlugged, edidName, hdmiEDIDName, edidVideoMode, (int)e.VideoInPortIndex));
                }
                else //display port logic should be implemented in AVIO for DP3. However software does not have much info about them
                {
                    // DisplayPort changes raise no event. The plug state is stored and local
                    // preview post-processing is re-run with the local preview and pipeline last
                    // passed to apply.
                    isDisplayPortPlugged = e.IsPlugged;
                    PerformLocalPreviewPostApplyProcessing(localPreviewPassedToApply, pipelinePassedToApply);
                }
            }
        }

        private async void NetServerIsReadyHandlerAsync(object sender, XMSLNetServerEventArgs e)
        {
            // The handler is copied to a local so the null check and the final invocation use the
            // same delegate.
            var netServerStateChanged = NetServerStateChanged;
            if (netServerStateChanged != null)
            {
                // Starts as true and is only recomputed when the streamer module is found in the
                // current pipeline.
                bool isStreamSourceAddressUnavailable = true;

                //Determine friendly name from the XmslInstanceData
                KeyValuePair<Guid, XmslModuleData> streamerEntry;
                string streamFriendlyName = string.Empty; ;
                using (await pipelineChangeAsyncLock.LockAsync().ConfigureAwait(false))
                {
                    // Looks up the module ID whose native handle matches the event. When nothing
                    // matches, FirstOrDefault gives a default pair whose Key is Guid.Empty, which
                    // is what the following checks test.
                    streamerEntry = xmslInstanceDataByModuleID.Where(p => p.Value.Handle == e.ModuleHandle).FirstOrDefault();
                    if (streamerEntry.Key != Guid.Empty)
                    {
                        var streamer = currentFunctionalPipeline.Modules.Where(m => m.ModuleID == streamerEntry.Key).FirstOrDefault();

                        if (streamer != null)
                        {
                            var protocolSettings = Types.StreamingProtocolSettingsBase.GetStreamBaseSettings(streamer);
                            streamFriendlyName = protocolSettings?.FriendlyName;
                            isStreamSourceAddressUnavailable = IsStreamSourceAddressUnavailable(streamer);
                        }
                    }
                }
                // The lock is released and taken again between the two blocks, so the streamer is
                // looked up a second time. If it is gone by then, the defaults below are sent.
                if (streamerEntry.Key != Guid.Empty)
                {
                    StreamingProtocol protocol = StreamingProtocol.RTSP;
                    PixelFormat pixelFormat = PixelFormat.Unknown;
                    FrameRate frameRate = new FrameRate() { Numerator = 60, Denominator = 1 }; // arbitrary - presumably > 0
                    Size frameSize = null;
                    bool isAudioPresent = false;
                    Types.AACProfile audioProfile = Types.AACProfile.Unknown;
                    bool streamCredentialsExist = false;
                    // Starts with the URL from the event; RTSP and HLS replace it when a hostname
                    // resolves.
                    string serverURL = e.ServerURL;

                    using (await pipelineChangeAsyncLock.LockAsync().ConfigureAwait(false))
                    {
                        var streamer = currentFunctionalPipeline.Modules.Where(m => m.ModuleID == streamerEntry.Key).FirstOrDefault();
                        if (streamer != null)
                        {
                            if (streamer is Streamer<RTSPSettings>)
                            {
                                var rtspStreamer = streamer as Streamer<RTSPSettings>;
                                protocol = StreamingProtocol.RTSP;
                                //append ip address since XMSL streaming server works with it
                                var hostname = string.Empty;
                                // The URL is rebuilt around the resolved hostname; if resolution
                                // leaves the hostname empty, the event's URL is kept.
                                TryResolveStreamSourceHostname(streamer, ref hostname);
                                if (!string.IsNullOrEmpty(hostname))
                                {
                                    serverURL = rtspStreamer.Settings.GetStreamURL(hostname);
                                }
                                //Note: still passing credential if they exist
                                var streamCredential = streamCredentials.RetrieveCredentials(rtspStreamer.Settings.PathSuffix);
                                // Only whether credentials exist is reported. The lookup key is
                                // the path suffix for RTSP, the push location for RTMP and the
                                // base port as text for SRT.
                                streamCredentialsExist = (streamCredential != null);
                            }
                            else if (streamer is Streamer<RTPSettings>)
                            {
                                protocol = StreamingProtocol.RTP;
                                //RTP does not support authentication
                            }
                            else if (streamer is Streamer<RTMPSettings>)
                            {
                                var rtmpStreamer = streamer as Streamer<RTMPSettings>;
                                protocol = StreamingProtocol.RTMP;
                                var streamCredential = streamCredentials.RetrieveCredentials(rtmpStreamer.Settings.PushLocation);
                                streamCredentialsExist = (streamCredential != null);
                            }
                            else if (streamer is Streamer<MPEG2TSSettings>)
                            {
                                protocol = StreamingProtocol.MPEG2TS;
                                //MPEG-TS UDP does not support authentication
                            }
                            else if (streamer is Streamer<SRTSettings>)
                            {
                                var srtStreamer = streamer as Streamer<SRTSettings>;
                                protocol = StreamingProtocol.SRT;
                                var streamCredential = streamCredentials.RetrieveCredentials(srtStreamer.Settings.BasePort.ToString());
                                streamCredentialsExist = (streamCredential != null);
                            }
                            else if (streamer is Streamer<HLSSettings>)
                            {
                                var hlsStreamer = streamer as Streamer<HLSSettings>;
                                protocol = StreamingProtocol.HLS;
                                //append ip address since XMSL streaming server works with it
                                var hostname = string.Empty;
                                TryResolveStreamSourceHostname(streamer, ref hostname);
                                if (!string.IsNullOrEmpty(hostname))
                                {
                                    serverURL = hlsStreamer.Settings.GetStreamURL(hostname);
                                }
                            }
                            // Pixel format, frame size and frame rate come from the encoder chain
                            // here, so the 60/1 default frame rate only reaches the event when the
                            // streamer is not found.
                            GetStreamSettingsFromEncoderAndUp(streamer as IInModule, out pixelFormat, out frameSize, out frameRate);
                            // Audio presence and AAC profile come from the Encoder feeding the
                            // streamer; a non-encoder input leaves audio absent and the profile
                            // Unknown.
                            GetAudioEncodingInfo(((IInModule)streamer).In as Encoder, out isAudioPresent, out audioProfile);
                        }
                    }

                    // The event is raised outside the lock. Its frame size comes from the stored
                    // native module data rather than from the encoder chain, and a null stored
                    // size gives null.
                    netServerStateChanged(this, new StreamerEventArgs(streamerEntry.Key, e.IsReady, serverURL, protocol, e.SessionProtocol, streamFriendlyName,
                        streamerEntry.Value?.FrameSize?.DeepClone() as Size, frameRate, pixelFormat, isAudioPresent, audioProfile, streamCredentialsExist, isStreamSourceAddressUnavailable));
                }
            }
        }

        /// <summary>
        /// Handles a native file open or close. Short closed files are deleted first. Then, under
        /// pipelineChangeAsyncLock, the network share mount is tracked per file path and a
        /// per-handle open counter decides whether RecorderStateChanged is raised, so overlapping
        /// files of one recorder produce one opening and one closing event.
        /// </summary>
        private async void FileWriteOpenClosedHandlerAsync(object sender, XMSLFileOpenClosedEventArgs e)
        {
            Log.Debug($"[Recorder] IsOpening= {e.IsOpening} path= {e.FilePath} Duration = {e.FileDuration} ");
            // Only closing events with a duration of 5 seconds or less lead to deletion: a 4 s
            // file is removed and a 6 s file kept. This runs outside the lock, whether or not
            // anyone listens to the event.
            if (!e.IsOpening && e.FileDuration <= TimeSpan.FromSeconds(5))
            {
                // The drive holding the file's folder must answer within the default timeout and
                // the file must exist; otherwise only a message is logged.
                if (DriveUtils.GetDriveInfo(System.IO.Directory.GetParent(e.FilePath).FullName, out var driveInfo, DriveUtils.GetDriveInfoDefaultTimeout)
                    && System.IO.File.Exists(e.FilePath))
                {
                    //The file is too small because it stops going under a certain size. 
                    //Thus, we should delete this artefact file.
                    try
                    {
                        System.IO.File.Delete(e.FilePath);
                        Log.Info($"[Recorder] Delete file because file duration is smaller than 5 secondes: File duration: {e.FileDuration} " +
                                $"File path: {e.FilePath} Module: {e.ModuleHandle} ");
                    }
                    catch (Exception ex)
                    {
                        // A failed delete is logged at info level and does not stop the state
                        // handling below.
                        Log.Info($"[Recorder] Impossible to delete the file even if it's smaller than 5 secondes: File path: {e.FilePath} " +
                                $"Module: {e.ModuleHandle} Exception: {ex}");
                    }
                }
                else
                {
                    Log.Info($"[Recorder] {e.FilePath} doesn't exist or is unaccessible. Cannot delete it.");
                }
            }
            var recorderStateChanged = RecorderStateChanged;
            if (recorderStateChanged != null)
            {
                RecorderEventArgs args = null;
                using (await pipelineChangeAsyncLock.LockAsync().ConfigureAwait(false))
                {
                    var entry = xmslInstanceDataByModuleID.Where(p => p.Value.Handle == e.ModuleHandle).FirstOrDefault();
                    if (entry.Key != Guid.Empty)
                    {
                        Recorder recorder = currentFunctionalPipeline.Modules.Where(m => m.ModuleID == entry.Key).FirstOrDefault() as Recorder;
                        if (recorder != null)
                        {
                            bool dispatchEvent;
                            if (e.IsOpening)
                            {
                                // Each opening mounts the recording path's share. A returned token
                                // of int.MinValue is not stored; any other token is keyed by file
                                // path so the matching close can unmount it.
                                var mountResult = recorderNetworkShare.Mount(recorder.Settings.RecordingPath, recorder.Settings.Domain);
                                if (mountResult.Item2 != int.MinValue)
                                {
                                    Log.Debug($"[Recorder] Added network token for path= {recorder.Settings.RecordingPath} with token = {mountResult.Item2}");
                                    recordedFilenameNetworkShareToken.Add(e.FilePath, mountResult.Item2);
                                }
                            }
                            // For example, opening A with no entry stores count 1 and raises an
                            // event. Opening B raises the count to 2 with no event, and closing A
                            // drops it to 1 with no event. Closing B reaches 0, removes the entry
                            // and raises the closing event.
                            if (recorderFileOpenCountByModuleHandle.TryGetValue(e.ModuleHandle, out var recorderAndCounter))
                            {
                                int count = e.IsOpening ? (recorderAndCounter.Item1 + 1) : (recorderAndCounter.Item1 - 1);
                                if (count > 0)
                                {
                                    recorderFileOpenCountByModuleHandle[e.ModuleHandle] = new Tuple<int, Recorder>(count, recorder);
                                    dispatchEvent = false;
                                }
                                else
                                {
                                    recorderFileOpenCountByModuleHandle.Remove(e.ModuleHandle);
                                    dispatchEvent = true;
                                }
                            }
                            else
                            {
                                recorderFileOpenCountByModuleHandle.Add(e.ModuleHandle, new Tuple<int, Recorder>(1, recorder));
                                dispatchEvent = true;
                            }
                            if (dispatchEvent)
                            {
                                args = new RecorderEventArgs(recorder.ModuleID, e.IsOpening, recorder.Settings.IsRecordingScheduled, false);
                            }
                        }
                    }
                    else
                    {
                        // When the handle no longer maps to a module, a leftover counter entry
                        // still lets the closing event be reported. The recorder is taken from the
                        // current pipeline by ID if present, otherwise from the instance stored
                        // with the counter.
                        if (recorderFileOpenCountByModuleHandle.TryGetValue(e.ModuleHandle, out var recorderAndCounter))
                        {
                            // assume the close event has arrived prior to the termination of the pipeline (the pipeline modules would ahve been
                            // removed on STOP).
                            recorderFileOpenCountByModuleHandle.Remove(e.ModuleHandle);

                            Recorder recorder = currentFunctionalPipeline.Modules.Where(m => m.ModuleID == recorderAndCounter.Item2.ModuleID).FirstOrDefault() as Recorder;
                            if (recorder == null)
                            {
                                recorder = recorderAndCounter.Item2;
                            }
                            args = new RecorderEventArgs(recorder.ModuleID, e.IsOpening, recorder.Settings.IsRecordingScheduled, false);
                        }
                    }
                    // Unmounting happens for every close whose path has a stored token, whether or
                    // not the module was found or an event is raised.
                    if (!e.IsOpening)
                    {
                        int token = 0;
                        if (recordedFilenameNetworkShareToken.TryGetValue(e.FilePath, out token))
                        {
                            Log.Debug($"[Recorder] {e.FilePath} is closing. Unmount called with token = {token}");
                            recorderNetworkShare.Unmount(token);
                            recordedFilenameNetworkShareToken.Remove(e.FilePath);
                        }
                    }
                    if (args != null)
                    {
                        // The recorder event is raised while the lock is still held, unlike the
                        // net server event.
                        recorderStateChanged(this, args);
                    }
                }
            }
        }

        /// <summary>
        /// Examines the audioProfile value of an Encoder if audioCaptureModule feeds it.
        /// </summary>
        private void GetAudioEncodingInfo(Encoder encoder, out bool isAudioPresent, out Types.AACProfile audioProfile)
        {
            // Both outputs are reset first, so a null encoder reports no audio and an Unknown
            // profile. When the content flags include Audio, the profile is read from the
            // encoder's audio settings.
            isAudioPresent = false;
            audioProfile = Types.AACProfile.Unknown;
            if (encoder != null)
            {
                isAudioPresent = encoder.Settings.ContentTypesUsed.HasFlag(AVCombination.Audio);
                if (isAudioPresent)
                {
                    audioProfile = encoder.Settings.Audio.Profile;
                }
            }
        }

        private void StoppedOnEndOfStreamHandlerAsync(object sender, XMSLModuleEventArgs e)
        {
        }

        #endregion // XMSL notifications

        /// <summary>
        /// Find audio and video modules that active sources (having the userAction set to start)
        /// </summary>
        /// <param name="module">a encoder that its upstream pipeline to be iterated</param>
        /// <param name="activeAudioCaptures">captured and enumerated audio sources</param>
        /// <param name="activeVideoCaptures">captured and enumerated video sources</param>
        private void GetUpstreamActiveCaptures(IModule module, List<IModule> activeAudioCaptures, List<VideoCapture> activeVideoCaptures)
        {
            // The output lists are cleared so results do not build up across calls.
            activeAudioCaptures?.Clear();
            activeVideoCaptures?.Clear();

            // Get all sources
            var enabledAudioCaptures = new List<IModule>();
            var enabledVideoCaptures = new List<VideoCapture>();
            // Collects the enabled upstream captures first, then the port indexes that currently
            // carry audio or video signal. A capture is kept only if its port appears in the
            // matching list.
            GetUpstreamEnabledCaptures(module, enabledAudioCaptures, enabledVideoCaptures);

            // Get all sources with signal
            var inputsWithAudioSignal = new List<int>();
            var inputsWithVideoSignal = new List<int>();
            GetInputsWithSignal(inputsWithAudioSignal, inputsWithVideoSignal);

            // Add all sources (which are started and have signal)
            foreach (var captureModule in enabledAudioCaptures)
            {
                // Audio capture types are matched through Pipeline.GetCapturePortIndex: a capture
                // on port 1 is kept only if 1 is among the ports with audio signal. Video captures
                // check their own PortIndex against the video list.
                if (inputsWithAudioSignal.Contains(Pipeline.GetCapturePortIndex(captureModule)))
                {
                    activeAudioCaptures.Add(captureModule);
                }
            }
            foreach (var captureModule in enabledVideoCaptures)
            {
                if (inputsWithVideoSignal.Contains(captureModule.PortIndex))
                {
                    activeVideoCaptures.Add(captureModule);
                }
            }
        }
    }
}
