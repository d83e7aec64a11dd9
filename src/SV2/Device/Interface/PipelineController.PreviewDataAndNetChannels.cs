/*
 * Defines the data records for the low-level modules behind the local preview (window, compositor,
 * drawing layers, video and audio captures, audio playback) and the methods that take those
 * modules down and set up net-channel server modules. The preview state lives in xmslPreviewData,
 * where a handle of 0 means the module does not exist; every destroy or release method tests that
 * before calling the native layer and resets handles and connection flags as it goes. Capture
 * modules may be shared with the functional pipeline. Shared ones are only disconnected from the
 * preview, while ones the preview created alone are destroyed. Per-stream net-channel ports are
 * picked from a fixed range by scanning the ports already recorded in xmslInstanceDataByModuleID.
 */
using NLog;
using SV2.Types;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Utilities.Device.Core;

namespace SV2.Device.Interface
{
    internal partial class PipelineController
    {
        /// <summary>
        /// Describes one video input: whether video and audio are present with their parameters,
        /// whether it is started, and its stream and recording descriptions.
        /// </summary>
        internal class VideoInputInfo
        {
            public bool IsVideoPresent { get; set; }
            public VideoMode VideoMode { get; set; }
            public bool IsAudioPresent { get; set; }
            public AudioParameters AudioParameters { get; set; }
            public bool IsStarted { get; set; }
            public List<String> StreamDescriptions { get; set; }
            public List<String> RecordingDescriptions { get; set; }
        }

        /// <summary>
        /// A data structure for a local pipeline's crosspoints.
        /// </summary>
        private class XConnectionData
        {
            public Guid SourcePipelineModuleID { get; set; }
            public UInt64 SourceHandle { get; set; }
            public UInt64 DestinationHandle { get; set; }
            public UInt32 DestinationInputIndex { get; set; }
            public Boolean OptimalEncoderPipeline { get; set; }
        }

        /// <summary>
        /// A container of Handles and a few other critical information for
        /// low level modules and pipelines that are not available in interfaces and structures.
        /// </summary>
        private class XmslModuleData
        {
            /// <summary>
            /// XMSL module handle to a low-level module
            /// </summary>
            public UInt64 Handle { get; set; }
            /// <summary>
            /// Indicates if the module expects audio.
            /// </summary>
            public Boolean ExpectsAudio { get; set; }
            /// <summary>
            /// Indicates if the module expects video.
            /// </summary>
            public Boolean ExpectsVideo { get; set; }
            /// <summary>
            /// Stores information about the size of the frames in a video stream (typically maintained by Capture)
            /// </summary>
            public Size FrameSize { get; set; }
            /// <summary>
            /// Stores information about the pixel format of the frames in the video stream (typically maintained by Capture)
            /// </summary>
            public PixelFormat PixelFormat { get; set; }
            /// <summary>
            /// Stores information about audio stream such as sampling rate, etc. (typically maintained by Capture)
            /// </summary>
            public AudioParameters AudioParameters { get; set; }
            /// <summary>
            /// NetServer Netchannel Port
            /// </summary>
            public UInt16 NetChannelPort { get; internal set; }
        }

        /// <summary>
        /// Signal state detected on one input port, with optional video and audio parameters that
        /// go with the presence flags.
        /// </summary>
        private class InputSignalInfo
        {
            public Int32 InputPortIndex { get; set; }
            public Boolean IsVideoPresent { get; set; }
            public VideoParameters VideoParameters { get; set; }
            public Boolean IsAudioPresent { get; set; }
            public AudioParameters AudioParameters { get; set; }
        }

        /// <summary>
        /// Handles and parameter blocks for every low-level module that makes up the local preview.
        /// Each Handle of 0 means the module is not created, and the IsConnected/IsStarted flags
        /// track links that the destroy and release methods below reset.
        /// </summary>
        internal class XmslPreviewData
        {
            public const UInt32 SynchronizationID = 42;

            public class XWindowData
            {
                /// <summary>
                /// Zero until the window module is created; LocalPreview_DestroyXWindow returns
                /// Failure while it is zero.
                /// </summary>
                public UInt64 Handle = 0;
                /// <summary>
                /// Only the window rectangle is flagged as an active parameter, and it defaults to
                /// a 1920x1080 size.
                /// </summary>
                public NativeMethods.Xmsl_XWindowParam Parameters = new NativeMethods.Xmsl_XWindowParam()
                {
                    m_uiActiveParams = NativeMethods.XWindowActiveParam.m_bWindowRect,
                    m_oWindowRect = new NativeMethods.Xmsl_Rect() { m_oSize = new NativeMethods.Xmsl_Size(1920, 1080) }
                };

                public XWindowData()
                {
                    // The initializer leaves the parameter header at its default, so the module
                    // type is set here.
                    Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Dst_XWindow;
                }
            }

