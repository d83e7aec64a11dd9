/*
 * Tears down connections between pipeline modules in two places at once: the native XMSL layer and
 * the in-memory pipeline object model. Two shared collections drive the native side:
 * xmslInstanceDataByModuleID maps a pipeline module ID to its native handle, and xmslConnections
 * holds one record per native link (source handle, destination handle, destination input index).
 * Each disconnect method first checks that the expected neighbours surround the module. It then
 * finds the native handles and matching connection records, calls Xmsl_DisconnectModule, removes
 * the records, and finally unlinks the module from its neighbours through
 * DisconnectPipelineModule. Per-connection outcomes are gathered into Result lists and collapsed
 * into an AggregateResult.
 */
using Nito.AsyncEx;
using SV2.Device.Remoting.Types.Core;
using SV2.Types;
using Utilities.Device.Core;

namespace SV2.Device.Interface;

internal partial class PipelineController
{
    public bool IsHDCPEnabled { get; }

    /// <summary>
    /// Handles low-level disconnection of pipeline module from processor source.
    /// Note that this method does not catch upstream modules that might inadvertently be connected to the
    /// FromDeviceToGraphics or FromDeviceToViewfinder streamers (see CreatePipeline() for example)
    /// </summary>
    /// <param name="processorSource">The processor source to disconnect - this will yield breakage of the pipeline</param>
    private AggregateResult DisconnectProcessorSource(IModule processorSource)
    {
        // The `as` casts yield null instead of throwing when the module lacks the interface; they
        // run before the null check below, which is harmless because `as` on null just gives null.
        IInModule inModule = processorSource as IInModule;
        IOutModule outModule = processorSource as IOutModule;
        if (processorSource == null)
        {
            Log.Error("processor source can't be null!");
            return new AggregateResult(ResultValue.RequiredParameterMissingOrNull, nameof(DisconnectProcessorSource));
        }

        // At least one of these two casts must succeed. A non-null videoProcessorSource is what
        // later selects the compositor branch instead of the capture-to-terminal branch.
        AudioProcessorSource audioProcessorSource = processorSource as AudioProcessorSource;
        VideoProcessorSource videoProcessorSource = processorSource as VideoProcessorSource;
        if (audioProcessorSource == null && videoProcessorSource == null)
        {
            Log.Error("Module " + processorSource.ModuleID + " is a " + processorSource.GetType().Name + ", not an AudioProcessorSource or VideoProcessorSource as expected!");
            return new AggregateResult(ResultValue.RequiredParameterMissingOrNull, nameof(DisconnectProcessorSource));
        }
        // The checks from here down enforce the topology Capture -> processor source ->
        // AVProcessor. Any violation returns PIPELINE_ERROR before a native call is made or the
        // object model is touched, so a rejected module stays fully connected.
        if (outModule.Out == null)
        {
            string message = processorSource.GetType().Name + " #" + processorSource.ModuleID + " has no attached AVProcessor - was expecting a functional-only pipeline!";
            Log.Error(message);
            return new AggregateResult(ResultValue.PIPELINE_ERROR, nameof(DisconnectProcessorSource), message);
        }
        // The pattern binds avProcessor, which both branches below use: its ID for the compositor
        // lookup, and its Outs for the encoder walk.
        if (outModule.Out is not AVProcessor avProcessor)
        {
            string message = $"{outModule.Out.GetType().Name} #{outModule.Out.ModuleID} found downstream of VideoProcessorSource #{processorSource.ModuleID} - was expecting an AVProcessor!";
            Log.Error(message);
            return new AggregateResult(ResultValue.PIPELINE_ERROR, nameof(DisconnectProcessorSource), message);
        }
        if (inModule.In == null)
        {
            string message = $"{processorSource.GetType().Name} #{processorSource.ModuleID} has no attached Capture module - was expecting a functional-only pipeline!";
            Log.Error(message);
            return new AggregateResult(ResultValue.PIPELINE_ERROR, nameof(DisconnectProcessorSource), message);
        }
        if (!Pipeline.IsACaptureModule(inModule.In))
        {
            string message = $"{inModule.In.GetType().Name} #{inModule.In.ModuleID} found upstream of {processorSource.GetType().Name} #{processorSource.ModuleID} - was expecting a Capture module!";
            Log.Error(message);
            return new AggregateResult(ResultValue.PIPELINE_ERROR, nameof(DisconnectProcessorSource), message);
        }
        // Collects one entry per native connection handled or skipped. If nothing is added, the
        // method still reaches the unlink step and the final aggregation.
        List<Result> results = new List<Result>();

        // This branch runs only for a video source whose AVProcessor has a native instance (the
        // compositor), and only the single capture-to-compositor link is removed. An audio source,
        // or a video source whose AVProcessor has no native instance, falls through to the
        // capture-to-terminal branch below.
        if (videoProcessorSource != null && xmslInstanceDataByModuleID.TryGetValue(avProcessor.ModuleID, out XmslModuleData compositorData))
        {
            if (xmslInstanceDataByModuleID.TryGetValue(videoProcessorSource.In.ModuleID, out XmslModuleData videoCaptureXmslData))
            {
                // The match needs all three fields: this processor source as owner, the capture as
                // source handle and the compositor as destination. FindIndex returns only the
                // first match, so at most one link is removed here.
                int connectionIndex = xmslConnections.FindIndex((XConnectionData e) => e.SourcePipelineModuleID == videoProcessorSource.ModuleID && e.SourceHandle == videoCaptureXmslData.Handle && e.DestinationHandle == compositorData.Handle);
                if (connectionIndex != -1)
                {
                    XConnectionData connection = xmslConnections[connectionIndex];
                    LowLevelReturnCode lowLevelReturnCode = NativeMethods.Xmsl_DisconnectModule(connection.SourceHandle, connection.DestinationHandle, connection.DestinationInputIndex);
                    if (lowLevelReturnCode == LowLevelReturnCode.XmslOk)
                    {
                        // The record is removed only after a successful native call. On either
                        // failure path below it stays in xmslConnections.
                        xmslConnections.RemoveAt(connectionIndex);
                        string message = $"Disconnected compositor {compositorData.Handle} input #{connection.DestinationInputIndex} from video capture {connection.SourceHandle}";
                        Log.Info(message);
                        results.Add(new Result(ResultValue.Success, "DisconnectProcessorSource", message));
                    }
                    else if (lowLevelReturnCode == LowLevelReturnCode.XmslInvalidHandleParameter)
                    {
                        string message = $"Xmsl_DisconnectModule() between video capture {connection.SourceHandle} and compositor {connection.DestinationHandle} failed because a module handle was invalid!";
                        Log.Error(message);
                        results.Add(new LowLevelResult(lowLevelReturnCode, "DisconnectProcessorSource", message));
                    }
                    else
                    {
                        string message = $"Xmsl_DisconnectModule() between video capture and compositor failed with return code {lowLevelReturnCode}";
                        Log.Error(message);
                        results.Add(new LowLevelResult(lowLevelReturnCode, "DisconnectProcessorSource", message));
                    }
                }
            }
        }
        else if (xmslInstanceDataByModuleID.TryGetValue(inModule.In.ModuleID, out XmslModuleData captureXMSLData))
        {
            // In this branch the capture is wired straight to each streamer or recorder natively,
            // so every encoder behind the AVProcessor is walked and each of its terminals is
            // disconnected from the capture. A null or non-encoder output is logged as
            // PIPELINE_ERROR and skipped, and the walk continues with the next output.
            foreach (IModule output in avProcessor.Outs)
            {
                if (output == null)
                {
                    string message = $"null module reference found at output of AVProcessor {avProcessor.ModuleID}";
                    Log.Error(message);
                    results.Add(new Result(ResultValue.PIPELINE_ERROR, "DisconnectProcessorSource", message));
                    continue;
                }
                if (output is not Encoder encoder)
                {
                    string message = $"{output.GetType().Name} {output.ModuleID} found at output of AVProcessor {avProcessor.ModuleID} - only encoders allowed there!";
                    Log.Error(message);
                    results.Add(new Result(ResultValue.PIPELINE_ERROR, "DisconnectProcessorSource", message));
                    continue;
                }

                // Raised once per encoder, before its terminals are disconnected, to report that
                // audio bitrate and AAC profile are no longer overridden. It fires whatever the
                // later native calls return, and is skipped when nothing is subscribed.
                AudioSettingsOverridden?.Invoke(this, new AudioSettingsOverrideEventArgs(new EncoderInformation()
                {
                    EncoderModuleID = encoder.ModuleID,
                    IsAudioBitrateOverridden = false,
                    IsAudioAACProfileOverridden = false
                }));

                foreach (IModule terminal in encoder.Outs)
                {
                    // A terminal with a native instance is handled here. A terminal without one is
                    // classified by the checks after the continue.
                    if (xmslInstanceDataByModuleID.TryGetValue(terminal.ModuleID, out XmslModuleData streamerOrRecorderXMSLData))
                    {
                        // The match uses only the capture handle and the terminal handle;
                        // DestinationInputIndex plays no part. If a terminal had several records
                        // from this capture, only the first found is disconnected.
                        int connectionIndex = xmslConnections.FindIndex((XConnectionData c) => c.SourceHandle == captureXMSLData.Handle && c.DestinationHandle == streamerOrRecorderXMSLData.Handle);
                        if (connectionIndex != -1)
                        {
                            XConnectionData connection = xmslConnections[connectionIndex];
                            LowLevelReturnCode lowLevelReturnCode = NativeMethods.Xmsl_DisconnectModule(connection.SourceHandle, connection.DestinationHandle, connection.DestinationInputIndex);
                            if (lowLevelReturnCode == LowLevelReturnCode.XmslOk)
                            {
                                // Recorder terminals are named FileWriter in messages, and every
                                // other terminal is named NetServer.
                                string message = $"Disconnected {((terminal is Recorder) ? "FileWriter" : "NetServer")} {connection.DestinationHandle} from capture {connection.SourceHandle}";
                                Log.Info(message);
                                results.Add(new Result(ResultValue.Success, "DisconnectProcessorSource", message));
                            }
                            else if (lowLevelReturnCode == LowLevelReturnCode.XmslInvalidHandleParameter)
                            {
                                // An invalid-handle failure is still recorded as a LowLevelResult,
                                // so the aggregate will not be Success, even though the message
                                // attributes it to signal loss.
                                string message = $"Xmsl_DisconnectModule() between capture {connection.SourceHandle} and {((terminal is Recorder) ? "FileWriter" : "NetServer")} {connection.DestinationHandle} failed because a module handle was invalid - assuming caused by loss of input signal at the capture end";
                                Log.Error(message);
                                results.Add(new LowLevelResult(lowLevelReturnCode, "DisconnectProcessorSource", message));
                            }
                            else
                            {
                                string message = $"Xmsl_DisconnectModule() of {((terminal is Recorder) ? "FileWriter" : "NetServer")} {connection.DestinationHandle} from capture {connection.SourceHandle} failed with return code {lowLevelReturnCode}";
                                Log.Error(message);
                                results.Add(new LowLevelResult(lowLevelReturnCode, "DisconnectProcessorSource", message));
                            }
                            // Unlike the compositor branch, the record is dropped whether or not
                            // the native call succeeded.
                            xmslConnections.RemoveAt(connectionIndex);
                        }
                        // If the terminal has an instance but no matching record, nothing is added
                        // to results for it.
                        continue;
                    }
                    // A stopped streamer, or any recorder, with no XMSL instance is reported as
                    // NoActionTaken rather than as an error.
                    if ((StreamerHelper.IsAStreamerModule(terminal) && StreamerHelper.GetBaseSettings(terminal).UserAction == UserAction.Stop) || terminal is Recorder)
                    {
                        string message = "Xmsl_DisconnectModule() of " + terminal.GetType().Name + " " + terminal.ModuleID + " unnecessary since it's not actually connected";
                        Log.Info(message);
                        results.Add(new Result(ResultValue.NoActionTaken, "DisconnectProcessorSource", message));
                    }
                    else if (StreamerHelper.IsAStreamerModule(terminal) && IsStreamSourceAddressUnavailable(terminal))
                    {
                        // A streamer whose stream source address is unavailable is not connected
                        // natively either, so it is also reported as NoActionTaken.
                        string message = "Xmsl_DisconnectModule() of " + terminal.GetType().Name + " " + terminal.ModuleID + " unnecessary since it's not actually connected";
                        Log.Info(message);
                        results.Add(new Result(ResultValue.NoActionTaken, "DisconnectProcessorSource", message));
                    }
                    else
                    {
                        // Any other terminal without a native instance is treated as an
                        // inconsistency between the pipeline and XMSL state.
                        string message = $"Xmsl_DisconnectModule() of {processorSource.GetType().Name} {processorSource.ModuleID} failed: unable to locate XMSL {((terminal is Recorder) ? "FileWriter" : "NetServer")} module matching {terminal.GetType().Name} ID {terminal.ModuleID}";
                        Log.Error(message);
                        results.Add(new Result(ResultValue.PIPELINE_ERROR, "DisconnectProcessorSource", message));
                    }
                }
            }
        }
        else
        {
            // A missing capture instance is logged as info and reported as NoActionTaken, since no
            // signal or disabled audio means the capture was never created natively.
            string message = $"Xmsl_DisconnectModule() of {processorSource.GetType().Name} {processorSource.ModuleID} failed because no capture module with ID {inModule.In.ModuleID} is found in the XMSL module list. Assuming no input signal or qaudio is disabled, thus no capture module instance";
            Log.Info(message);
            results.Add(new Result(ResultValue.NoActionTaken, "DisconnectProcessorSource", message));
        }

        // The object-model unlink runs after validation passed, whatever the native calls
        // returned, so the pipeline graph is broken at this module even when results hold errors.
        DisconnectPipelineModule(processorSource);
        // When every entry is a success, the caller gets one Success. Otherwise the full list is
        // returned so that each individual failure or NoActionTaken stays visible.
        return AggregateResult.AreAllSuccess(results) ? new AggregateResult(ResultValue.Success, "DisconnectProcessorSource") : new AggregateResult(results);
    }

