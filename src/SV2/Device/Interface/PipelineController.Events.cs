using System;
using System.Linq;
using System.Threading.Tasks;
using SV2.Types;

namespace SV2.Device.Interface;

using static NativeMethods;

internal partial class PipelineController
{
    /// <summary>
    /// Runs as async void, so an exception thrown after the first await is not observed by the
    /// caller that raised the event.
    /// </summary>
    async void InputSignalChangedHandlerAsync(object sender, InputSignalChangedEventArgs e)
    {
        Log.Info($"Input signal changed: {e}");

        // DetectionPerformed is a flags value, so one event can carry an audio update, a video
        // update, or both.
        bool isAVSignal = e.DetectionPerformed.HasFlag(AVCombination.Audio);
        bool isVideoSignal = e.DetectionPerformed.HasFlag(AVCombination.Video);

        using (await inputSignalInfoAsyncLock.LockAsync().ConfigureAwait(false))
        {
            // The first event for a port creates its entry, so later lookups by port index always
            // find a record.
            if (!inputSignalInfoByPortIndex.TryGetValue(e.InputPortIndex, out var inputSignalInfo))
            {
                inputSignalInfoByPortIndex[e.InputPortIndex] = inputSignalInfo = new InputSignalInfo();
                inputSignalInfo.InputPortIndex = e.InputPortIndex;
            }

            // Update specified fields of the input signal info whenever there it is triggered due to a change.
            if (isAVSignal)
            {
                inputSignalInfo.IsAudioPresent = e.IsAudioSignalPresent;
                inputSignalInfo.AudioParameters = e.AudioParameters;
            }

            if (isVideoSignal)
            {
                inputSignalInfo.IsVideoPresent = e.IsVideoSignalPresent;
                inputSignalInfo.VideoParameters = e.VideoParameters;
            }
        }

        // Notify those subscribed to the input signal change that it has changed.
        InputSignalChanged?.Invoke(this, e);

        // If there is no indication that we should ignore the stimulus, proceed to website app.
        bool ignoreVideoChangeEvent = false, ignoreAudioChangeEvent = false;
        // TryGetValue leaves the flag false when the port has no entry, so ports never marked for
        // ignoring go straight to the rebuild path.
        if (isVideoSignal && videoSignalChangeIgnoreByPortIndex.TryGetValue(e.InputPortIndex, out ignoreVideoChangeEvent))
        {
            // Indicate that we should no longer ignore the signal from this point.
            // We only need to indicate this once until we need to ignore this video signal change event once again in the future.
            if (ignoreVideoChangeEvent)
                videoSignalChangeIgnoreByPortIndex[e.InputPortIndex] = false;
        }

        // The audio flag is read independently of the video flag, so a combined event consumes
        // both one-shot ignores at once.
        if (isAVSignal && audioSignalChangeIgnoreByPortIndex.TryGetValue(e.InputPortIndex, out ignoreAudioChangeEvent))
        {
            // Indicate that we should no longer ignore the signal from this point.
            // We only need to indicate this once until we need to ignore this audio signal change event once again in the future.
            if (ignoreAudioChangeEvent)
                audioSignalChangeIgnoreByPortIndex[e.InputPortIndex] = false;
        }

        // Check if we can complete the initial input detection process.
        if (ignoreVideoChangeEvent || ignoreAudioChangeEvent)
        {
            // If we are not ignoring anymore any stimulus of audio present/absent and video present/absent anymore, we said that we have completed input detection process.
            if (
                !videoSignalChangeIgnoreByPortIndex.ContainsValue(true) &&
                !audioSignalChangeIgnoreByPortIndex.ContainsValue(true)
            )
            {
                // TrySetResult keeps later completions harmless once initial detection has already
                // been signalled.
                initialInputDetectionCompletionSource.TrySetResult(true);
            }
        }
        else
        {
            // Wait for the pipeline config to allow us to proceed.
            using (await pipelineChangeAsyncLock.LockAsync().ConfigureAwait(false))
            {
                // Runs under pipelineChangeAsyncLock so the rebuild cannot interleave with the IP
                // monitor or another pipeline application.
                if (isVideoSignal)
                {
                    // This must be deleted since in order for us to adapt to the detected video signal, the live pipeline must have it destroyed.
                    // Then create it once again with the detected signal parameters on the next pipeline application.
                    // At the end of the pipeline master configuration application process our fail safe streaming state is re-set.
                    var videoCaptureModule = currentFunctionalPipeline.Modules.FirstOrDefault(m => m is VideoCapture vc && vc.PortIndex == e.InputPortIndex) as VideoCapture;
                    // The preview capture is matched by port index, as the functional pipeline's.
                    var videoCaptureData = xmslPreviewData?.VideoCaptures.FirstOrDefault(d => d.Parameters.m_uiPortIndex == e.InputPortIndex);
                    if (videoCaptureModule != null)
                    {
                        foreach (var videoProcessorSourceModule in videoCaptureModule.Outs)
                        {
                            // Only processor sources that feed a downstream module can have a fail
                            // safe attached.
                            if (videoProcessorSourceModule is VideoProcessorSource vpsr && vpsr?.Out != null)
                            {
                                // The fail safe starts only for captures the user added, so the
                                // processor keeps drawing while the capture is torn down and
                                // rebuilt.
                                if (vpsr.Out is AVProcessor avp && videoCaptureModule.Settings.UserAction == UserAction.Start && xmslFailSafeByAVProcessorID.TryGetValue(avp.ModuleID, out var failSafeModule))
                                {
                                    // A failed start is only logged; the capture is still
                                    // destroyed below.
                                    var failSafeStartResult = Xmsl_StartSource(failSafeModule.Handle);
                                    if (failSafeStartResult == LowLevelReturnCode.OK)
                                    {
                                        var msg = $"Fail safe drawing module {failSafeModule.Handle} for AVProcessor #{avp.ModuleID} is started";
                                        Log.Info(msg);
                                    }
                                    else
                                    {
                                        var failSafeDrawingModuleStartError = $"Fail safe drawing module {failSafeModule.Handle} for AVProcessor #{avp.ModuleID} failed Start command with return code {failSafeStartResult}";
                                        Log.Error(failSafeDrawingModuleStartError);
                                    }
                                }
                            }
                        }

                        // Destroy the video signal capture module.
                        DestroyXMSLModule(videoCaptureModule);
                    }
                    else if (videoCaptureData is not null)
                    {
                        // With no functional capture module, the preview module is destroyed
                        // directly and the preview cache is told so it does not keep a stale
                        // handle.
                        Xmsl_DestroyModule(videoCaptureData.Handle);
                        LocalPreview_UpdateCacheWithModuleDestruction(videoCaptureData.Handle);
                    }
                }

                // When both flags are set, the audio branch runs after the video capture is
                // already destroyed.
                if (isAVSignal)
                {
                    #region Handle Audio Signal Change From Here
                    // If audio is not present and this input has audio capture module, destroy it because
                    // we don't need to work with the signal at the moment for the encoder.
                    var audioCaptureModule = currentFunctionalPipeline.Modules.FirstOrDefault(m => m is AudioCapture ac && ac.PortIndex == e.InputPortIndex);
                    // The preview audio capture is a single module, not one per port.
                    var audioCaptureData = xmslPreviewData?.AudioCapture;

                    // We don't destroy the audio capture module when
                    // 1. Audio signal is not detected, and
                    // 2. Existing audio capture module in xmslPreviewData has FailSafeSilenceEnabled as true
                    if (!isVideoSignal &&
                        !e.IsAudioSignalPresent &&
                        audioCaptureData is not null &&
                        audioCaptureData.Parameters.m_bEnableSilenceFailsafe)
                    {
                        // Returning here also skips the pipeline reapply at the end, so nothing is
                        // rebuilt for this event.
                        return;
                    }

                    // If the real time signal detection is not ignored and audio signal is present and
                    // we can extract the audio parameters in the currently instantiated audio capture
                    // module instance, compare the currently monitored audio parameters to the parameters
                    // cached in our audio capture module.
                    if (!isVideoSignal &&
                        e.IsAudioSignalPresent &&
                        audioCaptureModule is not null &&
                        xmslInstanceDataByModuleID.TryGetValue(audioCaptureModule.ModuleID, out var instanceData))
                    {
                        // Reads the parameters the live audio module is running with, to compare
                        // them with the detected ones.
                        var audioParameters = new Xmsl_AudioParameters();
                        var getAudioParamResult = Xmsl_GetAudioParameters(instanceData.Handle, ref audioParameters);
                        // Detected audio signal and the cached audio parameters are the same,
                        // so continue on monitoring the audio signal changes.
                        if ((getAudioParamResult == LowLevelReturnCode.OK) &&
                            (audioParameters.m_uiSampleRate == e.AudioParameters.SamplingRate &&
                             audioParameters.m_uiNbChannels == e.AudioParameters.ChannelCount &&
                             audioParameters.m_uiSampleSize == e.AudioParameters.SampleSize &&
                             audioParameters.m_bIsPcm == e.AudioParameters.IsPCM))
                        {
                            // Unchanged parameters mean no rebuild is needed, and the reapply at
                            // the end is skipped.
                            return;
                        }
                    }

                    // If we currently have an AudioCapture or a MicrophoneCapture module instantiated
                    // that has FailSafeAudioEnabled or FailSafeMicInput set to true, do not destroy it.
                    if (audioCaptureModule is not null)
                    {
                        // The modules were found with "is AudioCapture", so the MicrophoneCapture
                        // cast yields null unless that type derives from AudioCapture.
                        if (!((audioCaptureModule as AudioCapture)?.Settings?.FailSafeAudioEnabled == true ||
                            (audioCaptureModule as MicrophoneCapture)?.Settings?.FailSafeMicInput == true))
                        {
                            // A module keeping fail-safe audio stays alive through the reapply so
                            // output audio is not interrupted.
                            DestroyXMSLModule(audioCaptureModule);
                        }
                    }
                    else if (audioCaptureData is not null &&
                        audioCaptureData.Parameters.m_uiPortIndex == e.InputPortIndex)
                    {
                        // The preview capture is destroyed only when it belongs to the port that
                        // changed.
                        Xmsl_DestroyModule(audioCaptureData.Handle);
                        LocalPreview_UpdateCacheWithModuleDestruction(audioCaptureData.Handle);
                    }
                    #endregion
                }

                // Re-apply last pipeline that has completed application.
                // Only when there is nothing else needs to be ignored.
                if (pipelinePassedToApply != null)
                    ApplyChangesInternal(
                        pipelinePassedToApply,
                        localPreviewPassedToApply,
                        null, null, true,
                        isRecordingSupported,
                        disableRecording,
                        ethernetInterface1,
                        ethernetInterface2
                    );
            }
        }
    }
}