            public class CompositorData
            {
                public UInt64 Handle = 0;
                /// <summary>
                /// Defaults to 60/1 frames per second, 8-bit YUV 4:2:0, a fully transparent black
                /// background (alpha 0) and a 1920x1080 frame.
                /// </summary>
                public NativeMethods.Xmsl_CompositorParam Parameters = new NativeMethods.Xmsl_CompositorParam()
                {
                    m_oFrameRate = new NativeMethods.Xmsl_FrameRate() { m_uiNumerator = 60, m_uiDenominator = 1 },
                    m_oPixFmt = NativeMethods.Xmsl_PixelFormat.XmslPixFmt_YUV420_8,
                    m_oBkColor = new NativeMethods.Xmsl_ArgbPixel() { Alpha = 0, Red = 0, Green = 0, Blue = 0 },
                    m_oFrameSize = new NativeMethods.Xmsl_Size(1920, 1080)
                };
                /// <summary>
                /// Cleared by LocalPreview_DestroyXWindow, because destroying the window breaks the
                /// compositor's downstream link.
                /// </summary>
                public Boolean IsConnectedToXWindow = false;

                public CompositorData()
                {
                    Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Compositor;
                }
            }

            /// <summary>
            /// One drawing layer fed into the compositor. VideoPortIndex holds the video input for
            /// per-input layers, -1 for the background and -2 for the title, so the special layers
            /// never collide with a real port index.
            /// </summary>
            public class DrawingData
            {
                public Int32 VideoPortIndex = 0;
                public UInt64 Handle = 0;
                /// <summary>
                /// Reset together with Handle whenever LocalPreview_DestroyDrawingModules destroys
                /// this layer.
                /// </summary>
                public Boolean IsConnectedToCompositor = false;
                public NativeMethods.Xmsl_DrawingParam Parameters = new NativeMethods.Xmsl_DrawingParam()
                {
                    m_oFrameRate = new NativeMethods.Xmsl_FrameRate() { m_uiNumerator = 60, m_uiDenominator = 1 },
                    m_oFrameSize = new NativeMethods.Xmsl_Size(1920, 1080)
                };

                /// <summary>
                /// The header type is set here because the field initializer does not set it.
                /// </summary>
                public DrawingData(Int32 videoPortIndex)
                {
                    VideoPortIndex = videoPortIndex;
                    Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Src_Drawing;
                }
            }

            public class AudioCaptureData
            {
                public UInt64 Handle = 0;
                /// <summary>
                /// Starts as a default struct; the constructor fills in the header type, port 0,
                /// the audio format and the silence failsafe.
                /// </summary>
                public NativeMethods.Xmsl_AudioCaptureParam Parameters;
                public Boolean IsConnectedToPlayback = false;
                public Boolean IsStarted = false;

                public AudioCaptureData()
                {
                    Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Src_AudioCapture;
                    Parameters.m_uiPortIndex = 0;
                    // 16-bit stereo at 48000 Hz; the silence failsafe flag is turned on for every
                    // preview audio capture.
                    Parameters.m_eFormat = NativeMethods.Xmsl_AudioFormat.XmslAudioFormat_16BitStereo48000Hz;
                    Parameters.m_bEnableSilenceFailsafe = true;
                }
            }

            public class AudioPlaybackData
            {
                public UInt64 Handle = 0;
                public NativeMethods.Xmsl_AudioPlaybackParam Parameters;

                /// <summary>
                /// Playback defaults to port index 0, the same port index the preview audio capture
                /// starts with.
                /// </summary>
                public AudioPlaybackData()
                {
                    Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Dst_AudioPlayback;
                    Parameters.m_uiPortIndex = 0;
                }
            }

            /// <summary>
            /// Builds three parallel arrays of length numVideoInputs in which element i belongs to
            /// input port i. With 0 inputs the arrays are empty, so the All() check in
            /// LocalPreview_DestroyDrawingModules is true for them; a negative count makes the
            /// array allocation throw.
            /// </summary>
            public XmslPreviewData(Int32 numVideoInputs)
            {
                VideoDrawings = new DrawingData[numVideoInputs];
                LastVideoDrawings = new DrawingData[numVideoInputs];
                VideoCaptures = new VideoCaptureData[numVideoInputs];
                for (Int32 index = 0; index < numVideoInputs; index++)
                {
                    VideoDrawings[index] = new DrawingData(index);
                    LastVideoDrawings[index] = new DrawingData(index);
                    VideoCaptures[index] = new VideoCaptureData(index);
                }
            }