    /// <summary>
    /// Handles low-level disconnection of pipeline streamers or recorders.
    /// </summary>
    /// <param name="modules">Enumerable of modules for which to set input to null and to disconnect from all terminals</param>
    private AggregateResult DisconnectStreamersAndRecorders(IEnumerable<IModule> modules)
    {
        // Each module is handled independently: a failure on one does not stop the others. Because
        // xmslOnly keeps its default of false, each module is also unlinked from the object model.
        List<Result> results = new List<Result>();
        foreach (IModule module in modules)
        {
            results.Add(DisconnectStreamerOrRecorder(module));
        }

        return AggregateResult.AreAllSuccess(results) ? new AggregateResult(ResultValue.Success, nameof(DisconnectStreamersAndRecorders)) : new AggregateResult(results);
    }

    /// <summary>
    /// Handles low-level disconnection of a pipeline streamer or recorder.
    /// </summary>
    /// <param name="module">Module for which to set input to null and to disconnect from all terminals</param>
    /// <param name="xmslOnly">Flag indicating whether pipeline object model is to stay untouched or be modified</param>
    private Result DisconnectStreamerOrRecorder(IModule module, bool xmslOnly = false)
    {
        // Unlike the list-based callers, this can be called with xmslOnly set to true, which
        // touches only native links and the connection list.
        if (module == null)
        {
            Log.Error("Streamer/recorder can't be null!");
            return new Result(ResultValue.RequiredParameterMissingOrNull);
        }

        if (module is not Recorder && !StreamerHelper.IsAStreamerModule(module))
        {
            string message = $"Passed-in module is {module.GetType().Name} - neither a streamer nor a recorder!";
            Log.Error(message);
            return new Result(ResultValue.InvalidType, nameof(DisconnectStreamerOrRecorder), message);
        }
        
        // The type check above guarantees a Recorder or a streamer. The In checks below require it
        // to sit directly behind an Encoder.
        IInModule inModule = module as IInModule;
        if (inModule.In == null)
        {
            string message = $"{((module is Recorder) ? "Recorder" : inModule.GetType().ToString())} #{inModule.ModuleID} isn't connected at its input - was expecting a functional-only pipeline!";
            Log.Error(message);
            return new Result(ResultValue.PIPELINE_ERROR, nameof(DisconnectStreamerOrRecorder), message);
        }

        if (inModule.In is not Encoder)
        {
            string message = $"{inModule.In.GetType().Name} #{inModule.In.ModuleID} found upstream of {inModule.GetType().Name} #{inModule.ModuleID} - was expecting an Encoder!";
            Log.Error(message);
            return new Result(ResultValue.PIPELINE_ERROR, nameof(DisconnectStreamerOrRecorder), message);
        }

        // Every path below assigns result, so a module that passed validation never returns null.
        Result result = null;
        if (xmslInstanceDataByModuleID.TryGetValue(module.ModuleID, out XmslModuleData terminalXMSLModuleData))
        {
            bool connectionFound = false;
            // The index is searched again on every pass because RemoveAt shifts the list. On a
            // failed disconnect the record is removed as well, so each connection is handled once
            // and the loop ends.
            for (int connectionIndex = xmslConnections.FindIndex((XConnectionData c) => c.DestinationHandle == terminalXMSLModuleData.Handle); connectionIndex != -1; connectionIndex = xmslConnections.FindIndex((XConnectionData c) => c.DestinationHandle == terminalXMSLModuleData.Handle))
            {
                // A terminal may have several records, for example video at input 0 and audio at
                // input 1, which gives two passes of this loop.
                connectionFound = true;
                XConnectionData connection = xmslConnections[connectionIndex];
                LowLevelReturnCode lowLevelReturnCode = NativeMethods.Xmsl_DisconnectModule(connection.SourceHandle, connection.DestinationHandle, connection.DestinationInputIndex);
                if (lowLevelReturnCode == LowLevelReturnCode.XmslOk)
                {
                    // Input index 0 is labelled Video and any other index Audio; the label affects
                    // only the log text.
                    string message = $"Disconnected {((inModule is Recorder) ? "FileWriter" : "NetServer")} {connection.DestinationHandle} {((connection.DestinationInputIndex == 0) ? "Video" : "Audio")} from upstream module {connection.SourceHandle}";
                    Log.Info(message);
                    // result is overwritten on each pass, so the returned value reflects the last
                    // connection handled. For example, a failed video disconnect followed by a
                    // successful audio disconnect returns Success.
                    result = new Result(ResultValue.Success, "DisconnectStreamerOrRecorder", message);
                    xmslConnections.RemoveAt(connectionIndex);
                    // Skips the failure handling below; the loop header then searches again for
                    // the next record with this destination.
                    continue;
                }
                string failureMessage = $"Xmsl_DisconnectModule() of {((inModule is Recorder) ? "FileWriter" : "NetServer")} {connection.DestinationHandle} from upstream module {connection.SourceHandle} failed with return code {lowLevelReturnCode}";
                Log.Error(failureMessage);
                result = new LowLevelResult(lowLevelReturnCode, "DisconnectStreamerOrRecorder", failureMessage);
                xmslConnections.RemoveAt(connectionIndex);
            }

            // A known module with no connections is treated as stopped and reported as
            // NoActionTaken, not as an error.
            if (!connectionFound)
            {
                string message = $"Xmsl_DisconnectModule() of {inModule.GetType().Name} {inModule.ModuleID}: no connection data found - streamers might all be stopped (i.e. not connected).";
                Log.Info(message);
                result = new Result(ResultValue.NoActionTaken, "DisconnectStreamerOrRecorder", message);
            }
        }
        else
        {
            // Without a native instance, this decides whether the absence is expected. Recorders
            // read their own Settings, while streamers go through StreamerHelper for their base
            // settings.
            bool isStopped = false;
            Recorder recorder = module as Recorder;
            if (recorder != null)
            {
                isStopped = recorder.Settings.UserAction == UserAction.Stop;
            }
            else
            {
                isStopped = StreamerHelper.GetBaseSettings(module).UserAction == UserAction.Stop;
            }

            if (isStopped)
            {
                string message = $"No XMSL module handle known for pipeline {inModule.GetType().Name} #{inModule.ModuleID} because the module is stopped - this is expected";
                Log.Info(message);
                result = new Result(ResultValue.NoActionTaken, "DisconnectStreamerOrRecorder", message);
            }
            else if (recorder != null && !IsRecorderFedAtInput(recorder))
            {
                // A recorder that is not stopped but has nothing feeding its input is also
                // expected to lack a native instance.
                string message = $"No XMSL module handle known for pipeline recorder #{recorder.ModuleID} because the module has no input feeding it - this is expected";
                Log.Info(message);
                result = new Result(ResultValue.NoActionTaken, "DisconnectStreamerOrRecorder", message);
            }
            else
            {
                // Reaching here means the module should be running natively but no handle is
                // known, which is reported as an error.
                string message = $"No XMSL module handle known for pipeline {inModule.GetType().Name} #{inModule.ModuleID}";
                Log.Error(message);
                result = new Result(ResultValue.PIPELINE_ERROR, "DisconnectStreamerOrRecorder", message);
            }
        }

        // Whatever the native outcome, the object model is unlinked unless the caller asked for
        // native-only disconnection.
        if (!xmslOnly)
        {
            DisconnectPipelineModule(module);
        }

        return result;
    }

