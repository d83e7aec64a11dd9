/*
 * Builds the pipeline's capture and processor modules and creates the native XMSL modules behind
 * capture modules. Each batch method sends every module to a per-module creator and folds the
 * results into an AggregateResult, which is reduced to plain Success when every entry succeeds.
 * The per-module path clones the module into currentFunctionalPipeline and then creates a native
 * module, or reuses one. To decide, it checks xmslPreviewData for a live preview capture on the
 * same port and, for audio, inputSignalInfoByPortIndex for a usable signal. Successful native
 * handles are stored in xmslInstanceDataByModuleID by ModuleID, and periodic snapshots in
 * periodicSnapshotByModuleHandle by native handle. Helpers also pick a free compositor input and
 * an SRT unicast host name.
 */
namespace SV2.Device.Interface
{
    using Microsoft.Win32.SafeHandles;
    using Nito.AsyncEx;
    using Nito.AsyncEx.Synchronous;
    using SV2.Types;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Utilities.Device.Core;
    using Utilities.Internal.Shared;

    #region Pipeline related methods

    internal partial class PipelineController
    {
        /// <summary>
        /// Scans compositor input indices 1 through 64 and returns the lowest one that no entry in
        /// xmslConnections targeting compositorHandle already uses. Index 0 is never handed out.
        /// Example: connections on inputs 1, 2 and 4 give index 3 and true; when all 64 are taken
        /// the result is false.
        /// </summary>
        private bool GetFreeInputPortIndex(UInt64 compositorHandle, out UInt32 index)
        {
            // Get the set of indices that are connected to ports of the Compositor
            HashSet<UInt32> usedIndices = new HashSet<UInt32>(
                xmslConnections
                    .Where(c => c.DestinationHandle == compositorHandle)
                    .Select(c => c.DestinationInputIndex));
            const UInt32 MAX_COMPOSITOR_INPUTS = 64;
            for (UInt32 i = 1; i <= MAX_COMPOSITOR_INPUTS; ++i)
            {
                if (!usedIndices.Contains(i))
                {
                    index = i;
                    return true;
                }
            }
            // The out parameter must be assigned on the failure path too, so it gets
            // UInt32.MaxValue; callers have to test the returned bool rather than the index.
            index = UInt32.MaxValue;
            return false;
        }

        #region CreateSRTSettings

        /// <summary>
        /// Get the unicast host name of the SRT settings if it resolves to at least one address
        /// </summary>
        /// <param name="srtStreamer">The SRT streamer provided by the user</param>
        /// <returns>The resolved host name, or an empty string</returns>
        private String GetUnicastHostNameFromSrtSettings(
            Streamer<SRTSettings> srtStreamer)
        {
            // Only the Unicast branch fills ipAddresses, and only that branch reads it.
            String[] ipAddresses;
            String hostName = String.Empty;
            // Any routing scheme other than Unicast falls straight through to the empty string.
            if (srtStreamer.Settings.RoutingScheme == RoutingScheme.Unicast)
            {
                bool hostLookupStatus;
                // The IPv6 flag chooses both the settings field that holds the host and the
                // address family used for the lookup.
                if (srtStreamer.Settings.IsNetworkInterfaceIPv6)
                {
                    // Settings in EA use Ipv6UnicastAddress for the user provided URL
                    hostName = srtStreamer.Settings.IPv6UnicastAddress;
                    hostLookupStatus = DnsHostLookupHelper.TryGetHostAddressesIPv6(hostName, out ipAddresses);
                }
                else
                {
                    // Settings in EA use UnicastAddress for the user provided URL
                    hostName = srtStreamer.Settings.UnicastAddress;
                    hostLookupStatus = DnsHostLookupHelper.TryGetHostAddressesIPv4(hostName, out ipAddresses);
                }
                // The host name is returned only when the lookup reports success and yields at
                // least one address. A failed lookup returns the empty string without logging
                // here, while a successful lookup with a null or empty array logs an error first.
                if (hostLookupStatus)
                {
                    if ((ipAddresses?.Length ?? 0) > 0)
                    {
                        return hostName;
                    }
                    else
                    {
                        Log.Error(
                            $"Unable to resolve host addresses for {srtStreamer.Settings.UnicastAddress}. No valid address.");
                    }
                }
            }
            return String.Empty;
        }

        #endregion CreateSRTSettings

        #region CreateModule