            public XWindowData XWindow { get; set; } = new XWindowData();
            public CompositorData Compositor { get; set; } = new CompositorData();
            /// <summary>
            /// Background uses -1 and both title drawings use -2, which keeps them apart from the
            /// per-input indexes 0..numVideoInputs-1.
            /// </summary>
            public DrawingData BackgroundDrawing { get; set; } = new DrawingData(-1);
            public DrawingData TitleDrawing { get; set; } = new DrawingData(-2);
            public DrawingData LastTitleDrawing { get; set; } = new DrawingData(-2);
            public DrawingData[] VideoDrawings { get; set; }
            public DrawingData[] LastVideoDrawings { get; set; }
            public AudioCaptureData AudioCapture { get; set; } = new AudioCaptureData();
            public AudioPlaybackData AudioPlayback { get; set; } = new AudioPlaybackData();
            public class VideoCaptureData
            {
                public UInt64 Handle = 0;
                /// <summary>
                /// Preview video captures deliver 8-bit ARGB frames.
                /// </summary>
                public NativeMethods.Xmsl_CaptureParam Parameters = new NativeMethods.Xmsl_CaptureParam()
                {
                    m_oPixFmt = NativeMethods.Xmsl_PixelFormat.XmslPixFmt_ARGB_8
                };
                public Boolean IsConnectedToCompositor = false;
                public Boolean IsStarted = false;

                /// <summary>
                /// The port index is stored as UInt32 in the parameters and later reused as the
                /// compositor input index when the capture is disconnected.
                /// </summary>
                public VideoCaptureData(Int32 portIndex)
                {
                    Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Src_Capture;
                    Parameters.m_uiPortIndex = (UInt32)portIndex;
                }
            }
            /// <summary>
            /// Sized and filled by the constructor, one entry per video input port.
            /// </summary>
            public VideoCaptureData[] VideoCaptures { get; set; }
        }

        /// <summary>
        /// Screen rectangle reserved for one input's video inside the preview layout.
        /// </summary>
        private class InputDrawLocation
        {
            public Rectangle VideoBounds { get; set; }
        }

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
        /// <summary>
        /// Read once when the type is initialized; LocalPreview_ReleaseAudioCapture refuses to do
        /// anything while it is false.
        /// </summary>
        private static Boolean isAudioEnabledOnDevice = MasterAudio.IsEnabled();
        private static ReaderWriterLockSlim storageInfoLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Destroys drawing layers whose settings no longer match. The new EncoderLocalPreview is
        /// compared with localPreviewPassedToApply, the settings applied last, and screenSize is
        /// compared with the background's frame size. Layers that still match are kept, unless
        /// destroyAll is set.
        /// </summary>
        private AggregateResult LocalPreview_DestroyDrawingModules(NativeMethods.Xmsl_Size screenSize, EncoderLocalPreview localPreview, Boolean destroyAll)
        {
            List<Result> results = new List<Result>();

            // Nothing is destroyed when no drawing exists at all, and the caller gets Failure
            // rather than Success.
            if (xmslPreviewData.BackgroundDrawing.Handle == 0 &&
                xmslPreviewData.VideoDrawings.All(i => i.Handle == 0) &&
                xmslPreviewData.TitleDrawing.Handle == 0)
            {
                return new AggregateResult(ResultValue.Failure, "LocalPreview_DestroyDrawingModules");
            }

            // The background is destroyed only when its frame size differs from the new screen
            // size, or when everything is being destroyed.
            if (xmslPreviewData.BackgroundDrawing.Handle != 0 &&
                (xmslPreviewData.BackgroundDrawing.Parameters.m_oFrameSize != screenSize || destroyAll))
            {
                UInt64 handle = xmslPreviewData.BackgroundDrawing.Handle;
                LowLevelReturnCode xmslReturnCode = NativeMethods.Xmsl_DestroyModule(handle);
                // The handle and connection flag are cleared even when the native destroy fails,
                // so a failed handle is never retried.
                xmslPreviewData.BackgroundDrawing.Handle = 0;
                xmslPreviewData.BackgroundDrawing.IsConnectedToCompositor = false;
                String message;
                if (xmslReturnCode == LowLevelReturnCode.Success)
                {
                    message = String.Format("Xmsl_DestroyModule of Local Preview Drawing module {0} succeeded", handle);
                    Log.Debug(message, "LocalPreview_DestroyDrawingModules");
                }
                else
                {
                    message = String.Format("Xmsl_DestroyModule of Local Preview Drawing module {0} failed with return code {1}", handle, xmslReturnCode);
                    Log.Error(message, "LocalPreview_DestroyDrawingModules");
                }

                // Losing the background forces every other layer out too. For example, a screen
                // change from 1920x1080 to 1280x720 destroys the background, sets destroyAll, and
                // so also destroys the title and every video drawing below.
                destroyAll = true;
                results.Add(new LowLevelResult(xmslReturnCode, "LocalPreview_DestroyDrawingModules", message));
            }

            // The title layer is destroyed when its position changed or when destroyAll is set,
            // which includes the forced case above.
            if (xmslPreviewData.TitleDrawing.Handle != 0 &&
                (localPreview.TitlePosition != localPreviewPassedToApply.TitlePosition || destroyAll))
            {
                UInt64 handle = xmslPreviewData.TitleDrawing.Handle;
                LowLevelReturnCode xmslReturnCode = NativeMethods.Xmsl_DestroyModule(handle);
                xmslPreviewData.TitleDrawing.Handle = 0;
                xmslPreviewData.TitleDrawing.IsConnectedToCompositor = false;
                String message;
                if (xmslReturnCode == LowLevelReturnCode.Success)
                {
                    message = String.Format("Xmsl_DestroyModule of Local Preview Drawing module {0} succeeded", handle);
                    Log.Debug(message, "LocalPreview_DestroyDrawingModules");
                }
                else
                {
                    message = String.Format("Xmsl_DestroyModule of Local Preview Drawing module {0} failed with return code {1}", handle, xmslReturnCode);
                    Log.Error(message, "LocalPreview_DestroyDrawingModules");
                }
                results.Add(new LowLevelResult(xmslReturnCode, "LocalPreview_DestroyDrawingModules", message));
            }

            foreach (var videoDrawingModule in xmslPreviewData.VideoDrawings)
            {
                // In Tile mode the video drawings are always destroyed, because the layout
                // may move them. In the other modes they are destroyed only when the legend
                // position or the preview mode changes, or when everything is being destroyed.
                if (videoDrawingModule.Handle != 0 &&
                    (localPreview.VideoInputLegendPosition != localPreviewPassedToApply.VideoInputLegendPosition ||
                    destroyAll || localPreview.PreviewMode != localPreviewPassedToApply.PreviewMode ||
                    localPreview.PreviewMode == EncoderLocalPreview.Mode.Tile))
                {
                    UInt64 handle = videoDrawingModule.Handle;
                    LowLevelReturnCode xmslReturnCode = NativeMethods.Xmsl_DestroyModule(handle);
                    // Cleared before the return code is checked, as with the background and title
                    // layers.
                    videoDrawingModule.Handle = 0;
                    videoDrawingModule.IsConnectedToCompositor = false;
                    String message;
                    if (xmslReturnCode == LowLevelReturnCode.Success)
                    {
                        message = String.Format("Xmsl_DestroyModule of Local Preview Drawing module {0} succeeded", handle);
                        Log.Debug(message, "LocalPreview_DestroyDrawingModules");
                    }
                    else
                    {
                        message = String.Format("Xmsl_DestroyModule of Local Preview Drawing module {0} failed with return code {1}", handle, xmslReturnCode);
                        Log.Error(message, "LocalPreview_DestroyDrawingModules");
                    }
                    results.Add(new LowLevelResult(xmslReturnCode, "LocalPreview_DestroyDrawingModules", message));
                }
            }
            // When every destroy succeeded, or none ran because no layer needed it, the individual
            // results collapse into one Success. Otherwise all collected results are returned so
            // the failures stay visible.
            if (AggregateResult.AreAllSuccess(results))
            {
                return new AggregateResult(ResultValue.Success, "LocalPreview_DestroyDrawingModules");
            }
            return new AggregateResult(results);
        }