    /// <summary>
    /// Handles low-level disconnection of pipeline analog audio outputs.
    /// </summary>
    /// <param name="modules">Enumerable of modules for which to set input to null and to disconnect from all terminals</param>
    private AggregateResult DisconnectAnalogAudioOutputs(IEnumerable<IModule> modules)
    {
        // Modules are handled one by one. A non-AnalogAudioOutput entry is recorded as
        // PIPELINE_ERROR and skipped, and the rest are still processed.
        List<Result> results = new List<Result>();
        foreach (IModule module in modules)
        {
            if (module is AnalogAudioOutput audioOutput)
            {
                results.Add(DisconnectAnalogAudioOutput(audioOutput));
                continue;
            }
            string message = $"{module.GetType().Name} #{module.ModuleID} found in module list supposed to contain only Analog Audio Output modules!";
            Log.Error(message);
            results.Add(new Result(ResultValue.PIPELINE_ERROR, nameof(DisconnectAnalogAudioOutputs), message));
        }

        return AggregateResult.AreAllSuccess(results) ? new AggregateResult(ResultValue.Success, nameof(DisconnectAnalogAudioOutputs)) : new AggregateResult(results);
    }

    /// <summary>
    /// Handles low-level disconnection of an pipeline analog audio output.
    /// </summary>
    /// <param name="outputModule">Output module for which to set input to null and to disconnect from all terminals</param>
    private Result DisconnectAnalogAudioOutput(AnalogAudioOutput outputModule)
    {
        if (outputModule == null)
        {
            Log.Error("AnalogAudioOutput can't be null!");
            return new Result(ResultValue.RequiredParameterMissingOrNull);
        }
        // An analog output must hang directly off an audio capture module. Either violation
        // returns before any native call or unlink.
        if (outputModule.In == null)
        {
            string message = $"AnalogAudioOutput #{outputModule.ModuleID} isn't connected at its input - was expecting a functional-only pipeline!";
            Log.Error(message);
            return new Result(ResultValue.PIPELINE_ERROR, nameof(DisconnectAnalogAudioOutput), message);
        }
        if (!Pipeline.IsAnAudioCaptureModule(outputModule.In))
        {
            string message = $"{outputModule.In.GetType().Name} #{outputModule.In.ModuleID} found upstream of AnalogAudioOutput #{outputModule.ModuleID} - was expecting an audio capture module!";
            Log.Error(message);
            return new Result(ResultValue.PIPELINE_ERROR, nameof(DisconnectAnalogAudioOutput), message);
        }
        Result result;
        if (xmslInstanceDataByModuleID.TryGetValue(outputModule.ModuleID, out XmslModuleData audioOutXMSLModuleData))
        {
            // Only the first record with this output as destination is handled, so at most one
            // native link is removed per call.
            int connectionIndex = xmslConnections.FindIndex((XConnectionData c) => c.DestinationHandle == audioOutXMSLModuleData.Handle);
            if (connectionIndex != -1)
            {
                XConnectionData connection = xmslConnections[connectionIndex];
                // Input index 0 is always passed here, whatever DestinationInputIndex the record
                // holds.
                LowLevelReturnCode lowLevelReturnCode = NativeMethods.Xmsl_DisconnectModule(connection.SourceHandle, connection.DestinationHandle, 0u);
                if (lowLevelReturnCode == LowLevelReturnCode.XmslOk)
                {
                    string message = $"Disconnected AnalogAudioOutput {connection.DestinationHandle} #{outputModule.ModuleID} from upstream module {connection.SourceHandle}";
                    Log.Info(message);
                    result = new Result(ResultValue.Success, "DisconnectAnalogAudioOutput", message);
                    xmslConnections.RemoveAt(connectionIndex);
                }
                else
                {
                    string message = $"Xmsl_DisconnectModule() of AnalogAudioOutput {connection.DestinationHandle} #{outputModule.ModuleID} from upstream module {connection.SourceHandle} failed with return code {lowLevelReturnCode}";
                    Log.Error(message);
                    // On failure the record is left in xmslConnections, unlike the
                    // streamer/recorder paths, which drop it either way.
                    result = new LowLevelResult(lowLevelReturnCode, "DisconnectAnalogAudioOutput", message);
                }
            }
            else
            {
                // The output has a native instance but no link, which is reported as NoActionTaken
                // rather than as an error.
                string message = $"No XMSL connection exists between pipeline AnalogAudioOutput #{outputModule.ModuleID} - likely caused by digital audio capture module not created because there is no signal.";
                Log.Info(message);
                result = new Result(ResultValue.NoActionTaken, "DisconnectAnalogAudioOutput", message);
            }
        }
        else if (!isAudioEnabledOnDevice)
        {
            // With audio disabled device-wide, no native output instance is created, so its
            // absence is expected.
            string message = $"No XMSL module handle known for pipeline AnalogAudioOutput #{outputModule.ModuleID} because all audio is disabled on the device";
            Log.Info(message);
            result = new Result(ResultValue.NoActionTaken, "DisconnectAnalogAudioOutput", message);
        }
        else
        {
            string message = $"No XMSL module handle known for pipeline AnalogAudioOutput #{outputModule.ModuleID}";
            Log.Error(message);
            result = new Result(ResultValue.PIPELINE_ERROR, "DisconnectAnalogAudioOutput", message);
        }

        // Reached on every path after validation, so the output is unlinked from its capture in
        // the object model even when the native call failed.
        DisconnectPipelineModule(outputModule);
        return result;
    }

