/*
 * Builds stream descriptions for streamer modules and drives the local preview display and audio
 * monitor after a pipeline apply. GetStreamInformation chooses protocol, address and port from the
 * streamer's settings type, looks up the module's native instance data and connections, and walks
 * the module's inputs to gather HDCP capture entries. PerformLocalPreviewPostApplyProcessing
 * either tears down every preview object held in xmslPreviewData or builds them up in order:
 * window, compositor, drawings, video captures, then audio playback and capture. Each step checks
 * stored handles and flags, so a repeated apply only does the steps still missing, and the setting
 * is compared with localPreviewPassedToApply to detect changes. The audio helpers return
 * NoActionTaken when audio is disabled on the device and update the AudioCapture handle and flags
 * that the orchestrator checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SV2.Types;
using System.Runtime.InteropServices;
using System.Threading;
using static SV2.Device.Interface.NativeMethods;
using Utilities.Device.Core;
using SV2.Device.Remoting.Types.Core;
using SV2.Types.Decoder;
using SV2.Types.Decoder.Extensions;
using Pipeline = SV2.Types.Pipeline;
using static SV2.Device.Interface.LowLevelFrontEnd;

namespace SV2.Device.Interface
{
    internal partial class PipelineController
    {
        /// <summary>
        /// Returns null for any module that is not a streamer. Throws for a streamer whose settings
        /// type matches none of the branches, or whose module ID has no native instance data.
        /// Otherwise it returns the URI, the NetChannelPort from that instance data, the HDCP flag
        /// and capture list, and a low-latency flag.
        /// </summary>
        internal StreamPrivateInformation? GetStreamInformation(IModule module)
        {
            // Uses the first address that is not null or empty: IPv4 first, then IPv6, then the
            // unit's own address on the chosen interface. For example, with both configured
            // addresses empty, the stream is reported on the unit's own address.
            string GetSourceAddress(string ipv4, string ipv6, NetworkInterfaceId networkInterface, bool isIPV6)
            {
                var sourceAddress = ipv4;
                if (string.IsNullOrEmpty(sourceAddress))
                {
                    sourceAddress = ipv6;
                }
                if (string.IsNullOrEmpty(sourceAddress))
                {
                    sourceAddress = this.unitIPAddress.GetUnitAddress(networkInterface, isIPV6);
                }
                return sourceAddress;
            }

            // Low latency is reported only when three things hold. The streamer's single input is
            // an Encoder. The connection whose destination is this streamer's native handle is
            // marked OptimalEncoderPipeline. The encoder's rate control is VQBR or FixedBitrate.
            if (SV2.Types.Pipeline.IsAStreamerModule(module))
            {
                StreamingProtocol streamingProtocol;
                string address;
                var port = 0;
                Uri? fullUri = null;
                bool isLowLatencyData = false;
                if (module is IInModule encoderModule)
                {
                    if (encoderModule.In is Encoder encoder)
                    {
                        bool usesOptimalPipeline = false;
                        if (xmslInstanceDataByModuleID.TryGetValue(encoderModule.ModuleID, out var streamerData))
                        {
                            // If no connection targets the streamer's handle, FirstOrDefault gives
                            // null and the flag stays false.
                            usesOptimalPipeline = xmslConnections.Where(c => c.DestinationHandle == streamerData.Handle).FirstOrDefault()?.OptimalEncoderPipeline ?? false;
                        }
                        if (usesOptimalPipeline)
                        {
                            // Any rate control mode other than the two cases below leaves
                            // isLowLatencyData false.
                            var videoMode = encoder.Settings.Video.RateControl.Mode;
                            switch (videoMode)
                            {
                                case VideoEncodingMode.VQBR:
                                case VideoEncodingMode.FixedBitrate:
                                    isLowLatencyData = true;
                                    break;
                            }
                        }
                    }
                }


                // MPEG2TS and RTP pick the multicast or unicast address pair from RoutingScheme.
                // SRT uses only the unicast pair. RTMP, RTSP and HLS always report the unit's own
                // interface address and ignore any configured destination.
                if (module is Streamer<MPEG2TSSettings> mpegTsModule)
                {
                    streamingProtocol = StreamingProtocol.MPEG2TS;
                    if (mpegTsModule.Settings.RoutingScheme == RoutingScheme.Multicast)
                    {
                        address = GetSourceAddress(mpegTsModule.Settings.MulticastAddress, mpegTsModule.Settings.IPv6MulticastAddress, mpegTsModule.Settings.NetworkInterface, mpegTsModule.Settings.IsNetworkInterfaceIPv6);
                    }
                    else
                    {
                        address = GetSourceAddress(mpegTsModule.Settings.UnicastAddress, mpegTsModule.Settings.IPv6UnicastAddress, mpegTsModule.Settings.NetworkInterface, mpegTsModule.Settings.IsNetworkInterfaceIPv6);
                    }
                    // BasePort is used for every protocol except RTSP, which takes RTSPPort.
                    port = mpegTsModule.Settings.BasePort;
                }
                else if (module is Streamer<SRTSettings> srtModule)
                {
                    streamingProtocol = StreamingProtocol.SRT;
                    address = GetSourceAddress(srtModule.Settings.UnicastAddress, srtModule.Settings.IPv6UnicastAddress, srtModule.Settings.NetworkInterface, srtModule.Settings.IsNetworkInterfaceIPv6);
                    port = srtModule.Settings.BasePort;
                }
                else if (module is Streamer<RTMPSettings> rtmpModule)
                {
                    streamingProtocol = StreamingProtocol.RTMP;
                    address = this.unitIPAddress.GetUnitAddress(rtmpModule.Settings.NetworkInterface, rtmpModule.Settings.IsNetworkInterfaceIPv6);
                    port = rtmpModule.Settings.BasePort;
                }
                else if (module is Streamer<RTPSettings> rtpModule)
                {
                    streamingProtocol = StreamingProtocol.RTP;

                    if (rtpModule.Settings.RoutingScheme == RoutingScheme.Multicast)
                    {
                        address = GetSourceAddress(rtpModule.Settings.MulticastAddress, rtpModule.Settings.IPv6MulticastAddress, rtpModule.Settings.NetworkInterface, rtpModule.Settings.IsNetworkInterfaceIPv6);
                    }
                    else
                    {
                        address = GetSourceAddress(rtpModule.Settings.UnicastAddress, rtpModule.Settings.IPv6UnicastAddress, rtpModule.Settings.NetworkInterface, rtpModule.Settings.IsNetworkInterfaceIPv6);
                    }
                    port = rtpModule.Settings.BasePort;
                }
                else if (module is Streamer<RTSPSettings> rtspModule)
                {
                    streamingProtocol = StreamingProtocol.RTSP;
                    address = this.unitIPAddress.GetUnitAddress(rtspModule.Settings.NetworkInterface, rtspModule.Settings.IsNetworkInterfaceIPv6);
                    port = rtspModule.Settings.RTSPPort;
                    // RTSP is the only protocol whose URI carries a path. Setting fullUri here
                    // skips the generic builder further down.
                    fullUri = new UriBuilder
                    {
                        Scheme = "rtsp",
                        Host = address,
                        Port = port,
                        Path = rtspModule.Settings.PathSuffix
                    }.Uri;
                }
                else if (module is Streamer<HLSSettings> hlsModule)
                {
                    streamingProtocol = StreamingProtocol.HLS;
                    address = this.unitIPAddress.GetUnitAddress(hlsModule.Settings.NetworkInterface, hlsModule.Settings.IsNetworkInterfaceIPv6);
                    port = hlsModule.Settings.BasePort;
                }
                else
                {
                    throw new Exception("Unsupported stream protocol.");
                }

                // This lookup runs after the protocol is resolved, so an unsupported streamer type
                // throws its own error before a missing-data error can be raised.
                if (!xmslInstanceDataByModuleID.TryGetValue(module.ModuleID, out var moduleData))
                {
                    throw new Exception($"Cannot find module data {module.ModuleID}.");
                }

                if (fullUri == null)
                {
                    // Every protocol except RTSP gets a URI with only scheme, host and port, where
                    // the scheme comes from the protocol's ToScheme extension.
                    var scheme = streamingProtocol.ToScheme();
                    fullUri = new UriBuilder
                    {
                        Scheme = scheme,
                        Host = address,
                        Port = port,
                    }.Uri;
                }

                // An empty HDCP list is turned into null. Callers then see null both when HDCP is
                // off and when no video capture feeds this module.
                var hdcpInfoArray = EnumerateHDCPInformationForModule(module).ToArray();
                if (hdcpInfoArray == null || hdcpInfoArray.Count() == 0)
                {
                    hdcpInfoArray = null;
                }
                
                return new StreamPrivateInformation
                {
                    Uri = fullUri,
                    NetChannelPort = moduleData.NetChannelPort,
                    IsHDCP = IsHDCPEnabled,
                    HDCPInformationList = hdcpInfoArray,
                    IsLowLatency = isLowLatencyData,
                };
            }
            return null;
        }

        /// <summary>
        /// Walks the module's input tree depth first and yields one entry per VideoCapture reached,
        /// each with its module ID and port index. It yields nothing while IsHDCPEnabled is false.
        /// IsHDCPEnabled is checked again at each level of recursion.
        /// </summary>
        private IEnumerable<PrivateHDCPInformation> EnumerateHDCPInformationForModule(IModule module)
        {
            if (IsHDCPEnabled)
            {
                if (module is VideoCapture videoCaptureModule)
                {
                    yield return new PrivateHDCPInformation
                    {
                        ModuleId = module.ModuleID,
                        PortIndex = videoCaptureModule.PortIndex
                    };
                }

                // A module that implements both IInModule and IInModules has both its single input
                // and all of its Ins visited. Entries are not deduplicated, so a capture reached
                // through two inputs appears twice.
                if (module is IInModule singleInModule)
                {
                    var inCaptures = EnumerateHDCPInformationForModule(singleInModule.In);
                    foreach (var capture in inCaptures)
                    {
                        yield return capture;
                    }
                }

                if (module is IInModules aggregateInModule)
                {
                    foreach (var inModule in aggregateInModule.Ins)
                    {
                        var inCaptures = EnumerateHDCPInformationForModule(inModule);
                        foreach (var capture in inCaptures)
                        {
                            yield return capture;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Tears everything down when the preview is disabled or no DisplayPort is plugged.
        /// Otherwise it creates or reuses each native preview object. Success is returned only when
        /// every collected result is a success; otherwise all the collected results are returned
        /// together. Results of some destroy and release calls are not collected, so their failures
        /// do not affect the outcome.
        /// </summary>
        private AggregateResult PerformLocalPreviewPostApplyProcessing(EncoderLocalPreview localPreview, Pipeline pipeline)
        {
            var overallResults = new List<Result>();

            // A null setting is reported as NoActionTaken rather than treated as a request to disable
            // the preview, so nothing is torn down.
            if (localPreview == null)
            {
                return new AggregateResult(ResultValue.NoActionTaken, "PerformLocalPreviewPostApplyProcessing", "Encoder local preview setting is null. Legacy caller - nothing to do");
            }

            // Teardown order is video captures, audio capture, drawing modules, compositor,
            // window, then audio playback. The drawing modules are destroyed with an empty size
            // and the last argument set to true.
            if (!localPreview.IsEnabled || !isDisplayPortPlugged)
            {
                foreach (var xmslVideoCapture in xmslPreviewData.VideoCaptures)
                {
                    overallResults.Add(LocalPreview_ReleaseVideoCapture(xmslVideoCapture));
                }
                overallResults.Add(LocalPreview_ReleaseAudioCapture());
                overallResults.Add(LocalPreview_DestroyDrawingModules(new NativeMethods.Xmsl_Size(), localPreview, true));
                overallResults.Add(LocalPreview_DestroyCompositor());
                overallResults.Add(LocalPreview_DestroyXWindow());
                overallResults.Add(LocalPreview_DestroyAudioPlayback());
            }
            else
            {
                // If it was enabled before and the preview mode got toggled, refresh the preview setting to the new incremented one.
                if (localPreviewPassedToApply?.IsEnabled == true && localPreview.UserAction != localPreviewPassedToApply.UserAction)
                {
                    // The toggle is detected by a change of UserAction compared with
                    // localPreviewPassedToApply, not by a change of PreviewMode. The new mode is
                    // written back into localPreview, so every later step in this method,
                    // including the release check below, sees it.
                    var nextMode = (int)localPreview.PreviewMode + 1;
                    if (nextMode == 2 && xmslPreviewData.VideoCaptures.Length <= 2)
                    {
                        nextMode = (int)EncoderLocalPreview.Mode.Tile;
                    }
                    // Preview modes advance by one and wrap after the last one (Cycle), back to
                    // HDMI1. Mode 2 (HDMI3) is skipped in favour of Tile when two or fewer video
                    // captures exist.
                    localPreview.PreviewMode = (EncoderLocalPreview.Mode)(nextMode % ((int)EncoderLocalPreview.Mode.Cycle + 1));
                }

                var xwindowScreenSize = new NativeMethods.Xmsl_Size();
                // If the native screen-size query fails, the preview falls back to a 1920 by 1080
                // layout.
                if (NativeMethods.Xmsl_GetXWindowScreenSize(0, 0, out xwindowScreenSize) != LowLevelReturnCode.Success)
                {

                    xwindowScreenSize.m_uiWidth = 1920;
                    xwindowScreenSize.m_uiHeight = 1080;
                }

                // An existing window or compositor whose size no longer matches the screen is
                // destroyed, and the create check that follows runs only if the handle is then 0.
                // The destroy result is not added to overallResults.
                if (this.xmslPreviewData.XWindow.Handle != 0 && this.xmslPreviewData.XWindow.Parameters.m_oWindowRect.m_oSize != xwindowScreenSize)
                {
                    LocalPreview_DestroyXWindow();
                }
                if (this.xmslPreviewData.XWindow.Handle == 0)
                {
                    overallResults.Add(LocalPreview_CreateXWindow(ref xwindowScreenSize));
                }
                if (this.xmslPreviewData.Compositor.Handle != 0 && this.xmslPreviewData.Compositor.Parameters.m_oFrameSize != xwindowScreenSize)
                {
                    LocalPreview_DestroyCompositor();
                }
                if (this.xmslPreviewData.Compositor.Handle == 0)
                {
                    overallResults.Add(LocalPreview_CreateCompositor(ref xwindowScreenSize));
                }

                // Drawing modules are rebuilt on every enabled apply: any existing set is
                // destroyed, then a new set is created for the current screen size and setting.
                if (this.xmslPreviewData.BackgroundDrawing.Handle != 0)
                {
                    LocalPreview_DestroyDrawingModules(xwindowScreenSize, localPreview, false);
                }
                overallResults.AddRange(LocalPreview_CreateDrawingModules(ref xwindowScreenSize, localPreview).Results);

                // The overlay is updated after the drawing modules are recreated and before they
                // are connected; its result is not collected.
                LocalPreview_UpdateOverlay(pipeline, localPreview);

                // Drawings are connected only when both the background drawing and the compositor
                // exist, so a failed creation above skips this step instead of passing a zero
                // handle.
                if (this.xmslPreviewData.BackgroundDrawing.Handle != 0 && this.xmslPreviewData.Compositor.Handle != 0)
                {
                    overallResults.AddRange(LocalPreview_ConnectDrawingsToCompositor(localPreview).Results);
                }


                // The IsConnectedToXWindow flag keeps the compositor from being connected to the
                // window a second time on later applies.
                if (!this.xmslPreviewData.Compositor.IsConnectedToXWindow && this.xmslPreviewData.Compositor.Handle != 0 && this.xmslPreviewData.XWindow.Handle != 0)
                {
                    overallResults.Add(LocalPreview_ConnectCompositorToXWindow());
                }


                // Cycle mode, or any mode change while the preview was already enabled, releases
                // every video capture. The loop below then recreates, reconnects and restarts them
                // from scratch against the new layout.
                if (localPreview.PreviewMode == EncoderLocalPreview.Mode.Cycle || localPreviewPassedToApply?.IsEnabled == true && localPreview.PreviewMode != localPreviewPassedToApply.PreviewMode)
                {
                    foreach (var xmslVideoCapture in xmslPreviewData.VideoCaptures)
                    {
                        overallResults.Add(LocalPreview_ReleaseVideoCapture(xmslVideoCapture));
                    }
                }


                // Only ports present in drawLocationsByInputPortIndex are handled. Each key is
                // used as an index into VideoCaptures, so a key beyond that array's length throws.
                // For each port, the capture is created, then connected, then started, and the
                // state flags skip steps already done.
                foreach (var drawLocation in this.drawLocationsByInputPortIndex)
                {
                    var videoPortIndex = drawLocation.Key;
                    var captureData = xmslPreviewData.VideoCaptures[videoPortIndex];

                    if (captureData.Handle == 0)
                    {
                        // The pipeline module passed in is the VideoCapture on the same port, or
                        // null when the pipeline has none there.
                        overallResults.Add(LocalPreview_CreateVideoCaptureIfNeeded(
                            captureData,
                            pipeline.Modules.FirstOrDefault(m => m is VideoCapture && ((VideoCapture)m).PortIndex == videoPortIndex) as VideoCapture));
                    }

                    if (captureData.Handle != 0 && !captureData.IsConnectedToCompositor)
                    {
                        overallResults.Add(LocalPreview_ConnectVideoCaptureToCompositor(captureData));
                    }
                    if (captureData.Handle != 0 && !captureData.IsStarted)
                    {
                        // The pipeline module is found again from the native handle, so the start
                        // step can read that capture module's settings.
                        var videoCaptureModule = this.GetPipelineModuleFromXmslHandle(captureData.Handle, pipeline) as VideoCapture;
                        overallResults.Add(LocalPreview_StartVideoCapture(captureData, videoCaptureModule));
                    }
                }


                // When device audio is disabled, the audio preview objects are left exactly as
                // they are, whatever IncludeAudio says.
                if (isAudioEnabledOnDevice)
                {
                    if (localPreview.IncludeAudio)
                    {

                        if (xmslPreviewData.AudioCapture.Handle != 0)
                        {
                            // A capture is released only when audio was already included and its
                            // input port changed. The handle check below then leads to a new
                            // capture on the new port.
                            if (localPreviewPassedToApply?.IncludeAudio == true && localPreviewPassedToApply.AudioInputPortIndex != localPreview.AudioInputPortIndex)
                            {
                                LocalPreview_ReleaseAudioCapture();
                            }
                        }

                        if (this.xmslPreviewData.AudioPlayback.Handle == 0)
                        {
                            overallResults.Add(LocalPreview_CreateAudioPlayback());
                        }
                        if (this.xmslPreviewData.AudioCapture.Handle == 0)
                        {
                            // The reused capture is the pipeline's audio capture module on the
                            // requested port. If there is none, null is passed and a capture
                            // dedicated to the preview is created.
                            overallResults.Add(LocalPreview_CreateAudioCaptureIfNeeded(localPreview, pipeline.Modules.FirstOrDefault(m => SV2.Types.Pipeline.IsAnAudioCaptureModule(m) && SV2.Types.Pipeline.GetCapturePortIndex(m) == localPreview.AudioInputPortIndex)));
                        }
                        if (this.xmslPreviewData.AudioCapture.Handle != 0 && !this.xmslPreviewData.AudioCapture.IsConnectedToPlayback)
                        {
                            overallResults.Add(LocalPreview_ConnectAudioCaptureToAudioPlayback());
                        }
                        if (this.xmslPreviewData.AudioCapture.Handle != 0 && !this.xmslPreviewData.AudioCapture.IsStarted)
                        {
                            var m = this.GetPipelineModuleFromXmslHandle(this.xmslPreviewData.AudioCapture.Handle, pipeline);
                            overallResults.Add(LocalPreview_StartAudioCapture(m));
                        }

                    }
                    else
                    {
                        // Audio objects are released only when the stored setting had audio
                        // included. If it did not, nothing was set up and nothing is done.
                        if (localPreviewPassedToApply?.IncludeAudio == true)
                        {
                            overallResults.Add(LocalPreview_ReleaseAudioCapture());
                            overallResults.Add(LocalPreview_DestroyAudioPlayback());
                        }
                    }
                }

            }


            if (AggregateResult.AreAllSuccess(overallResults))
            {
                return new AggregateResult(ResultValue.Success, "PerformLocalPreviewPostApplyProcessing");
            }
            return new AggregateResult(overallResults);
        }

        /// <summary>
        /// Starts the native audio source only when the matching pipeline module's UserAction is
        /// Start. With a null module the action stays at its Start default, so a capture created
        /// only for the preview is still started.
        /// </summary>
        private Result LocalPreview_StartAudioCapture(IModule? audioCaptureModule)
        {
            if (!isAudioEnabledOnDevice)
            {
                return new Result(ResultValue.NoActionTaken, "LocalPreview_StartAudioCapture", "Audio is disabled across device");
            }

            Result result;

            UserAction action = UserAction.Start;
            if (audioCaptureModule != null)
            {
                var audioCapture = audioCaptureModule as AudioCapture;
                var analogCapture = audioCaptureModule as AnalogAudioCapture;
                var microphoneCapture = audioCaptureModule as MicrophoneCapture;
                // The first cast that succeeds supplies UserAction. A module of any other type
                // yields Stop, and the capture is then left unstarted.
                action = audioCapture?.Settings.UserAction ?? analogCapture?.Settings.UserAction ?? microphoneCapture?.Settings.UserAction ?? UserAction.Stop;
            }
            else
            {
                var message = $"Audio Capture Module is null - not started for Local Preview";
                Log.Info(message);
            }



            // The native source is only started when the user has the capture set to Start.
            // Otherwise NoActionTaken is returned and IsStarted stays false, so the next apply tries
            // again.
            if (action == UserAction.Start)
            {
                // IsStarted is set only on success. A failed start leaves it false, so the
                // orchestrator calls this again on the next apply.
                var lowLevelResult = (LowLevelReturnCode)NativeMethods.Xmsl_StartSource(xmslPreviewData.AudioCapture.Handle);
                string? statusMessage;
                if (lowLevelResult == LowLevelReturnCode.Success)
                {
                    xmslPreviewData.AudioCapture.IsStarted = true;
                    statusMessage = $"Xmsl_StartSource of AudioCapture {xmslPreviewData.AudioCapture.Handle} on input port {xmslPreviewData.AudioCapture.Parameters.m_uiPortIndex} succeeded";
                    Log.Debug(statusMessage);
                }
                else
                {
                    statusMessage = $"Xmsl_StartSource of AudioCapture {xmslPreviewData.AudioCapture.Handle} on input port {xmslPreviewData.AudioCapture.Parameters.m_uiPortIndex} failed with return code {lowLevelResult}";
                    Log.Error(statusMessage);
                }
                result = new LowLevelResult(lowLevelResult, "LocalPreview_StartAudioCapture", statusMessage);
            }
            else
            {
                var message = $"User set audio capture {xmslPreviewData.AudioCapture.Handle} on input port {xmslPreviewData.AudioCapture.Parameters.m_uiPortIndex} to Stop - not started for Local Preview";
                Log.Info(message);
                result = new Result(ResultValue.NoActionTaken, "LocalPreview_StartAudioCapture", message);
            }
            return result;
        }

        /// <summary>
        /// Connects the preview audio capture to the audio playback module and sets
        /// IsConnectedToPlayback on success, which keeps the orchestrator from connecting them
        /// again. A failure leaves the flag false so the connection is retried.
        /// </summary>
        private Result LocalPreview_ConnectAudioCaptureToAudioPlayback()
        {
            if (!isAudioEnabledOnDevice)
            {
                return new Result(ResultValue.NoActionTaken, "LocalPreview_ConnectAudioCaptureToAudioPlayback", "Audio is disabled across device");
            }

            var linkParams = new NativeMethods.Xmsl_ModLinkAudioParam();
            linkParams.m_oHdr.m_eType = NativeMethods.Xmsl_MediaType.XmslMediaType_Audio;
            // Only the sync group id is marked active in m_uiActiveParams; the other link fields
            // keep their default values.
            linkParams.m_uiActiveParams = NativeMethods.ModLinkAudioActiveParams.m_bSyncGroupId;
            linkParams.m_uiSyncGroupId = 42;
            var lowLevelResult = (LowLevelReturnCode)NativeMethods.Xmsl_ConnectModule(xmslPreviewData.AudioCapture.Handle, xmslPreviewData.AudioPlayback.Handle, 0, ref linkParams, IntPtr.Zero);
            string? statusMessage;
            if (lowLevelResult == LowLevelReturnCode.Success)
            {
                xmslPreviewData.AudioCapture.IsConnectedToPlayback = true;
                statusMessage = $"Xmsl_ConnectModule of audio capture {xmslPreviewData.AudioCapture.Handle} on input port {xmslPreviewData.AudioCapture.Parameters.m_uiPortIndex} to audio playback {xmslPreviewData.AudioPlayback.Handle} succeeded";
                Log.Debug(statusMessage);
            }
            else
            {
                statusMessage = $"Xmsl_ConnectModule of audio capture {xmslPreviewData.AudioCapture.Handle} on input port {xmslPreviewData.AudioCapture.Parameters.m_uiPortIndex} to audio playback module {xmslPreviewData.AudioPlayback.Handle} failed with return code {lowLevelResult}";
                Log.Error(statusMessage);
            }

            return new LowLevelResult(lowLevelResult, "LocalPreview_ConnectAudioCaptureToAudioPlayback", statusMessage);
        }

        /// <summary>
        /// Reuses the native handle of the pipeline's own audio capture when that module has
        /// instance data. Otherwise it creates a capture just for the preview, with the requested
        /// port, the front end's preferred analog format and the silence failsafe turned on. On any
        /// creation failure the handle and flags are reset, so the next apply retries.
        /// </summary>
        private Result LocalPreview_CreateAudioCaptureIfNeeded(EncoderLocalPreview localPreview, IModule? audioCapturePipelineModule)
        {
            if (!isAudioEnabledOnDevice)
            {
                return new Result(ResultValue.NoActionTaken, "LocalPreview_CreateAudioCaptureIfNeeded", "Audio is disabled across device");
            }

            // PIPELINE_ERROR is the initial value and is replaced on every path that does anything. It
            // only survives if audioCapturePipelineModule is set but has no native instance data
            // and no new module is created, which cannot happen because that case falls through to
            // creation.
            var result = new Result(ResultValue.PIPELINE_ERROR, "LocalPreview_CreateAudioCaptureIfNeeded");


            bool usingExistingAudioCapture = false;
            if (audioCapturePipelineModule != null)
            {
                // Reuse copies only the handle and port index. IsStarted and IsConnectedToPlayback
                // keep their earlier values, so the orchestrator may still connect and start the
                // shared capture.
                if (this.xmslInstanceDataByModuleID.TryGetValue(audioCapturePipelineModule.ModuleID, out XmslModuleData moduleData))
                {
                    this.xmslPreviewData.AudioCapture.Handle = moduleData.Handle;
                    this.xmslPreviewData.AudioCapture.Parameters.m_uiPortIndex = (uint)SV2.Types.Pipeline.GetCapturePortIndex(audioCapturePipelineModule);
                    usingExistingAudioCapture = true;
                    result = new Result(ResultValue.NoActionTaken, "LocalPreview_CreateAudioCaptureIfNeeded", "Local preview uses existing audio capture on port " + localPreview.AudioInputPortIndex);
                }
            }

            if (!usingExistingAudioCapture)
            {
                // BufferNull is only an initial value: every branch below assigns lowLevelResult
                // before it is read.
                var lowLevelResult = LowLevelReturnCode.BufferNull;

                this.xmslPreviewData.AudioCapture.Parameters = new Xmsl_AudioCaptureParam
                {
                    m_uiPortIndex = (uint)localPreview.AudioInputPortIndex,
                    m_eFormat = this.lowLevelFrontEnd.PreferredAnalogInputCaptureFormat,
                    m_bEnableSilenceFailsafe = true
                };

                this.xmslPreviewData.AudioCapture.Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Src_AudioCapture;

                // Microphone and analog ports are created without any signal check. Any other port
                // needs stored input signal info whose audio parameters pass
                // IsAudioSignalCompatible.
                if (this.lowLevelFrontEnd.MicrophoneInputPortIndex == localPreview.AudioInputPortIndex || this.lowLevelFrontEnd.AnalogAudioInputPortIndices.Contains(localPreview.AudioInputPortIndex))
                {
                    lowLevelResult = (LowLevelReturnCode)NativeMethods.Xmsl_CreateModule(lowLevelFrontEnd.SessionHandle, ref xmslPreviewData.AudioCapture.Parameters, out xmslPreviewData.AudioCapture.Handle);
                }
                else
                {
                    bool hasInputSignalInfo = false;
                    bool hasAudioInfo = false;
                    // The signal info is read under inputSignalInfoAsyncLock, but the native
                    // module is created after the lock is released, using only the two flags
                    // copied out.
                    using (this.inputSignalInfoAsyncLock.Lock())
                    {

                        InputSignalInfo inputSignalInfo = null;
                        if (inputSignalInfoByPortIndex.TryGetValue(localPreview.AudioInputPortIndex, out inputSignalInfo))
                        {
                            // Signal info with null AudioParameters counts as no audio, and the
                            // compatibility check is skipped.
                            hasInputSignalInfo = inputSignalInfo.AudioParameters != null;
                            if (hasInputSignalInfo)
                            {
                                hasAudioInfo = IsAudioSignalCompatible(localPreview.AudioInputPortIndex, inputSignalInfo.AudioParameters);
                            }
                        }
                    }

                    if (hasInputSignalInfo && hasAudioInfo)
                    {
                        lowLevelResult = (LowLevelReturnCode)NativeMethods.Xmsl_CreateModule(lowLevelFrontEnd.SessionHandle, ref xmslPreviewData.AudioCapture.Parameters, out xmslPreviewData.AudioCapture.Handle);
                    }
                    else
                    {
                        // A missing or incompatible signal is marked ParameterInvalid, so it is
                        // reported below as WarningNotApplied rather than as an error.
                        lowLevelResult = LowLevelReturnCode.ParameterInvalid;
                    }
                }

                string statusMessage;
                if (lowLevelResult == LowLevelReturnCode.Success)
                {
                    // A new capture starts out not started so the orchestrator's start step runs.
                    // IsConnectedToPlayback is not reset here.
                    xmslPreviewData.AudioCapture.IsStarted = false;
                    statusMessage = $"Xmsl_CreateModule of AudioCapture {xmslPreviewData.AudioCapture.Handle} on port {xmslPreviewData.AudioCapture.Parameters.m_uiPortIndex} succeeded";
                    Log.Debug(statusMessage);
                    result = new LowLevelResult(lowLevelResult, "LocalPreview_CreateAudioCaptureIfNeeded", statusMessage);
                }
                else if (lowLevelResult == LowLevelReturnCode.ParameterInvalid)
                {
                    // Resetting the handle to 0 and clearing both flags makes the next apply try
                    // creation again from scratch.
                    xmslPreviewData.AudioCapture.Handle = 0;
                    xmslPreviewData.AudioCapture.IsConnectedToPlayback = false;
                    xmslPreviewData.AudioCapture.IsStarted = false;
                    statusMessage = $"Xmsl_CreateModule of AudioCapture on input port {xmslPreviewData.AudioCapture.Parameters.m_uiPortIndex} failed with {lowLevelResult} - nothing to do";
                    Log.Info(statusMessage);
                    result = new Result(ResultValue.WarningNotApplied, "LocalPreview_CreateAudioCaptureIfNeeded", statusMessage);
                }
                else
                {
                    xmslPreviewData.AudioCapture.Handle = 0;
                    xmslPreviewData.AudioCapture.IsConnectedToPlayback = false;
                    xmslPreviewData.AudioCapture.IsStarted = false;
                    statusMessage = $"Xmsl_CreateModule of AudioCapture for input port {xmslPreviewData.AudioCapture.Parameters.m_uiPortIndex} failed with return code {lowLevelResult}";
                    Log.Error(statusMessage);
                    result = new LowLevelResult(lowLevelResult, "LocalPreview_CreateAudioCaptureIfNeeded", statusMessage);
                }
            }
            return result;
        }
    }
}