        /// <summary>
        /// Destroys the preview window module and returns Failure, without touching anything, when
        /// no window exists.
        /// </summary>
        private Result LocalPreview_DestroyXWindow()
        {
            if (xmslPreviewData.XWindow.Handle == 0)
            {
                return new Result(ResultValue.Failure, "LocalPreview_DestroyXWindow");
            }
            UInt64 handle = xmslPreviewData.XWindow.Handle;
            LowLevelReturnCode xmslReturnCode = NativeMethods.Xmsl_DestroyModule(handle);
            // The handle is cleared even if the native destroy fails.
            xmslPreviewData.XWindow.Handle = 0;
            // The compositor's output link went away with the window, so its connection flag is
            // reset here.
            xmslPreviewData.Compositor.IsConnectedToXWindow = false;
            String message;
            if (xmslReturnCode == LowLevelReturnCode.Success)
            {
                message = String.Format("Xmsl_DestroyModule of Local Preview XWindow module {0} succeeded", handle);
                Log.Debug(message, "LocalPreview_DestroyXWindow");
            }
            else
            {
                message = String.Format("Xmsl_DestroyModule of Local Preview XWindow module {0} failed with return code {1}", handle, xmslReturnCode);
                Log.Error(message, "LocalPreview_DestroyXWindow");
            }

            return new LowLevelResult(xmslReturnCode, "LocalPreview_DestroyXWindow", message);
        }