    /// <summary>
    /// Returns a range of data useful for remote clients to decide if device specific streamer adjustments are required
    /// before they will be able to attach to the device's transmission.
    /// For example, the max bitrate is not known by itself on the client side but can be queried here.
    /// </summary>
    /// <param name="cancelToken">Support request cancellation</param>
    internal async Task<StreamPrivateInformationList> GetStreamPrivateInformationListAsync(CancellationToken cancelToken = new CancellationToken())
    {
        // The pipeline is read under pipelineChangeAsyncLock so that it cannot be swapped or
        // rewired during enumeration. The token cancels only the wait for the lock.
        IEnumerable<StreamPrivateInformation> streamsPrivateInformation;
        using (await pipelineChangeAsyncLock.LockAsync(cancelToken).ConfigureAwait(false))
        {
            // ToList forces the Select to run while the lock is still held; a lazy sequence would
            // otherwise run after release. Modules for which GetStreamInformation returns null are
            // dropped.
            streamsPrivateInformation = currentFunctionalPipeline.Modules.Select(GetStreamInformation)
                .Where(p => p != null).ToList();
        }

        // GlobalDeviceNetChannelPort is read after the lock has been released.
        return new StreamPrivateInformationList()
        {
            GlobalDeviceNetChannelPort = GlobalDeviceNetChannelPort,
            StreamsPrivateInformation = streamsPrivateInformation
        };
    }
    