        /// <summary>
        /// Sends each capture module to CreateThisCaptureModule. Any other module type adds a
        /// GenericFailure entry and is logged, and the loop carries on with the remaining modules.
        /// The per-module results are returned in full unless AreAllSuccess accepts them all, in
        /// which case they collapse into a single Success.
        /// </summary>
        private AggregateResult CreateCaptureModules(
            IEnumerable<IModule> modulesToCreate,
            Dictionary<Guid, IModule> currentModuleByNewModuleID)
        {
            List<Result> captureModuleCreationResults = new List<Result>();
            foreach (IModule module in modulesToCreate)
            {
                // The as-cast yields null for a capture that is not an IOutModules, and
                // CreateThisCaptureModule answers that with InvalidParameter.
                if (Pipeline.IsACaptureModule(module))
                {
                    captureModuleCreationResults.Add(
                        CreateThisCaptureModule(
                            module as IOutModules,
                            currentModuleByNewModuleID));
                }
                else
                {
                    var errorMsg = string.Format(
                        "{0} #{1} found in module list supposed to " +
                        "contain only Capture modules!",
                        module.GetType().Name,
                        module.ModuleID);
                    Log.Error(errorMsg);
                    captureModuleCreationResults.Add(
                        new Result(ResultValue.GenericFailure, "CreateCaptureModules", errorMsg));
                }
            }
            if (AggregateResult.AreAllSuccess(captureModuleCreationResults))
            {
                return new AggregateResult(ResultValue.Success, "CreateCaptureModules");
            }
            return new AggregateResult(captureModuleCreationResults);
        }

        /// <summary>
        /// Creates one capture module for a new configuration. A null module returns
        /// InvalidParameter. An audio capture on a device with audio off returns NoActionTaken, and
        /// the pipeline stays unchanged. Otherwise a deep clone is added to
        /// currentFunctionalPipeline.Modules and to the caller's map before native creation, so
        /// both collections hold it whatever CreateThisXMSLCaptureModule returns.
        /// </summary>
        private Result CreateThisCaptureModule(
            IOutModules module, Dictionary<Guid, IModule> currentModuleByNewModuleID)
        {
            if (module == null)
            {
                Log.Error($"passed-in module is null");
                return new Result(ResultValue.InvalidParameter, "CreateThisCaptureModule");
            }

            // Audio captures are skipped with NoActionTaken when audio is off on the device, before the
            // clone is added. This way the functional pipeline never lists a module that has no
            // native instance.
            if (module is AudioCapture && !isAudioEnabledOnDevice)
            {
                string detailString = $"Xmsl_CreateModule() bypassed because " +
                    $"audio  is disabled on device ({module.GetType().Name} {module.ModuleID})";
                return new Result(
                    ResultValue.NoActionTaken,
                    "CreateThisRecorderModule",
                    detailString);
            }
            // The clone, not the caller's instance, is what the pipeline and the map reference,
            // and its ModuleID is the map key.
            IOutModules clonedModule = module.DeepClone() as IOutModules;
            currentFunctionalPipeline.Modules.Add(clonedModule);
            currentModuleByNewModuleID[clonedModule.ModuleID] = clonedModule;

            return CreateThisXMSLCaptureModule(clonedModule);

        }

        /// <summary>
        /// Like CreateCaptureModules, but it only makes sure each capture has a native module:
        /// nothing is cloned and the functional pipeline is not touched. Non-capture entries become
        /// GenericFailure results and do not stop the loop.
        /// </summary>
        private AggregateResult CreateXMSLCaptureModulesIfNeeded(
            IEnumerable<IModule> captureModules)
        {
            List<Result> captureXmlModuleCreationResults = new List<Result>();
            foreach (IModule module in captureModules)
            {
                if (Pipeline.IsACaptureModule(module))
                {
                    captureXmlModuleCreationResults.Add(
                        CreateXMSLCaptureModuleIfNeeded(
                            module as IOutModules));
                }
                else
                {
                    var errorMsg = string.Format(
                        "Passed-in module is a {0} - expected a Capture",
                        module.GetType().Name);
                    Log.Error(errorMsg);
                    captureXmlModuleCreationResults.Add(
                        new Result(ResultValue.GenericFailure, "CreateXMSLCaptureModulesIfNeeded", errorMsg));
                }
            } // Loop - foreach (module in captureModules)

            // An empty input list gives a single NoActionTaken entry instead of an empty list, so the
            // aggregate does not report success for doing nothing.
            if (captureXmlModuleCreationResults.Count == 0)
            {
                captureXmlModuleCreationResults.Add (new Result (ResultValue.NoActionTaken, "CreateXMSLCaptureModulesIfNeeded"));
            }
            if (AggregateResult.AreAllSuccess(captureXmlModuleCreationResults))
            {
                return new AggregateResult(ResultValue.Success, "CreateXMSLCaptureModulesIfNeeded");
            }
            return new AggregateResult(captureXmlModuleCreationResults);
        }