        /// <summary>
        /// Destroys the preview compositor and returns Failure when none exists. The handle is
        /// cleared whatever the native return code.
        /// </summary>
        private Result LocalPreview_DestroyCompositor()
        {
            if (xmslPreviewData.Compositor.Handle == 0)
            {
                return new Result(ResultValue.Failure, "LocalPreview_DestroyCompositor");
            }
            UInt64 handle = xmslPreviewData.Compositor.Handle;
            LowLevelReturnCode xmslReturnCode = NativeMethods.Xmsl_DestroyModule(handle);
            xmslPreviewData.Compositor.Handle = 0;
            // Every video capture loses its compositor link. Drawing layer flags are not touched
            // here.
            foreach (var videoinput in xmslPreviewData.VideoCaptures)
            {
                videoinput.IsConnectedToCompositor = false;
            }
            String message;
            if (xmslReturnCode == LowLevelReturnCode.Success)
            {
                message = String.Format("Xmsl_DestroyModule of Local Preview compositor {0} succeeded", handle);
                Log.Debug(message, "LocalPreview_DestroyCompositor");
            }
            else
            {
                message = String.Format("Xmsl_DestroyModule of Local Preview compositor {0} failed with return code {1}", handle, xmslReturnCode);
                Log.Error(message, "LocalPreview_DestroyCompositor");
            }

            return new LowLevelResult(xmslReturnCode, "LocalPreview_DestroyCompositor", message);
        }

        /// <summary>
        /// Detaches the preview from its audio capture. A capture shared with the functional
        /// pipeline is only disconnected from the preview playback, while a capture owned by the
        /// preview alone is destroyed.
        /// </summary>
        private Result LocalPreview_ReleaseAudioCapture()
        {
            // When audio is disabled device-wide, nothing is looked up or changed and Failure is
            // returned.
            if (!isAudioEnabledOnDevice)
            {
                return new Result(ResultValue.Failure, "LocalPreview_ReleaseAudioCapture", "Audio is disabled across device");
            }
            Result rv = new Result(ResultValue.Failure, "LocalPreview_ReleaseAudioCapture");
            Guid audioCaptureModuleID = Guid.Empty;
            // Port indexes below the device's video input count are matched against AudioCapture
            // modules only. Higher indexes may belong to any capture module whose capture port
            // index matches.
            if (xmslPreviewData.AudioCapture.Parameters.m_uiPortIndex < lowLevelFrontEnd.DeviceInformation.m_uiVinCount)
            {
                AudioCapture audioCapture =
                    currentFunctionalPipeline.Modules.FirstOrDefault(m => m is AudioCapture && ((AudioCapture)m).PortIndex == (Int32)xmslPreviewData.AudioCapture.Parameters.m_uiPortIndex) as AudioCapture;
                if (audioCapture != null)
                {
                    audioCaptureModuleID = audioCapture.ModuleID;
                }
            }
            else
            {
                IModule audioSourceModule = currentFunctionalPipeline.Modules.FirstOrDefault(m => Pipeline.IsACaptureModule(m) &&
                                                                Pipeline.GetCapturePortIndex(m) == (Int32)xmslPreviewData.AudioCapture.Parameters.m_uiPortIndex);
                if (audioSourceModule != null)
                {
                    audioCaptureModuleID = audioSourceModule.ModuleID;
                }
            }
            // Set once the matching pipeline module has low-level data; this stops the destroy
            // step at the end from running on a shared capture.
            Boolean IsReleaseAudioRequestHandled = false;
            if (audioCaptureModuleID != Guid.Empty)
            {
                if (xmslInstanceDataByModuleID.TryGetValue(audioCaptureModuleID, out XmslModuleData audioCaptureModuleData))
                {
                    IsReleaseAudioRequestHandled = true;
                    UInt64 displayPortPlaybackHandle = xmslPreviewData.AudioPlayback.Handle;
                    // A disconnect is done only when the playback exists and the preview's capture
                    // handle is the pipeline module's own handle, meaning the capture is shared
                    // and the pipeline still owns it.
                    if (displayPortPlaybackHandle != 0 && audioCaptureModuleData.Handle == xmslPreviewData.AudioCapture.Handle)
                    {
                        LowLevelReturnCode xmslReturnCode = NativeMethods.Xmsl_DisconnectModule(audioCaptureModuleData.Handle, xmslPreviewData.AudioPlayback.Handle, 0);
                        String message;
                        if (xmslReturnCode == LowLevelReturnCode.Success)
                        {
                            // Handle and flags are cleared only when the disconnect succeeds. On
                            // failure they are kept, so a later call finds the same link and can
                            // try again.
                            xmslPreviewData.AudioCapture.Handle = 0;
                            xmslPreviewData.AudioCapture.IsStarted = false;
                            xmslPreviewData.AudioCapture.IsConnectedToPlayback = false;
                            message = String.Format("Disconnected Local Preview feature's audio playback {0} from Pipeline audio capture #{1} {2}."
                                                    , displayPortPlaybackHandle, audioCaptureModuleID, audioCaptureModuleData.Handle);
                            Log.Debug(message, "LocalPreview_ReleaseAudioCapture");
                        }
                        else
                        {
                            message = String.Format("Disconnection of Local Preview feature's audio playback {0} from Pipeline audio capture #{1} {2} failed with return code {3}."
                                                    , displayPortPlaybackHandle, audioCaptureModuleID, audioCaptureModuleData.Handle, xmslReturnCode);
                            Log.Error(message, "LocalPreview_ReleaseAudioCapture");
                        }
                        rv = new LowLevelResult(xmslReturnCode, "LocalPreview_ReleaseAudioCapture", message);
                    }
                    else
                    {
                        // No displayport playback module found or it has other source module than the same audio capture module which is being used by Pipeline object
                        xmslPreviewData.AudioCapture.Handle = 0;
                        xmslPreviewData.AudioCapture.IsStarted = false;
                        xmslPreviewData.AudioCapture.IsConnectedToPlayback = false;
                        String message = "DisplayPort audio playback module doesn't exist - nothing to disconnect";
                        Log.Debug(message, "LocalPreview_ReleaseAudioCapture");
                        rv = new Result(ResultValue.Failure, "LocalPreview_ReleaseAudioCapture", message);
                    }
                }
                else
                {
                    // The module exists in the pipeline but has no low-level data. The method then
                    // falls through to the destroy step below if the preview still holds a capture
                    // handle.
                    String message = String.Format("Pipeline audio capture #{0} not used by the public pipeline", audioCaptureModuleID);
                    Log.Debug(message, "LocalPreview_ReleaseAudioCapture");
                    rv = new Result(ResultValue.WarningNotApplied, "LocalPreview_ReleaseAudioCapture", message);
                }
            }
            // Reached when no pipeline module matched or it had no low-level data, so any
            // remaining capture handle belongs to the preview alone and is destroyed. The result
            // here replaces any earlier WarningNotApplied.
            if (!IsReleaseAudioRequestHandled && xmslPreviewData.AudioCapture.Handle != 0)
            {
                // Local Preview owned audio capture not used by the pipeline directly
                LowLevelReturnCode xmslReturnCode = NativeMethods.Xmsl_DestroyModule(xmslPreviewData.AudioCapture.Handle);
                // Kept in a local so the log message can show the handle after the field has been
                // zeroed.
                UInt64 LocalPreview_AudioCapture = xmslPreviewData.AudioCapture.Handle;
                xmslPreviewData.AudioCapture.Handle = 0;
                xmslPreviewData.AudioCapture.IsConnectedToPlayback = false;
                xmslPreviewData.AudioCapture.IsStarted = false;
                String message;
                if (xmslReturnCode == LowLevelReturnCode.Success)
                {
                    message = String.Format("Xmsl_DestroyModule of audio capture {0}, not visible from the public pipeline, succeeded", LocalPreview_AudioCapture);
                    Log.Debug(message, "LocalPreview_ReleaseAudioCapture");
                }
                else
                {
                    message = String.Format("Xmsl_DestroyModule of audio capture {0}, not visible from the public pipeline, failed with return code {1}", LocalPreview_AudioCapture, xmslReturnCode);
                    Log.Error(message, "LocalPreview_ReleaseAudioCapture");
                }
                rv = new LowLevelResult(xmslReturnCode, "LocalPreview_ReleaseAudioCapture");
            }

            return rv;
        }