    /// <summary>
    /// Unlinks a module on both sides: each neighbour first drops its reference to this module,
    /// then the module's own links are cleared. A module exposing IInModule is treated as
    /// single-input and the IInModules branch is skipped, and the same holds for outputs. The
    /// helpers edit the neighbours' collections, never the list being iterated, so the foreach
    /// loops stay valid and each list is cleared only after its loop.
    /// </summary>
    private void DisconnectPipelineModule(IModule module)
    {
        if (module is IInModule inMod)
        {
            if (inMod.In != null)
            {
                DisconnectPModuleFromUpstream(inMod, inMod.In);
                inMod.In = null;
            }
        }
        else if (module is IInModules inAMod && inAMod.Ins.Count > 0)
        {
            foreach (IModule item in inAMod.Ins)
            {
                DisconnectPModuleFromUpstream(inAMod, item);
            }

            inAMod.Ins.Clear();
        }

        if (module is IOutModule outMod)
        {
            if (outMod.Out != null)
            {
                DisconnectPModuleFromDownstream(outMod, outMod.Out);
                outMod.Out = null;
            }
        }
        else if (module is IOutModules outAMod && outAMod.Outs.Count > 0)
        {
            foreach (IModule item in outAMod.Outs)
            {
                DisconnectPModuleFromDownstream(outAMod, item);
            }

            outAMod.Outs.Clear();
        }
    }
    