        /// <summary>
        /// Creates a native module for one capture only if xmslInstanceDataByModuleID has no entry
        /// for its ModuleID. An already tracked module gives NoActionTaken. This guard also keeps
        /// the Dictionary.Add in CreateThisXMSLCaptureModule from meeting a duplicate key. A null
        /// or non-capture module gives GenericFailure here, not InvalidParameter.
        /// </summary>
        private Result CreateXMSLCaptureModuleIfNeeded(IOutModules captureModule)
        {
            Result result;
            if (captureModule != null)
            {
                if (Pipeline.IsACaptureModule(captureModule))
                {
                    if (!xmslInstanceDataByModuleID.ContainsKey(captureModule.ModuleID))
                    {
                        result = CreateThisXMSLCaptureModule(
                            captureModule);
                    }
                    else
                    {
                        result = new Result(ResultValue.NoActionTaken, "CreateXMSLCaptureModuleIfNeeded");
                    }
                }
                else
                {
                    var errorMsg = string.Format(
                        "Passed-in module is a {0} - expected a Capture module type",
                        captureModule.GetType().Name);
                    Log.Error(errorMsg);
                    result = new Result(
                        ResultValue.GenericFailure, "CreateXMSLCaptureModuleIfNeeded", errorMsg);
                }
            }
            else
            {
                var errorMsg = $"Passed-in module is a null!";
                Log.Error(errorMsg);
                result = new Result(
                    ResultValue.GenericFailure, "CreateXMSLCaptureModuleIfNeeded", errorMsg);
            }
            return result;
        }