        /// <summary>
        /// Detaches one preview video capture. A capture shared with a pipeline VideoCapture on the
        /// same port is disconnected from the compositor, while a capture owned only by the preview
        /// is destroyed.
        /// </summary>
        private Result LocalPreview_ReleaseVideoCapture(XmslPreviewData.VideoCaptureData videoCapture)
        {
            Result rv = new Result(ResultValue.Failure, "LocalPreview_ReleaseVideoCapture");
            VideoCapture videoSourceModule = currentFunctionalPipeline.Modules.FirstOrDefault(m => m is VideoCapture &&
                                                                ((VideoCapture)m).PortIndex == (Int32)videoCapture.Parameters.m_uiPortIndex) as VideoCapture;
            if (videoSourceModule != null)
            {
                if (xmslInstanceDataByModuleID.TryGetValue(videoSourceModule.ModuleID, out XmslModuleData videoCaptureModuleData))
                {
                    // The capture is shared only when the compositor exists and the preview's
                    // handle equals the pipeline module's handle.
                    if (xmslPreviewData.Compositor.Handle != 0 && videoCaptureModuleData.Handle == videoCapture.Handle)
                    {
                        // Local Preview feature's video capture module exists and used by the the public Pipeline object
                        LowLevelReturnCode xmslReturnCode = NativeMethods.Xmsl_DisconnectModule(videoCaptureModuleData.Handle, xmslPreviewData.Compositor.Handle, videoCapture.Parameters.m_uiPortIndex);
                        // Unlike the audio path, the handle and flags are cleared before the
                        // return code is checked, so a failed disconnect is not retried.
                        videoCapture.Handle = 0;
                        videoCapture.IsConnectedToCompositor = false;
                        videoCapture.IsStarted = false;
                        String message;
                        if (xmslReturnCode == LowLevelReturnCode.Success)
                        {
                            message = String.Format("Disconnected Local Preview feature's compositor {0} from Pipeline video capture #{1} {2}."
                                                                                , xmslPreviewData.Compositor.Handle, videoSourceModule.ModuleID, videoCaptureModuleData.Handle);
                            Log.Debug(message, "LocalPreview_ReleaseVideoCapture");
                        }
                        else
                        {
                            message = String.Format("Disconnection of Local Preview feature's compositor {0} from Pipeline video capture #{1} {2} failed with return code {3}."
                                                                                , xmslPreviewData.Compositor.Handle, videoSourceModule.ModuleID, videoCaptureModuleData.Handle, xmslReturnCode);
                            Log.Error(message, "LocalPreview_ReleaseVideoCapture");
                        }
                        rv = new LowLevelResult(xmslReturnCode, "LocalPreview_ReleaseVideoCapture", message);
                    }
                    else
                    {
                        // No compositor found or it has other source module
                        videoCapture.Handle = 0;
                        videoCapture.IsConnectedToCompositor = false;
                        videoCapture.IsStarted = false;
                        String message = String.Format("Disconnecting Pipeline video capture #{0} {1} from compositor unnecessary - compositor doesn't exist"
                                                            , videoSourceModule.ModuleID, videoCaptureModuleData.Handle);
                        Log.Debug(message, "LocalPreview_ReleaseVideoCapture");
                        rv = new Result(ResultValue.Failure, "LocalPreview_ReleaseVideoCapture", message);
                    }
                }
                else
                {
                    // The pipeline has the module but no low-level data for it, so nothing is
                    // changed and WarningNotApplied is returned.
                    String message = String.Format("Pipeline video capture #{0} doesn't exist in XMSL - assuming no input", videoSourceModule);
                    Log.Debug(message, "LocalPreview_ReleaseVideoCapture");
                    rv = new Result(ResultValue.WarningNotApplied, "LocalPreview_ReleaseVideoCapture", message);
                }
            }
            else if (videoCapture.Handle != 0)
            {
                // Local Preview owned video capture not used by the pipeline directly
                LowLevelReturnCode xmslReturnCode = NativeMethods.Xmsl_DestroyModule(videoCapture.Handle);
                // Copied into a local so the logs can show the handle after the field is zeroed.
                UInt64 LocalPreview_VideoCapture = videoCapture.Handle;
                videoCapture.Handle = 0;
                videoCapture.IsConnectedToCompositor = false;
                videoCapture.IsStarted = false;
                String message;
                if (xmslReturnCode == LowLevelReturnCode.Success)
                {
                    message = String.Format("Xmsl_DestroyModule of Video capture {0}, not visible from the public pipeline, succeeded", LocalPreview_VideoCapture);
                    Log.Debug(message, "LocalPreview_ReleaseVideoCapture");
                }
                else
                {
                    message = String.Format("Xmsl_DestroyModule of Video capture {0}, not visible from the public pipeline, failed with return code {1}", LocalPreview_VideoCapture, xmslReturnCode);
                    Log.Error(message, "LocalPreview_ReleaseVideoCapture");
                }
                rv = new LowLevelResult(xmslReturnCode, "LocalPreview_ReleaseVideoCapture");
            }
            else
            {
                // No pipeline module and no handle, so there is nothing to release. The state is
                // reset anyway and Failure is returned.
                videoCapture.Handle = 0;
                videoCapture.IsConnectedToCompositor = false;
                videoCapture.IsStarted = false;
                String message = String.Format("Video Capture of input #{0} already destroyed and released - Nothing else to do", videoCapture.Parameters.m_uiPortIndex);
                Log.Debug(message, "LocalPreview_ReleaseVideoCapture");
                rv = new Result(ResultValue.Failure, "LocalPreview_ReleaseVideoCapture", message);
            }

            return rv;
        }