    /// <summary>
    /// Modules are compared by ModuleID, not by reference. A single-input neighbour keeps its In
    /// when it points at some other module. For a multi-input neighbour, only the first matching
    /// entry is removed, and the break avoids stepping over shifted elements. A neighbour with
    /// neither interface is left untouched.
    /// </summary>
    private void DisconnectPModuleFromDownstream(IModule module, IModule downstreamModule)
    {
        if (downstreamModule is IInModule inModule)
        {
            if (inModule.In.ModuleID == module.ModuleID)
            {
                inModule.In = null;
            }

            return;
        }

        if (downstreamModule is not IInModules inModules) return;
        
        for (int i = 0; i < inModules.Ins.Count; i++)
        {
            if (inModules.Ins[i].ModuleID == module.ModuleID)
            {
                inModules.Ins.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Mirror of DisconnectPModuleFromDownstream for the upstream side. A single-output neighbour
    /// has Out cleared only when its ID matches this module. For a multi-output neighbour, the
    /// first entry with the same ID is removed from Outs.
    /// </summary>
    private void DisconnectPModuleFromUpstream(IModule module, IModule upstreamModule)
    {
        if (upstreamModule is IOutModule outModule)
        {
            if (outModule.Out.ModuleID == module.ModuleID)
            {
                outModule.Out = null;
            }

            return;
        }

        if (upstreamModule is not IOutModules outModules) return;
        
        for (int i = 0; i < outModules.Outs.Count; i++)
        {
            if (outModules.Outs[i].ModuleID == module.ModuleID)
            {
                outModules.Outs.RemoveAt(i);
                break;
            }
        }
    }
}