        /// <summary>
        /// Check for errors, invoke the XMSL API method CreateModule,
        /// and update the engine's internal tracking of the instanced
        /// module it created.
        /// </summary>
        private Result CreateThisXMSLCaptureModule(IOutModules captureModule)
        {
            if (captureModule == null)
            {
                var retVal = $"CreateThisXMSLCaptureModule(): passed-in module is a null!";
                Log.Error(retVal);
                return new Result(
                    ResultValue.InvalidParameter, "CreateThisXMSLCaptureModule", retVal);
            }

            // This path is also reached from CreateXMSLCaptureModuleIfNeeded, which has no audio
            // check of its own, so disabled audio is filtered again here.
            if (captureModule is AudioCapture && !isAudioEnabledOnDevice)
            {
                string detailString = $"Xmsl_CreateModule() bypassed because " +
                    $"audio  is disabled on device ({captureModule.GetType().Name} {captureModule.ModuleID})";
                return new Result(
                    ResultValue.NoActionTaken,
                    "CreateThisRecorderModule",
                    detailString);
            }

            if (!Pipeline.IsACaptureModule(captureModule))
            {
                var retVal = string.Format(
                    "CreateThisXMSLCaptureModule(): passed-in module is a {0} " +
                    "- expected a Capture",
                    captureModule.GetType().Name);
                Log.Error(retVal);
                return new Result(
                    ResultValue.InvalidParameter, "CreateThisXMSLCaptureModule", retVal);
            }
            // These defaults decide the outcome of any path that never sets them. xmslRetVal
            // starts as Fail, so an unset path ends in the generic error branch. parameters stays
            // null for video captures and for audio captures that are not AudioCapture, so their
            // XmslModuleData carries no AudioParameters.
            string paramsString = string.Empty;
            int portIndex = -1;
            LowLevelReturnCode xmslRetVal = LowLevelReturnCode.Fail;
            AudioParameters parameters = null;
            var moduleHandle = (ulong)0;
            // Video path. Any capture that is not a VideoCapture goes to the audio branch below.
            if (captureModule is VideoCapture videoCaptureModule)
            {
                // The native parameter struct is built once and used twice: to compare with the
                // preview capture and, if that capture cannot be reused, to create the module.
                var videoParams = NativeConverters.ToNative(
                    videoCaptureModule.Settings, videoCaptureModule.PortIndex);
                paramsString = videoParams.ToString();
                portIndex = videoCaptureModule.PortIndex;

                // If the input format changes for the same video source, the pipeline may be able
                // to preserve the video capture module. This is particularly useful in the case of
                // route output transitions between a Precision Frame Rate output and a Fast Frame Rate
                // output of the same resolution and frame rate.
                var reused = false;
                // The preview capture is matched by port index alone; only the first match is
                // considered.
                var videoCapture = xmslPreviewData?.VideoCaptures?.FirstOrDefault(d => (int)d.Parameters.m_uiPortIndex == videoCaptureModule.PortIndex);
                // A handle of 0 means no live native module exists for that preview entry, so
                // nothing can be reused or destroyed.
                if ((videoCapture?.Handle ?? 0) != 0)
                {
                    // Check to see if there is an existing video capture module and if it already matches the incoming video settings.
                    // If yes, then we may not need to destroy and re-create.
                    if ((videoCapture != null) && (videoCapture.Parameters == videoParams))
                    {
                        moduleHandle = videoCapture.Handle;
                        xmslRetVal = LowLevelReturnCode.Success;
                        reused = true;
                        // A Stop action on a reused capture only stops the source. The module
                        // stays alive so a later configuration can start it again without creating
                        // it anew. IsStarted is cleared whatever the stop call returns.
                        if (videoCaptureModule.Settings.UserAction == UserAction.Stop)
                        {
                            var returnCode = NativeMethods.Xmsl_StopSource(videoCapture.Handle);
                            videoCapture.IsStarted = false;
                            if (returnCode == LowLevelReturnCode.Success)
                            {
                                Log.Debug($"Xmsl_StopSource of video capture {videoCapture.Handle} on " +
                                    $"input {videoCapture.Parameters.m_uiPortIndex}, not visible from " +
                                    $"the public pipeline, succeeded");
                            }
                            else
                            {
                                Log.Error($"Xmsl_StopSource of video capture {videoCapture.Handle}, " +
                                    $"on input {videoCapture.Parameters.m_uiPortIndex} not visible from " +
                                    $"the public pipeline, failed with return code {returnCode}");
                            }
                        }
                    }
                    else
                    {
                        // The preview entry's handle and flags are cleared whatever the destroy
                        // call returns, so the entry no longer counts as live on later passes.
                        var returnCode = NativeMethods.Xmsl_DestroyModule(videoCapture.Handle);
                        videoCapture.Handle = (ulong)0;
                        videoCapture.IsConnectedToCompositor = false;
                        videoCapture.IsStarted = false;
                        if (returnCode == LowLevelReturnCode.Success)
                        {
                            Log.Debug($"Xmsl_DestroyModule of video capture {videoCapture.Handle} " +
                                $"on input {videoCapture.Parameters.m_uiPortIndex}, not visible " +
                                $"from the public pipeline, succeeded");
                        }
                        else
                        {
                            Log.Error($"Xmsl_DestroyModule of video capture {videoCapture.Handle} " +
                                $"on input {videoCapture.Parameters.m_uiPortIndex}, not visible " +
                                $"from the public pipeline, failed with return code {returnCode}");
                        }
                    }
                }

                // Reached both when no preview capture existed and after one was destroyed.
                if (!reused)
                {
                    xmslRetVal = NativeMethods.Xmsl_CreateModule(
                        lowLevelFrontEnd.SessionHandle,
                        ref videoParams,
                        out moduleHandle
                        );
                }

                // Add per-capture snapshot capability here if it exists
                if (xmslRetVal == LowLevelReturnCode.Success)
                {
                    // First destroy an active per-capture SnapshotCapture, if one exists for this capture
                    if (periodicSnapshotByModuleHandle.TryGetValue(moduleHandle, out var periodicSnapshot))
                    {
                        // Any snapshot already bound to this handle is disposed and removed first.
                        // A reused handle therefore never runs two snapshots, and the Add below
                        // cannot meet a duplicate key.
                        periodicSnapshot.Dispose();
                        periodicSnapshotByModuleHandle.Remove(moduleHandle);
                    }
                    // If the capture requests it, create and start a new SnapshotCapture
                    if (videoCaptureModule.Settings.EnablePeriodicSnapshot)
                    {
                        // Only Jpeg maps to jpg; every other SnapshotFormat value is written with
                        // a png extension.
                        string fileExtension;
                        if (videoCaptureModule.Settings.SnapshotFormat == ImageFileFormat.Jpeg)
                            fileExtension = "jpg";
                        else
                            fileExtension = "png";

                        // The folder is created on demand. The file name carries the port index,
                        // so port 2 with Jpeg writes ReducedSnapshot2.jpg and each port keeps its
                        // own file.
                        var previewFolder = "/tmp/previews";
                        if (!Directory.Exists(previewFolder))
                        {
                            Directory.CreateDirectory(previewFolder);
                        }

                        periodicSnapshot = new PeriodicSnapshot();
                        var saveSnapshotResult = periodicSnapshot.Start(
                            lowLevelFrontEnd.SessionHandle,
                            moduleHandle,
                            $"{previewFolder}/ReducedSnapshot{portIndex}.{fileExtension}",
                            videoCaptureModule.Settings.SnapshotFormat,
                            videoCaptureModule.Settings.SnapshotWidth,
                            videoCaptureModule.Settings.SnapshotPeriod);
                        // A snapshot that fails to start is disposed and not tracked. Snapshot
                        // failure does not change xmslRetVal, so the capture module itself still
                        // counts as created.
                        if (saveSnapshotResult.IsSuccess)
                        {
                            periodicSnapshotByModuleHandle.Add(moduleHandle, periodicSnapshot);
                        }
                        else
                        {
                            periodicSnapshot.Dispose();
                        }
                    }
                }
            }
            else
            {
                // At most one of these casts can match a given module; the others stay null and
                // drop out of the ?? chains below.
                var audioCapture = captureModule as AudioCapture;
                var analogCapture = captureModule as AnalogAudioCapture;
                var microphoneCapture = captureModule as MicrophoneCapture;
                var isACaptureForAnAudioStream = audioCapture != null;
                var doesSignalSourceExist = false;
                var isSignalSourceCompatible = false;
                var requiredFailsafeAudio = false;
                // The port comes from whichever cast matched, or -1 if none did. A negative port
                // skips the signal lookup, so doesSignalSourceExist stays false and the result
                // becomes InvalidModuleState.
                portIndex = audioCapture?.PortIndex ?? analogCapture?.PortIndex ?? microphoneCapture?.PortIndex ?? -1;
                var savedInputUserAction = audioCapture?.Settings?.UserAction ??
                                           analogCapture?.Settings?.UserAction ??
                                           microphoneCapture?.Settings?.UserAction;
                // Only Start enables creation. Stop, any other action, or a null action (no
                // matching capture type) leads to the no-source branch.
                var maskThisInputThroughActPassMode = savedInputUserAction == UserAction.Start;
                if (portIndex >= 0)
                {
                    // A stream capture with failsafe audio is treated as present and compatible
                    // without reading signal info, and parameters stays null for it.
                    if (isACaptureForAnAudioStream && audioCapture.Settings.FailSafeAudioEnabled)
                    {
                        isSignalSourceCompatible = doesSignalSourceExist = requiredFailsafeAudio = true;
                    }
                    else
                    {
                        // The lock is held only while the shared signal info is read, not during
                        // the native calls that follow.
                        using (inputSignalInfoAsyncLock.Lock())
                        {
                            InputSignalInfo inputSignalInfo = null;
                            // A port missing from inputSignalInfoByPortIndex leaves both flags
                            // false, which leads to InvalidModuleState.
                            if (inputSignalInfoByPortIndex.TryGetValue(portIndex, out inputSignalInfo))
                            {
                                // Presence starts from IsAudioPresent, and a microphone with
                                // FailSafeMicInput is forced to present. For an AudioCapture,
                                // presence is then replaced by whether AudioParameters exists.
                                // Example: an analog capture on a port with IsAudioPresent false
                                // gets no module and ends as NoSignalDetected or NoActionTaken.
                                doesSignalSourceExist = inputSignalInfo.IsAudioPresent;
                                if (microphoneCapture?.Settings?.FailSafeMicInput == true)
                                {
                                    doesSignalSourceExist = true;
                                }
                                if (isACaptureForAnAudioStream)
                                {
                                    doesSignalSourceExist = inputSignalInfo.AudioParameters != null;
                                    if (doesSignalSourceExist)
                                    {
                                        // A deep copy is kept, so the parameters stored in
                                        // XmslModuleData are independent of the shared signal
                                        // info.
                                        parameters = inputSignalInfo.AudioParameters.DeepClone() as AudioParameters;
                                        isSignalSourceCompatible = IsAudioSignalCompatible(audioCapture.PortIndex, inputSignalInfo.AudioParameters);
                                    }
                                }
                                else
                                {
                                    isSignalSourceCompatible = doesSignalSourceExist;
                                }
                            }
                        }
                    }
                }
                // Three outcomes: a source that exists and is compatible goes on to native
                // creation. One that exists but is incompatible gives InvalidInputParameters. A
                // missing source, or any action other than Start, gives InvalidModuleState.
                if (doesSignalSourceExist && maskThisInputThroughActPassMode)
                {
                    if (isSignalSourceCompatible)
                    {
                        // Silence failsafe is always on. The format is set only for a port in
                        // lowLevelFrontEnd's analog list or for the microphone port, and every
                        // other port keeps the struct's default format.
                        var audioCaptureParams = new NativeMethods.Xmsl_AudioCaptureParam { m_uiPortIndex = (UInt32)portIndex, m_bEnableSilenceFailsafe = true };
                        audioCaptureParams.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Src_AudioCapture;
                        if (lowLevelFrontEnd.AnalogAudioInputPortIndices.Contains(portIndex))
                        {
                            audioCaptureParams.m_eFormat = lowLevelFrontEnd.PreferredAnalogInputCaptureFormat;
                        }
                        else if (portIndex == lowLevelFrontEnd.MicrophoneInputPortIndex)
                        {
                            audioCaptureParams.m_eFormat = NativeConverters.ToNative(microphoneCapture.Settings.SamplingFormat);
                        }

                        var reused = false;

                        // If the input format changes for the same audio source, the pipeline may be able
                        // to preserve the audio capture module. This is particularly useful in the case of
                        // route output transitionsbetween a Precision Frame Rate output and a Fast Frame Rate
                        // output of the same resolution and frame rate.
                        if (xmslPreviewData?.AudioCapture?.Handle  > 0 && (int)xmslPreviewData.AudioCapture.Parameters.m_uiPortIndex == portIndex)
                        {
                            // Check to see if there is an existing audio capture module and if it already matches the incoming audio settings.
                            // If yes, then we may not need to destroy and re-create.
                            if (xmslPreviewData.AudioCapture.Parameters == audioCaptureParams)
                            {
                                moduleHandle = xmslPreviewData.AudioCapture.Handle;
                                xmslRetVal = LowLevelReturnCode.Success;
                                reused = true;
                                // The action that stops the source is Stop, as for video. When
                                // none of the three capture types matches, the
                                // expression falls back to Stop.
                                if ((audioCapture != null ? audioCapture.Settings.UserAction :
                                                            analogCapture != null ? analogCapture.Settings.UserAction :
                                                            microphoneCapture != null ? microphoneCapture.Settings.UserAction : UserAction.Stop) == UserAction.Stop)
                                {
                                    var returnCode = NativeMethods.Xmsl_StopSource(xmslPreviewData.AudioCapture.Handle);
                                    xmslPreviewData.AudioCapture.IsStarted = false;
                                    if (returnCode == LowLevelReturnCode.Success)
                                    {
                                        Log.Debug($"Xmsl_StopSource of audio capture {xmslPreviewData.AudioCapture.Handle}, " +
                                            $"not visible from the public pipeline, succeeded");
                                    }
                                    else
                                    {
                                        Log.Error($"Xmsl_StopSource of audio capture {xmslPreviewData.AudioCapture.Handle}, " +
                                            $"not visible from the public pipeline, failed with return code {returnCode}");
                                    }
                                }
                            }
                            else
                            {
                                // Unlike the video path, the preview entry is reset only when the
                                // destroy call succeeds. Its format is returned to 16-bit stereo
                                // 48 kHz.
                                var returnCode = NativeMethods.Xmsl_DestroyModule(xmslPreviewData.AudioCapture.Handle);
                                if (returnCode == LowLevelReturnCode.Success)
                                {
                                    Log.Debug($"Xmsl_DestroyModule of audio capture {xmslPreviewData.AudioCapture.Handle}, " +
                                        $"not visible from the public pipeline, succeeded");
                                    xmslPreviewData.AudioCapture.Handle = (ulong)0;
                                    xmslPreviewData.AudioCapture.IsConnectedToPlayback = false;
                                    xmslPreviewData.AudioCapture.IsStarted = false;
                                    xmslPreviewData.AudioCapture.Parameters.m_eFormat =
                                        isACaptureForAnAudioStream ?
                                            NativeMethods.Xmsl_AudioFormat.XmslAudioFormat_16BitStereo48000Hz :
                                            NativeMethods.Xmsl_AudioFormat.XmslAudioFormat_16BitStereo48000Hz;
                                }
                                else
                                {
                                    Log.Error($"Xmsl_DestroyModule of audio capture {xmslPreviewData.AudioCapture.Handle}, " +
                                        $"not visible from the public pipeline, failed with return code {returnCode}");
                                }
                            }
                        }

                        // Failsafe captures may start in failsafe mode, with a forced failsafe
                        // format taken from the expected sampling format; these fields are set
                        // only for a newly created module.
                        if (!reused)
                        {
                            if (requiredFailsafeAudio)
                            {
                                audioCaptureParams.m_bAllowStartInFailsafe = true;
                                audioCaptureParams.m_bEnableSilenceFailsafe = true;
                                audioCaptureParams.m_oFlags |= NativeMethods.Xmsl_AudioFlags.m_bForceFailsafeFormat;
                                audioCaptureParams.m_eDefaultFailsafeFormat = NativeConverters.ToNative(audioCapture.Settings.ExpectedAudioSamplingFormat);
                            }
                            xmslRetVal = NativeMethods.Xmsl_CreateModule(lowLevelFrontEnd.SessionHandle, ref audioCaptureParams, out moduleHandle);
                            Log.Debug($"returnCode = {xmslRetVal}, parameterDescription = {audioCaptureParams.ToString()}");
                        }
                        // The parameter text is recorded for both reused and new modules so the
                        // success log shows what the handle was configured with.
                        paramsString = audioCaptureParams.ToString();
                    }
                    else
                    {
                        xmslRetVal = LowLevelReturnCode.InvalidInputParameters;
                    }
                }
                else
                {
                    // A running preview audio capture on this port is stopped when the user action
                    // is Stop, since no module is created for the input here.
                    if (savedInputUserAction == UserAction.Stop &&
                        xmslPreviewData?.AudioCapture?.Handle > 0 &&
                        xmslPreviewData.AudioCapture.IsStarted &&
                        (int)xmslPreviewData.AudioCapture.Parameters.m_uiPortIndex == portIndex)
                    {
                        var returnCode = NativeMethods.Xmsl_StopSource(xmslPreviewData.AudioCapture.Handle);
                        xmslPreviewData.AudioCapture.IsStarted = false;
                        if (returnCode != LowLevelReturnCode.Success)
                        {
                            Log.Error($"Xmsl_StopSource of audio capture {xmslPreviewData.AudioCapture.Handle}, " +
                                $"not visible from the public pipeline, failed with return code {returnCode}");
                        }
                    }
                    // Every case without a usable source or a Start action lands here, whether or
                    // not a preview capture was stopped.
                    xmslRetVal = LowLevelReturnCode.InvalidModuleState;
                }
            }
            Result createResult;
            // Only a successful create or reuse is tracked. Dictionary.Add throws if the ModuleID
            // is already present, which is why CreateXMSLCaptureModuleIfNeeded checks first.
            if (xmslRetVal == LowLevelReturnCode.Success)
            {
                this.xmslInstanceDataByModuleID.Add(
                    captureModule.ModuleID,
                    new XmslModuleData
                    {
                        Handle = moduleHandle,
                        AudioParameters = parameters
                    });
                var retVal = string.Format(
                    "Xmsl_CreateModule() succeeded in creating XMSL {0} module {1} " +
                    "for pipeline module #{2} using parameters {3}",
                    captureModule.GetType().Name,
                    moduleHandle,
                    captureModule.ModuleID,
                    paramsString);
                Log.Info(retVal);
                createResult = new Result(ResultValue.Success, "CreateThisXMSLCaptureModule", retVal);
            }
            else if (xmslRetVal == LowLevelReturnCode.NoStream)
            {
                var retVal = string.Format(
                    "Xmsl_CreateModule() failed to create the XMSL {0} module " +
                    "because there is no video signal on input port #{1}.",
                    captureModule.GetType().Name,
                    portIndex);
                Log.Warn(retVal);
                createResult = new Result(ResultValue.NoSignalDetected, "CreateThisXMSLCaptureModule", retVal);
            }
            else if (xmslRetVal == LowLevelReturnCode.InvalidModuleState)
            {
                // This branch covers both a missing source and a user action other than Pass. The
                // action is read again to tell them apart: Pass means no signal was found, and
                // anything else is reported as NoActionTaken, not as a failure.
                var audioCapture = captureModule as AudioCapture;
                var analogCapture = captureModule as AnalogAudioCapture;
                var microphoneCapture = captureModule as MicrophoneCapture;
                // Example: an analog capture set to Start with no audio gives NoSignalDetected.
                // The same capture set to Stop gives NoActionTaken.
                var audioUserAction = audioCapture?.Settings?.UserAction
                                   ?? analogCapture?.Settings?.UserAction
                                   ?? microphoneCapture?.Settings?.UserAction
                                   ?? UserAction.Stop;
                var audioEnabled = audioUserAction == UserAction.Start;
                string retVal;
                if (audioEnabled)
                {
                    retVal = string.Format(
                        "Xmsl_CreateModule() failed to create the XMSL {0} module " +
                        "because there is no audio signal on input port #{1}.",
                        captureModule.GetType().Name,
                        portIndex);
                }
                else
                {
                    retVal = string.Format(
                        "Xmsl_CreateModule() failed to create the XMSL {0} module " +
                        "because audio is disabled on input port #{1}.",
                        captureModule.GetType().Name,
                        portIndex);
                }

                Log.Warn(retVal);
                createResult = new Result(audioEnabled ? ResultValue.NoSignalDetected : ResultValue.NoActionTaken, "CreateThisXMSLCaptureModule", retVal);
            }
            else if (xmslRetVal == LowLevelReturnCode.InvalidInputParameters)
            {
                // parameters is filled only for AudioCapture, so other audio captures report the
                // placeholder text instead of a parameter dump.
                var retVal = string.Format(
                    "Xmsl_CreateModule() failed to create the XMSL {0} module " +
                    "because the audio signal on input port #{1} is not compatible: [{2}].",
                    captureModule.GetType().Name, 
                    portIndex, 
                    parameters != null ? parameters.ToString() : "(no parameters found)");
                Log.Warn(retVal);
                createResult = new Result(ResultValue.InvalidSignalDetected, "CreateThisXMSLCaptureModule", retVal);
            }
            else
            {
                // Any other code, including the initial Fail default, is wrapped in a
                // LowLevelResult that keeps the native return code.
                var retVal = string.Format(
                    "Xmsl_CreateModule() failed to create the XMSL {0} module " +
                    "with return code {1} using params: [{2}]",
                    captureModule.GetType().Name, xmslRetVal, paramsString);
                Log.Error(retVal);
                createResult = new LowLevelResult(
                    xmslRetVal, "CreateThisXMSLCaptureModule", retVal);
            }

            return createResult;
        }