        /// <summary>
        /// Creates the single device-wide net server module and stores its handle in
        /// deviceNetChannelHandle. The module is configured for an RTSP net channel on
        /// GlobalDeviceNetChannelPort, with IPv6 on, the no-streaming option set, and 1920x1080
        /// 8-bit YUV 4:2:0 video.
        /// </summary>
        internal Result SetupDeviceNetChannel()
        {
            Result rv = null;

            NativeMethods.Xmsl_NetServerParam netchannelParameters = new NativeMethods.Xmsl_NetServerParam()
            {
                m_oParamHdr = new NativeMethods.Xmsl_ModuleParamHdr { m_eType = NativeMethods.Xmsl_ModuleType.Dst_NetServer },
                m_bUseIPv6 = true,
                m_uiNetChannelOptions = NativeMethods.NetChannelServerOptions.m_bNoStreaming,
                m_eProtocol = NativeMethods.Xmsl_NetProtocol.XmslProtocol_RtspNetChannel,
                m_uiNetChannelPort = GlobalDeviceNetChannelPort,
                m_bEnableVideo = true,
                m_oFrameSize = new NativeMethods.Xmsl_Size(1920, 1080),
                m_oPixFmt = NativeMethods.Xmsl_PixelFormat.XmslPixFmt_YUV420_8,
                m_uiBasePort = 6,
                m_uiMcastTTL = 8
            };
            // On failure the handle output is whatever the native call wrote, and OutOfResources
            // is returned.
            if (NativeMethods.Xmsl_CreateModule(lowLevelFrontEnd.SessionHandle, ref netchannelParameters, out deviceNetChannelHandle) != LowLevelReturnCode.Success)
            {
                Log.Debug("Could not create global NetChannel.", "SetupDeviceNetChannel");
                rv = new Result(ResultValue.OutOfResources, "Could not create global NetChannel.");
            }

            // A null rv means creation succeeded, which is reported as a default Result.
            return rv ?? new Result();
        }

