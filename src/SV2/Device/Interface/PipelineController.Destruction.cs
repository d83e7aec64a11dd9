/*
 * Tears down pipeline modules and answers the questions the controller asks before and during
 * teardown, by walking the module graph upstream and downstream. Upstream walks follow
 * IInModule/IInModules inputs to find captures or a module of an exact type, and downstream walks
 * look at terminal streamers and recorders. Native destruction goes through a handle table keyed
 * by module ID, and each destroy also clears that module's snapshot, preview cache entry, native
 * connections and any network-share mount. Per-module results are folded into one AggregateResult,
 * which collapses to a single success when every step succeeded. A background thread drives
 * local-preview cycling under the pipeline-change lock.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;

using SV2.Types;
using Encoder = SV2.Types.Encoder;
using Utilities.Device.Core;
using ServiceStack;
using System.Security.Cryptography;
using SV2.Device.Remoting.Types.Core;

namespace SV2.Device.Interface
{
    internal partial class PipelineController
    {
        /// <summary>
        /// Fills the lists with the started captures at the root of the module's input chain,
        /// filtered by which content the module consumes. An AnalogAudioOutput takes audio only,
        /// and without an Encoder in the chain both kinds count. For example, an Encoder whose
        /// ContentTypesUsed is Audio never reports a started VideoCapture root. The lists are
        /// cleared first, so results from an earlier call never carry over.
        /// </summary>
        private void GetUpstreamEnabledCaptures(
            IModule module,
            List<IModule> enabledAudioCaptures,
            List<VideoCapture> enabledVideoCaptures)
        {
            enabledAudioCaptures?.Clear();
            enabledVideoCaptures?.Clear();
            AVCombination avCombination;
            if (module is AnalogAudioOutput)
            {
                avCombination = AVCombination.Audio;
            }
            else
            {
                Encoder streamingEncoder;
                streamingEncoder = module as Encoder
                    ?? GetUpstreamModuleOfType(module, typeof(Encoder)) as Encoder;
                // The Encoder is either the module itself or the first module of exactly that type
                // found upstream.
                avCombination = (streamingEncoder == null) ? AVCombination.AudioAndVideo : streamingEncoder.Settings.ContentTypesUsed;
            }

            List<IModule> rootModules = new List<IModule>();
            GetUpstreamRootModules(module, rootModules);
            foreach (var root in rootModules)
            {
                AudioCapture audioSourceSelectionCapture = root as AudioCapture;
                AnalogAudioCapture audioAnalogCapture = root as AnalogAudioCapture;
                MicrophoneCapture audioMicCapture = root as MicrophoneCapture;
                VideoCapture videoCapture = root as VideoCapture;
                // The else-if chain adds at most one audio capture per root, checked in the order
                // AudioCapture, AnalogAudioCapture, MicrophoneCapture. A root counts only when its
                // UserAction is Start.
                if (avCombination.HasFlag(AVCombination.Audio))
                {
                    if ((audioSourceSelectionCapture != null) && (audioSourceSelectionCapture.Settings.UserAction == UserAction.Start))
                    {
                        enabledAudioCaptures.Add(audioSourceSelectionCapture);
                    }
                    else if ((audioAnalogCapture != null) && (audioAnalogCapture.Settings.UserAction == UserAction.Start))
                    { 
                        enabledAudioCaptures.Add(audioAnalogCapture); 
                    }
                    else if ((audioMicCapture != null) && (audioMicCapture.Settings.UserAction == UserAction.Start))
                    { 
                        enabledAudioCaptures.Add(audioMicCapture); 
                    }
                }
                if (avCombination.HasFlag(AVCombination.Video) && (videoCapture != null) && (videoCapture.Settings.UserAction == UserAction.Start))
                    enabledVideoCaptures.Add(videoCapture);
            }
        }

        /// <summary>
        /// Returns true as soon as a downstream terminal module is a streamer of one of the listed
        /// settings types, or a Recorder, with UserAction Start. Terminal modules of any other type
        /// are ignored, and an empty downstream set gives false.
        /// </summary>
        private bool IsDownstreamAnyStreamerOrRecorderActive(AVProcessor processor)
        {
            var downFedModules = new List<IModule>();
            GetDownstreamTerminalModules(processor, downFedModules);
            bool isFed = false;
            foreach (var dm in downFedModules)
            {
                var str = dm as Streamer<RTSPSettings>;
                if (str is not null)
                {
                    if (str.Settings.UserAction == UserAction.Start)
                        isFed = true;
                    continue;
                }
                var str1 = dm as Streamer<MPEG2TSSettings>;
                if (str1 is not null)
                {
                    if (str1.Settings.UserAction == UserAction.Start)
                        isFed = true;
                    continue;
                }
                var str2 = dm as Streamer<SRTSettings>;
                if (str2 is not null)
                {
                    if (str2.Settings.UserAction == UserAction.Start)
                        isFed = true;
                    continue;
                }
                var str3 = dm as Streamer<RTMPSettings>;
                if (str3 is not null)
                {
                    if (str3.Settings.UserAction == UserAction.Start)
                        isFed = true;
                    continue;
                }
                var str4 = dm as Streamer<HLSSettings>;
                if (str4 is not null)
                {
                    if (str4.Settings.UserAction == UserAction.Start)
                        isFed = true;
                    continue;
                }
                var str5 = dm as Streamer<RTPSettings>;
                if (str5 is not null)
                {
                    if (str5.Settings.UserAction == UserAction.Start)
                        isFed = true;
                    continue;
                }
                var str6 = dm as Streamer<RTSPSettings>;
                if (str6 is not null)
                {
                    if (str6.Settings.UserAction == UserAction.Start)
                        isFed = true;
                    continue;
                }
                var rec = dm as Recorder;
                if (rec is not null)
                {
                    if (rec.Settings.UserAction == UserAction.Start)
                        isFed = true;
                    continue;
                }
                if (isFed)
                    break;
            }

            return isFed;
        }

        /// <summary>
        /// Depth-first search up the input links for a module whose runtime type equals moduleType
        /// exactly, so a derived type does not match. A single-input module follows its In chain,
        /// and a multi-input module tries each non-null input in order and returns the first hit.
        /// When a module implements IInModule, IInModules is never checked, and null means no match
        /// anywhere upstream.
        /// </summary>
        private IModule GetUpstreamModuleOfType(IModule module, Type moduleType)
        {
            var iniModule = module as IInModule;
            if (iniModule != null)
            {
                if (iniModule.In?.GetType() == moduleType)
                    return iniModule.In;
                else if (iniModule.In != null)
                    return GetUpstreamModuleOfType(iniModule.In, moduleType);
            }
            else
            {
                var inMulti = module as IInModules;
                if (inMulti?.Ins != null)
                {
                    foreach (var inModule in inMulti.Ins)
                    {
                        if (inModule != null)
                        {
                            if (inModule.GetType() == moduleType)
                                return inModule;
                            var upstreamModule = GetUpstreamModuleOfType(inModule, moduleType);
                            if (upstreamModule != null)
                                return upstreamModule;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Lists the port indices whose cached signal info reports audio or video present. The
        /// indices are read under inputSignalInfoAsyncLock so the dictionary is not changed
        /// mid-scan.
        /// </summary>
        private void GetInputsWithSignal(
            List<int> audioPortIndices,
            List<int> videoPortIndices)
        {
            audioPortIndices?.Clear();
            videoPortIndices?.Clear();
            using (inputSignalInfoAsyncLock.Lock())
            {
                // Only keys 0 to Count-1 are probed, so this relies on port indices being numbered
                // from zero. Ports missing from the dictionary are skipped.
                for (int portIndex = 0; portIndex < inputSignalInfoByPortIndex.Count; ++portIndex)
                {
                    InputSignalInfo input;
                    if (inputSignalInfoByPortIndex.TryGetValue(portIndex, out input))
                    {
                        if (input.IsAudioPresent)
                            audioPortIndices?.Add(portIndex);
                        if (input.IsVideoPresent)
                            videoPortIndices?.Add(portIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Treats the recorder as fed when any upstream capture is active. Otherwise it counts as
        /// fed if a fail-safe could supply content: the enabled HDMI audio capture has
        /// FailSafeAudioEnabled, or video captures are enabled and an upstream AVProcessor with
        /// InputFailSafe has enabled video captures of its own.
        /// </summary>
        private bool IsRecorderFedAtInput(Recorder recorder)
        {
            var enabledAudioCaptures = new List<IModule>();
            var enabledVideoCaptures = new List<VideoCapture>();
            GetUpstreamActiveCaptures(recorder, enabledAudioCaptures, enabledVideoCaptures);

            bool result = enabledAudioCaptures.Count + enabledVideoCaptures.Count > 0;
            if (!result)
            {
                bool failsafeAvail = false;
                bool avFailSafeAvail = false;

                // The same lists are reused, and the later call for the AVProcessor clears them.
                // That is why the audio fail-safe flag has to be read before that call.
                GetUpstreamEnabledCaptures(recorder, enabledAudioCaptures, enabledVideoCaptures);
                var audioHdmiCapture = enabledAudioCaptures.Find(m => m is AudioCapture) as AudioCapture;
                if (audioHdmiCapture != null)
                    failsafeAvail = audioHdmiCapture.Settings.FailSafeAudioEnabled;
                if (enabledVideoCaptures.Count > 0)
                {
                    var avProcessor = GetUpstreamModuleOfType(recorder, typeof(AVProcessor)) as AVProcessor;
                    if (avProcessor != null)
                    {
                        GetUpstreamEnabledCaptures(avProcessor, enabledAudioCaptures, enabledVideoCaptures);
                        avFailSafeAvail |=
                            (enabledVideoCaptures.Count > 0)
                            && avProcessor.Settings.InputFailSafe;
                    }
                }

                result = failsafeAvail || avFailSafeAvail;
            }

            return result;
        }

        /// <summary>
        /// Destroys only the native instances and discards their results. Unlike DestroyModule, it
        /// neither disconnects the modules nor removes them from the functional pipeline.
        /// </summary>
        private void DestroyXMSLModules(IEnumerable<IModule> modules)
        {
            foreach (var module in modules)
            {
                DestroyXMSLModule(module);
            }
        }

        /// <summary>
        /// Queries drive info with a 15-second limit and caches it per path. A successful lookup is
        /// stored only if the path is not cached yet, and a failed lookup is recorded as a null
        /// entry.
        /// </summary>
        private void GetDriveInfoUsingExternalProcess(
            Dictionary<string, DriveUtils.DriveInformation> driveInfoByPaths,
            string localRecordingPath)
        {
            if (DriveUtils.GetDriveInfo(localRecordingPath, out var driveInfo, TimeSpan.FromSeconds(15)))
            {
                if (!driveInfoByPaths.ContainsKey(localRecordingPath))
                    driveInfoByPaths.Add(localRecordingPath, driveInfo);
            }
            else
                driveInfoByPaths.Add(localRecordingPath, null);
        }

        /// <summary>
        /// Runs the local-preview cycle loop until cancelToken is cancelled. Each pass takes
        /// pipelineChangeAsyncLock so post-apply processing never overlaps a pipeline change. The
        /// OperationCanceledException thrown on cancellation is the normal way out.
        /// </summary>
        private void StartLocalPreviewThread(CancellationToken cancelToken)
        {
            new Thread(async () =>
            {
                try
                {
                    Log.Debug("[PipelineController/LocalPreview] Starting...");
                    while (true)
                    {
                        cancelToken.ThrowIfCancellationRequested();      // task is cancelled via cancelToken
                        // The cancellation check right after taking the lock covers a pipeline
                        // change that happened while this pass was waiting for the lock.
                        using (await pipelineChangeAsyncLock.LockAsync())
                        {

                            if (localPreviewPassedToApply != null)            // local preview is enabled
                            {
                                try
                                {
                                    cancelToken.ThrowIfCancellationRequested(); // check for cancellation of the task - pipeline change may occur at any time, leaving the current cycle obsolete
                                    // Post-apply processing runs only in Cycle mode with cycling
                                    // enabled. Other modes just wait out the default one-second
                                    // period.
                                    if (localPreviewPassedToApply.PreviewMode == EncoderLocalPreview.Mode.Cycle)
                                    {
                                        if(localPreviewPassedToApply.IsEnabled)     // and cycle mode is enabled
                                        {
                                            PerformLocalPreviewPostApplyProcessing(
                                                localPreviewPassedToApply,
                                                pipelinePassedToApply);
                                        }
                                    }
                                }
                                catch (InvalidOperationException ex)
                                {
                                    Log.Debug("[PipelineController/LocalPreview](EXCEPTION).",exception: ex);
                                }
                            }
                        }
                        // Task.Delay is not given the token, so a cancellation during the wait is
                        // seen at the top of the next pass. The period depends on the mode: with a
                        // CycleDuration of five seconds in Cycle mode each pass is about five
                        // seconds plus processing time, and any other mode waits 1000 ms.
                        if (!cancelToken.IsCancellationRequested)
                        {
                            // In Cycle mode the loop period follows the configured CycleDuration
                            // instead of the fixed one second.
                            if((localPreviewPassedToApply is not null) && 
                               (localPreviewPassedToApply.PreviewMode == EncoderLocalPreview.Mode.Cycle))
                                    await Task.Delay(localPreviewPassedToApply.CycleDuration);
                            else
                                await Task.Delay(1000);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                finally
                {
                    Log.Debug("[PipelineController/LocalPreview] Task exiting...");
                }

            })
            { Name = "PipeCtl/LocPrev" }.Start();
        }
        
        /// <summary>
        /// Validates network-share recording targets and adds recorders to the remove/add sets when
        /// their share credentials changed. The sets are modified in place, and only the validation
        /// results are returned, which is an empty aggregate when nothing was validated.
        /// </summary>
        private AggregateResult AnalyzeRecoderChanges(
            Pipeline originalPipeline,
            Pipeline modifiedPipeline,
            Dictionary<Guid, IModule> originalModuleByModifiedModuleID,
            HashSet<IModule> modulesToRemove,
            HashSet<IModule> modulesToAdd,
            HashSet<IModule> modulesToDisconnect,
            Dictionary<string, Credentials> networkShareCredentials,
            bool localChanges)
        {
            var localResults = new List<Result>();
            if (networkShareCredentials != null)
            {
                foreach (var credset in networkShareCredentials)
                {
                    // Entries without a user name are skipped entirely and are not validated.
                    if (!String.IsNullOrEmpty(credset.Value?.UserName))
                    {
                        Result resNs = new Result(recorderNetworkShare.Validate(credset.Key, credset.Value));
                        localResults.Add(resNs);
                        if (resNs.IsSuccess)
                        {
                            // Any recorder mounted with an affected token, and not already being
                            // removed, is queued for removal of its old instance and addition of
                            // its new one, so it is rebuilt against the new credentials. Both
                            // instances must exist under the same module ID, otherwise nothing is
                            // queued.
                            var tokenNs = recorderNetworkShare.GetTokenOfNetworkShareIfCredentialsChanged(credset.Key, credset.Value);
                            foreach (var token in tokenNs)
                            {
                                foreach (var idPair in recoderIdsNetworkShareToken)
                                {
                                    if ((idPair.Value == token) &&
                                        (modulesToRemove.FirstOrDefault(m => m.ModuleID == idPair.Key) == null))
                                    {
                                        var removeRecorder = originalPipeline.Modules.FirstOrDefault(m => m.ModuleID == idPair.Key);
                                        var addRecorder = modifiedPipeline.Modules.FirstOrDefault(m => m.ModuleID == idPair.Key);
                                        if ((removeRecorder != null) && (addRecorder != null))
                                        {
                                            modulesToRemove.Add(removeRecorder);
                                            modulesToAdd.Add(addRecorder);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Without credentials, and only for non-local changes, each added recorder whose
                // path is a network path is validated with null credentials.
                if (localChanges == false) 
                {
                    foreach(var module in modulesToAdd.Where(m=>m is Recorder))
                    { 
                        var recModuleNs = module as Recorder;
                        if (RecorderNetworkShare.IsNetworkRecordingPath( recModuleNs.Settings.RecordingPath))
                        {
                            var resultNs = recorderNetworkShare.Validate(recModuleNs.Settings.RecordingPath, null);
                            localResults.Add(new Result(resultNs));
                        }
                    }
                }
            }
            return new AggregateResult(localResults);
        }

        /// <summary>
        /// Destroys each module in order and gathers the results. When every one succeeded, the
        /// list is replaced by a single success; otherwise every individual result is returned so
        /// failures can be traced to modules.
        /// </summary>
        private AggregateResult DestroyModules(IEnumerable<IModule> modules)
        {
            var results = new List<Result>();
            foreach (var module in modules)
            {
                results.Add(DestroyModule(module));
            }
            if(AggregateResult.AreAllSuccess(results))
                return new AggregateResult(ResultValue.Success, nameof(DestroyModules));
            else
                return new AggregateResult(results);

        }

        /// <summary>
        /// Order matters here. The module is disconnected and dropped from the functional pipeline
        /// before its native instance is destroyed, so the pipeline never points at a destroyed
        /// handle.
        /// </summary>
        private Result DestroyModule(IModule module)
        {
            DisconnectPipelineModule(module);
            currentFunctionalPipeline.Modules.Remove(module);
            return DestroyXMSLModule(module);
        }

        /// <summary>
        /// Destroys the native instance behind a pipeline module and clears everything tied to its
        /// handle. The cleanup after the outcome branches runs whether the native destroy succeeded
        /// or failed. A module with no handle entry yields an AutomaticProcessing result instead of
        /// an error.
        /// </summary>
        private Result DestroyXMSLModule(IModule module)
        {
            Result result = new Result(ResultValue.Success, nameof(DestroyXMSLModule));
            XmslModuleData item;
            if (xmslInstanceDataByModuleID.TryGetValue(module.ModuleID, out item))
            {
                PeriodicSnapshot snap;
                // The periodic snapshot is disposed and unregistered before the handle is
                // destroyed.
                if (periodicSnapshotByModuleHandle.TryGetValue(item.Handle, out snap))
                {
                    snap.Dispose();
                    periodicSnapshotByModuleHandle.Remove(item.Handle);
                }

                var moduleType = GetXMSLModuleTypeFromPipelineModule(module.GetType());
                var errorCode = NativeMethods.Xmsl_DestroyModule(item.Handle);
                if (errorCode == LowLevelReturnCode.Success)
                {
                    var msg = $"Destroyed {moduleType} module {item.Handle}";
                    if (module is Recorder)
                        Log.Debug("[Recorder] !!!!!!!!!!!!!D E S T R O Y !!!!!!!!!!!!!!!!!!!!!!!!\n\t" + msg + " " + module.ModuleID.ToString());
                    Log.Info(msg);
                    result = new Result(ResultValue.Success, nameof(DestroyXMSLModule), msg);
                }
                else if (module is AVProcessor)
                {
                    XmslModuleData avProcFailSafe;
                    if (xmslFailSafeByAVProcessorID.TryGetValue(module.ModuleID, out avProcFailSafe))
                    {
                        if (NativeMethods.Xmsl_DestroyModule(avProcFailSafe.Handle) == LowLevelReturnCode.Success)
                        {
                            var msg = $"Destroyed fail safe of AVProcessor module {module.ModuleID}";
                            Log.Info(msg);
                            result = new Result(ResultValue.Success, nameof(DestroyXMSLModule), msg);
                        }
                        else
                        {
                            var msg = $"Xmsl_DestroyModule() of the fail safe of AVProcessor module {item.Handle} failed with return code {errorCode}";
                            Log.Error(msg);
                            result = new LowLevelResult(errorCode, nameof(DestroyXMSLModule), msg);
                        }
                    }
                }
                else if (Pipeline.IsACaptureModule(module) && (errorCode == LowLevelReturnCode.Destroyed_not_valid_handle))
                { 
                    var msg = $"Xmsl_DestroyModule() of the {moduleType} module {item.Handle} failed because the module handle is not valid - assuming signal loss caused premature destruction.";
                    Log.Debug(msg);
                    if (module is Recorder)
                        Log.Debug("[Recorder] \n\t" + msg);
                    result = new Result((ResultValue)SV2.Types.ResultErrorCodeRanges.AutomaticProcessing, nameof(DestroyXMSLModule), msg);        // treat is a recoverable system action rather than an error
                }
                else
                {
                    var msg = $"Xmsl_DestroyModule() of the {moduleType} module {item.Handle} failed with return code {errorCode}";
                    if (module is Recorder)
                        Log.Debug("[Recorder] \n\t" + msg);
                    Log.Error(msg);
                    result = new LowLevelResult(errorCode, nameof(DestroyXMSLModule), msg);
                }
                // From here on the module is forgotten no matter how destruction went: preview
                // cache entry, handle record and connections are all removed.
                LocalPreview_UpdateCacheWithModuleDestruction(item.Handle);
                xmslInstanceDataByModuleID.Remove(module.ModuleID);
                // Iterating backwards keeps RemoveAt from shifting entries that are still to be
                // checked. For example, with matches at indices 2 and 3, index 3 is removed first
                // and index 2 stays in place.
                for (int index = xmslConnections.Count-1; index >= 0; --index)
                {
                    var connection = xmslConnections[index];
                    if ((connection.SourceHandle == item.Handle) || (connection.DestinationHandle == item.Handle))
                    { 
                        xmslConnections.RemoveAt(index); 
                    }
                }

                // A recorder that mounted a network share releases its mount token, and the token
                // mapping is removed so the share is not unmounted twice.
                if (module is Recorder)
                {
                    int token = 0;
                    if (recoderIdsNetworkShareToken.TryGetValue(module.ModuleID, out token))
                    {
                        if (module is Recorder)
                            Log.Debug("[Recorder] \t\n++++++++++++++U N M O U N T +++++++++++++++++++++++++++++++\n\tRequest Unmount with token= " + token.ToString());
                        recorderNetworkShare.Unmount(token);
                        recoderIdsNetworkShareToken.Remove(module.ModuleID);
                    }
                }

            }
            else
            {
                var msg = $"No entry found for {module.GetType().Name} #{module.ModuleID} - unable to retrieve XMSL handle - nothing to destroy";
                Log.Warn(msg);
                result = new Result((ResultValue)SV2.Types.ResultErrorCodeRanges.AutomaticProcessing, nameof(DestroyXMSLModule), msg);        // treat is a recoverable system action rather than an error
            }
            return result;
        }

        /// <summary>
        /// Disconnects every audio or video processor source and flattens their individual results
        /// into one list. Any other module type is logged, reported as InvalidValue, and left
        /// untouched. Results collapse to a single success only when all of them succeeded.
        /// </summary>
        private AggregateResult DisconnectProcessorSources(IEnumerable<IModule> modules)
        {
            List<Result> results = new List<Result>();
            foreach (var module in modules)
            {
                if ((module is AudioProcessorSource) || (module is VideoProcessorSource))
                {
                    results.AddRange(DisconnectProcessorSource(module).Results);
                }
                else
                {
                    var msg =
                        $"{module.GetType().Name} #{module.ModuleID} found in module list supposed to contain only Video and Audio ProcessorSources!";
                    Log.Error(msg);
                    results.Add(new Result(ResultValue.InvalidValue, nameof(DisconnectProcessorSources), msg));
                }
            }
            if (AggregateResult.AreAllSuccess(results))
                return new AggregateResult(ResultValue.Success, nameof(DisconnectProcessorSources));
            else
                return new AggregateResult(results);
        }

    }
}
