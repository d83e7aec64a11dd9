/*
 * Handles a return-code notification from a native XMSL module. It maps the native handle to a
 * module ID through xmslInstanceDataByModuleID, then finds that module in
 * currentFunctionalPipeline. For a streamer or recorder it raises a stopped-state event, destroys
 * that module alone and reapplies the pipeline last passed to apply. Any other module gets
 * DestroyXMSLModule followed by the same reapply; capture modules first have their local-preview
 * chain torn down. The whole handler runs under pipelineChangeAsyncLock, so it is serialized with
 * other pipeline changes.
 */
using SV2.Device.Remoting.Types.Core;
using SV2.Types;
using Encoder = SV2.Types.Encoder;
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Utilities.Device.Core;
using Nito.AsyncEx;

namespace SV2.Device.Interface
{
    internal partial class PipelineController
    {
        #region XMSL Callbacks Implementation
        private async void OnXMSLModuleReturnCodeEvtProc(object sender, XMSLModuleReturnCodeEventArgs e)
        {
            // The lock is held through the teardown and ApplyChangesInternal. Nito's AsyncLock is
            // not reentrant, so nothing called from here may try to take it again.
            using (await pipelineChangeAsyncLock.LockAsync().ConfigureAwait(false))
            {
                // This is a linear scan by native handle. When nothing matches, FirstOrDefault
                // returns a default KeyValuePair whose Key is Guid.Empty, which the next check
                // relies on.
                var entry = xmslInstanceDataByModuleID.FirstOrDefault(m => m.Value.Handle == e.ModuleHandle);
                if (entry.Key != Guid.Empty)
                {
                    // The ID can be known to the instance data yet absent from the current
                    // pipeline. In that case the handler does nothing.
                    var module = currentFunctionalPipeline.Modules.FirstOrDefault(m => m.ModuleID.Equals(entry.Key));
                    if (module != null)
                    {
                        // Only the streamer and recorder branches clear this flag. Captures and
                        // every other module type fall through to the full DestroyXMSLModule path
                        // below.
                        bool destroyAndReplaceWholePipeline = true;
                        if (StreamerHelper.IsAStreamerModule(module))
                        {
                            string friendlyName = string.Empty;
                            // friendlyName stays empty when the module has no base streaming
                            // settings.
                            var settingsBase = StreamingProtocolSettingsBase.GetStreamBaseSettings(module);
                            if (settingsBase != null)
                                friendlyName = settingsBase.FriendlyName;

                            PixelFormat pixelFormat;
                            Size currentSize;
                            FrameRate currentFrameRate;
                            bool isBeingRecorded = false;
                            AACProfile aacProfile = AACProfile.Unknown;
                            StreamingProtocol protocol = StreamingProtocol.RTSP;
                            bool hasCredentials = false;
                            bool isAddressUnavailable = true;

                            // Encoder-side stream properties are read through the module's
                            // IInModule view. The audio info comes from its input cast to Encoder.
                            GetStreamSettingsFromEncoderAndUp(module as IInModule, out pixelFormat, out currentSize, out currentFrameRate);
                            GetAudioEncodingInfo((module as IInModule).In as Encoder, out isBeingRecorded, out aacProfile);

                            {
                                // protocol starts as RTSP and hasCredentials as false. RTP,
                                // MPEG2TS and HLS set only the protocol, so they always report no
                                // credentials.
                                if (module is Streamer<RTSPSettings>)
                                {
                                    protocol = StreamingProtocol.RTSP;
                                    Streamer<RTSPSettings> streamer = module as Streamer<RTSPSettings>;
                                    // RTSP credentials are looked up by the path suffix.
                                    hasCredentials = streamCredentials.RetrieveCredentials(streamer.Settings.PathSuffix) != null;
                                }
                                else if (module is Streamer<RTPSettings>)
                                {
                                    protocol = StreamingProtocol.RTP;
                                }
                                else if (module is Streamer<RTMPSettings>)
                                {
                                    protocol = StreamingProtocol.RTMP;
                                    Streamer<RTMPSettings> streamer = module as Streamer<RTMPSettings>;
                                    // RTMP credentials are looked up by the push location.
                                    hasCredentials = streamCredentials.RetrieveCredentials(streamer.Settings.PushLocation) != null;
                                }
                                else if (module is Streamer<MPEG2TSSettings>)
                                {
                                    protocol = StreamingProtocol.MPEG2TS;
                                }
                                else if (module is Streamer<SRTSettings>)
                                {
                                    protocol = StreamingProtocol.SRT;
                                    Streamer<SRTSettings> streamer = module as Streamer<SRTSettings>;
                                    // SRT credentials are keyed by the base port as text, so port
                                    // 9000 is looked up as "9000".
                                    hasCredentials = streamCredentials.RetrieveCredentials(streamer.Settings.BasePort.ToString()) != null;
                                }
                                else if (module is Streamer<HLSSettings>)
                                {
                                    protocol = StreamingProtocol.HLS;
                                }

                                // This always overwrites the initial true before the event is
                                // raised.
                                isAddressUnavailable = IsStreamSourceAddressUnavailable(module);

                                // The false argument reports the server as stopped. The frame size
                                // comes from the native instance data and is deep-cloned, so
                                // subscribers don't share it. It is null when there is no instance
                                // data or no frame size.
                                NetServerStateChanged?.Invoke(this, new StreamerEventArgs(module.ModuleID, false, String.Empty, protocol, String.Empty, friendlyName, entry.Value?.FrameSize?.DeepClone() as Size, currentFrameRate, pixelFormat, isBeingRecorded, aacProfile, hasCredentials, isAddressUnavailable));

                                DestroyModule(module);
                                // The pipeline is rebuilt from the last arguments passed to apply,
                                // with no remote changes.
                                ApplyChangesInternal(pipelinePassedToApply, localPreviewPassedToApply, null, null, localChanges: true,
                                    isRecordingSupported, disableRecording, ethernetInterface1, ethernetInterface2);
                                destroyAndReplaceWholePipeline = false;
                            }
                        }
                        else if (module is Recorder)
                        {
                            // A stopped event is raised that still carries whether recording is
                            // scheduled, so subscribers can tell the two cases apart.
                            RecorderStateChanged?.Invoke(this, new RecorderEventArgs(module.ModuleID, false, (module as Recorder).Settings.IsRecordingScheduled, null));

                            DestroyModule(module);
                            ApplyChangesInternal(pipelinePassedToApply, localPreviewPassedToApply, null, null, localChanges: true,
                                isRecordingSupported, disableRecording, ethernetInterface1, ethernetInterface2);
                            destroyAndReplaceWholePipeline = false;
                        }
                        else if (module is VideoCapture)
                        {
                            // The preview chain is matched by capture port index. If none is
                            // found, only the generic teardown below runs.
                            var vcPreviewChainInfo = xmslPreviewData?.VideoCaptures?.FirstOrDefault(m => m.Parameters.m_uiPortIndex == (module as VideoCapture).PortIndex);
                            if (vcPreviewChainInfo != null)
                            {
                                // The preview handle is destroyed before the cache update. That
                                // keeps the cached preview data in step with the native side
                                // before the pipeline is reapplied.
                                NativeMethods.Xmsl_DestroyModule(vcPreviewChainInfo.Handle);
                                LocalPreview_UpdateCacheWithModuleDestruction(vcPreviewChainInfo.Handle);
                            }
                        }
                        else if (module is AudioCapture)
                        {
                            var acPreviewChainInfo = xmslPreviewData?.AudioCapture;
                            // With no preview data, the lifted comparison of null with a port
                            // index is false, so nothing is destroyed here.
                            if (acPreviewChainInfo?.Parameters.m_uiPortIndex == (module as AudioCapture).PortIndex)
                            {
                                NativeMethods.Xmsl_DestroyModule(acPreviewChainInfo.Handle);
                                LocalPreview_UpdateCacheWithModuleDestruction(acPreviewChainInfo.Handle);
                            }
                        }
                        // This path is reached by captures and every module type other than
                        // streamers and recorders.
                        if (destroyAndReplaceWholePipeline)
                        {
                            DestroyXMSLModule(module);

                            ApplyChangesInternal(pipelinePassedToApply, localPreviewPassedToApply, null, null, localChanges: true,
                                isRecordingSupported, disableRecording, ethernetInterface1, ethernetInterface2);
                        }
                    }
                }
            }
        }
        #endregion XMSL Callbacks Implementation
    }
}