        /// <summary>
        /// Only when HDCP is enabled does this rewrite the caller's parameters in place: a plain
        /// RTP, RTSP or TS protocol becomes its net-channel variant, a free per-stream port is
        /// assigned and the secure network option is added. For example, Rtsp becomes
        /// RtspNetChannel with the first unused port.
        /// </summary>
        internal Result SetupNetServerNetChannelForStream(IModule module, ref NativeMethods.Xmsl_NetServerParam netServerParameters)
        {
            if (IsHDCPEnabled)
            {
                switch (netServerParameters.m_eProtocol)
                {
                    case NativeMethods.Xmsl_NetProtocol.XmslProtocol_Rtp:
                        netServerParameters.m_eProtocol = NativeMethods.Xmsl_NetProtocol.XmslProtocol_RtpNetChannel;
                        break;
                    case NativeMethods.Xmsl_NetProtocol.XmslProtocol_Rtsp:
                        netServerParameters.m_eProtocol = NativeMethods.Xmsl_NetProtocol.XmslProtocol_RtspNetChannel;
                        break;
                    case NativeMethods.Xmsl_NetProtocol.XmslProtocol_Ts:
                        netServerParameters.m_eProtocol = NativeMethods.Xmsl_NetProtocol.XmslProtocol_TsNetChannel;
                        break;
                    // Other protocols are left fully unchanged, so they get no port and no secure
                    // option, yet the call still returns a default Result.
                    default:
                        return new Result();
                }
                netServerParameters.m_uiNetChannelPort = AllocateLocalNetChannelPort();
                netServerParameters.m_uiNetChannelOptions |= NativeMethods.NetChannelServerOptions.m_bEnableSecureNetwork;
            }
            return new Result();
        }

        /// <summary>
        /// Finds the lowest free per-stream net-channel port. A 100-bit map marks bit i for port
        /// BasePerStreamNetChannelPort + i, and a port counts as taken only once a streamer
        /// module's low-level data records it.
        /// </summary>
        private UInt16 AllocateLocalNetChannelPort()
        {
            var allocatedPortIndexes = new BitArray(100);
            var netChannelPortsInUse =
                currentFunctionalPipeline.Modules
                .Select(p => this.GetNetChannelPort(p))
                .Where(p => p != 0);
            foreach (var port in netChannelPortsInUse)
            {
                // Ports outside the per-stream range, such as the device-wide port, are ignored.
                if (port >= BasePerStreamNetChannelPort && port <= MaxPerStreamNetChannelPort)
                {
                    allocatedPortIndexes.Set(port - BasePerStreamNetChannelPort, true);
                }
            }
            // Each bit is paired with its index, and the first clear one is mapped back to a port.
            // For example, if Base and Base+1 are in use, Base+2 is returned; if all 100 bits are
            // set, FirstOrDefault yields 0.
            return allocatedPortIndexes.OfType<Boolean>().Select((v, i) => new { v, i }).Where(a => a.v == false).Select(a => a.i).Select(i => (UInt16)(i + BasePerStreamNetChannelPort)).FirstOrDefault();
        }

        /// <summary>
        /// Gives the net-channel port recorded for a streamer module. Non-streamer modules, and
        /// modules without low-level data, give 0, which AllocateLocalNetChannelPort filters out.
        /// </summary>
        private UInt16 GetNetChannelPort(IModule module)
        {
            if (Pipeline.IsAStreamerModule(module) &&
                xmslInstanceDataByModuleID.TryGetValue(module.ModuleID, out XmslModuleData xmslModuleData))
            {
                return xmslModuleData.NetChannelPort;
            }
            return 0;
        }

    }
}