        /// <summary>
        /// Sends each AVProcessor to CreateThisProcessorModule. Any other module type adds a logged
        /// GenericFailure entry without stopping the loop. The results reduce to Success only when
        /// AreAllSuccess accepts them all.
        /// </summary>
        private AggregateResult CreateProcessorModules(
            IEnumerable<IModule> modules,
            Dictionary<Guid, IModule> currentModuleByNewModuleID)
        {
            List<Result> creationResults = new List<Result>();
            foreach (IModule module in modules)
            {
                if (module is AVProcessor processor)
                {
                    creationResults.Add(
                        CreateThisProcessorModule(
                            processor,
                            currentModuleByNewModuleID));
                }
                else
                {
                    var errorMsg = string.Format(
                        "{0} #{1} found in module list supposed to " +
                        "contain only Processor modules!",
                        module.GetType().Name,
                        module.ModuleID);
                    Log.Error(errorMsg);
                    creationResults.Add(
                        new Result(ResultValue.GenericFailure, "CreateProcessorModules", errorMsg));
                }
            }
            if (AggregateResult.AreAllSuccess(creationResults))
            {
                return new AggregateResult(ResultValue.Success, "CreateProcessorModules");
            }
            return new AggregateResult(creationResults);
        }
        #endregion  // CreateModule
    }

    #endregion  // Pipeline related methods
}
