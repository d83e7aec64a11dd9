/*
 * Holds device-side state for the pipeline controller and the code that wires modules together in
 * two stages. ConnectPipelineFollowingReference copies the In/Ins and Out/Outs links of a
 * reference pipeline onto already-created modules matched by reference module ID, skipping
 * streamers, disabled recorders and audio captures that were never created.
 * ConnectXMSLFollowingPipeline then mirrors the functional pipeline into native XMSL links: first
 * from each capture to its downstream modules, then, only if every capture result succeeded, from
 * each AVProcessor compositor onward. Each step appends Result entries to a list and collapses it
 * into one AggregateResult. That is a bare success when every entry succeeded and the full list
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text.RegularExpressions;

using SV2.Types;

namespace SV2.Device.Interface
{
    internal partial class PipelineController
    {
        private EncoderLocalPreview localPreviewPassedToApply;

        private LowLevelFrontEnd lowLevelFrontEnd;

        private XmslPreviewData xmslPreviewData = null;
        private RecorderNetworkShare recorderNetworkShare = null;
        /// <summary>
        /// When set, a Recorder missing from the edited pipeline is handled like a streamer:
        /// ConnectPipelineFollowingReference skips it without a failure, both as a missing module
        /// and as a missing output target.
        /// </summary>
        private bool disableRecording;

        private IUnitNetwork unitIPAddress;
        private ExternalStorage externalStorage;
        private EthernetInterfaceInformation ethernetInterface1;
        private EthernetInterfaceInformation ethernetInterface2;
        private TimeSpan lastStorageInfoUpdateTime;
        private StorageUsage[] storageUsages;

        private int localPreviewCycleIndex = 0;

        private bool isDisplayPortPlugged = false;

        /// <summary>
        /// Public device-wide net channel port; the per-stream ports below lie in a separate range
        /// from 8100 to 8199 that does not include this value.
        /// </summary>
        public const int GlobalDeviceNetChannelPort = 8001;
        /// <summary>
        /// Bounds of the per-stream net channel port range, 99 apart; as ushort values both fit the
        /// 16-bit port numbers used by TCP and UDP.
        /// </summary>
        private const ushort BasePerStreamNetChannelPort = 8100;
        private const ushort MaxPerStreamNetChannelPort = 8199;

        /// <summary>
        /// Starts at the native library's invalid-handle constant, marking that no device-wide
        /// channel handle is held yet.
        /// </summary>
        private ulong deviceNetChannelHandle = NativeMethods.Xmsl_InvalidChannelHandle;

        /// <summary>
        /// Maps an audio sampling format to its rate in Hz, bits per sample and channel count.
        /// Every handled case sets 16 bits and 2 channels, so only the rate differs; for example
        /// AudioSampleFormat_48_S16_Stereo yields 48000, 16 and 2.
        /// </summary>
        private static void GetSamplingParametersFromFormat(AudioSamplingFormat audioSamplingFormat, out int samplingRate, out int sampleSize, out int channelCount)
        {
            switch (audioSamplingFormat)
            {
                case AudioSamplingFormat.AudioSampleFormat_11_025_S16_Stereo:
                    samplingRate = 22050; sampleSize = 16; channelCount = 2;
                    break;
                case AudioSamplingFormat.AudioSampleFormat_12S16Stereo:
                    samplingRate = 24000; sampleSize = 16; channelCount = 2;
                    break;
                case AudioSamplingFormat.AudioSampleFormat_16S16Stereo:
                    samplingRate = 32000; sampleSize = 16; channelCount = 2;
                    break;
                case AudioSamplingFormat.AudioSampleFormat_44_1_S16_Stereo:
                    samplingRate = 44100; sampleSize = 16; channelCount = 2;
                    break;
                case AudioSamplingFormat.AudioSampleFormat_48_S16_Stereo:
                    samplingRate = 48000; sampleSize = 16; channelCount = 2;
                    break;
                case AudioSamplingFormat.AudioSampleFormat_88_2_S16_Stereo:
                    samplingRate = 88200; sampleSize = 16; channelCount = 2;
                    break;
                case AudioSamplingFormat.AudioSampleFormat_96_S16_Stereo:
                    samplingRate = 96000; sampleSize = 16; channelCount = 2;
                    break;
                case AudioSamplingFormat.AudioSampleFormat_176_4_S16_Stereo:
                    samplingRate = 176400; sampleSize = 16; channelCount = 2;
                    break;
                case AudioSamplingFormat.AudioSampleFormat_192_S16_Stereo:
                    samplingRate = 192000; sampleSize = 16; channelCount = 2;
                    break;
                // Any other value, including an integer cast to the enum, throws; this is also
                // what lets the method compile, since every path must assign all three out
                // parameters or throw.
                default:
                    throw new ArgumentOutOfRangeException(nameof(audioSamplingFormat), $"Value {audioSamplingFormat} is not handled by this converter");
            }
        }

        /// <summary>
        /// Rewires the modules held in moduleByReferenceModuleID so their links mirror the
        /// reference pipeline. The dictionary maps each reference module ID to the module being
        /// edited, and every link target is translated through the same map. The edited modules
        /// therefore end up pointing at each other, never at reference objects. Failures are
        /// collected rather than thrown, so one bad link does not stop the rest from being applied.
        /// </summary>
        private AggregateResult ConnectPipelineFollowingReference(Pipeline referencePipeline, Dictionary<Guid, IModule> moduleByReferenceModuleID)
        {
            List<Result> listOfResults = new List<Result>();
            foreach (var referenceModule in referencePipeline.Modules)
            {
                // A reference module with no counterpart falls through to the final else branch,
                // where deliberately absent modules are tolerated.
                if (moduleByReferenceModuleID.TryGetValue(referenceModule.ModuleID, out IModule moduleToEdit))
                {
                    // Exact runtime types must match, so a derived type does not count; a mismatch
                    // records a failure and leaves that module's links untouched.
                    if (referenceModule.GetType() == moduleToEdit.GetType())
                    {
                        // Single-input modules are handled here; the multi-input branch below runs
                        // only when either side is not an IInModule.
                        if (referenceModule is IInModule referenceInModule && moduleToEdit is IInModule editInModule)
                        {
                            // A null reference input clears the edited input too, so a link left
                            // from an earlier configuration does not survive.
                            if (referenceInModule.In == null)
                            {
                                editInModule.In = null;
                                string errMsg = $"Connection: null - > {editInModule.GetType()} #{editInModule.ModuleID} ";
                                Log.Info(errMsg);
                                listOfResults.Add(Result.Success(nameof(ConnectPipelineFollowingReference), errMsg));
                            }
                            else if (moduleByReferenceModuleID.TryGetValue(referenceInModule.In.ModuleID, out IModule moduleToEditInputReferenceTo))
                            {
                                editInModule.In = moduleToEditInputReferenceTo;
                                string errMsg = $"Connection: {moduleToEditInputReferenceTo.GetType().Name} #{moduleToEditInputReferenceTo.ModuleID} - > {editInModule.GetType().Name} #{editInModule.ModuleID}";
                                Log.Info(errMsg);
                                listOfResults.Add(Result.Success(nameof(ConnectPipelineFollowingReference), errMsg));
                            }
                            else if (referenceInModule.In is AudioCapture && !isAudioEnabledOnDevice)
                            {
                                string errMsg = $"{referenceInModule.In.GetType().Name} #{referenceInModule.In.ModuleID} not connected to {referenceInModule.ModuleID} - since audio is disabled on device.";
                                Log.Info(errMsg);

                            }
                            else
                            {
                                string errMsg = $"{referenceInModule.In.GetType().Name} #{referenceInModule.In.ModuleID} is not present in the pipeline to modify but present at input of referenced module {referenceInModule.ModuleID} - unable to edit connections!";
                                Log.Error(errMsg);
                                listOfResults.Add(Result.Failure(unchecked((ResultValue)ResultCode.NotFound), nameof(ConnectPipelineFollowingReference), errMsg));
                            }
                        }
                        else
                        {
                            if (referenceModule is IInModules referenceInModules && moduleToEdit is IInModules editInModules)
                            {
                                // Ins is cleared and refilled in the reference order. An
                                // unresolved input is left out and reported, so the list can end
                                // up shorter than the reference one. Unlike the single-input
                                // branch, no audio or streamer exemption applies here.
                                editInModules.Ins.Clear();
                                foreach (var referenceIn in referenceInModules.Ins)
                                {
                                    if (moduleByReferenceModuleID.TryGetValue(referenceIn.ModuleID, out IModule moduleToEditInputReferenceTo))
                                    {
                                        editInModules.Ins.Add(moduleToEditInputReferenceTo);
                                        string errMsg = $"Connection: {moduleToEditInputReferenceTo.GetType().Name} #{moduleToEditInputReferenceTo.ModuleID} - > {editInModules.GetType().Name} #{editInModules.ModuleID}";
                                        Log.Info(errMsg);
                                        listOfResults.Add(Result.Success(nameof(ConnectPipelineFollowingReference), errMsg));
                                    }
                                    else
                                    {
                                        string errMsg = $"{referenceIn.GetType().Name} #{referenceIn.ModuleID} is not present in the pipeline to modify but present at input of referenced module {referenceInModules.ModuleID} - unable to edit connections!";
                                        Log.Error(errMsg);
                                        listOfResults.Add(Result.Failure(unchecked((ResultValue)ResultCode.NotFound), nameof(ConnectPipelineFollowingReference), errMsg));
                                    }
                                }
                            }
                        }

                        // Outputs are handled apart from inputs, so a module can mix a single
                        // input with several outputs, or the reverse.
                        if (referenceModule is IOutModule referenceOutModule && moduleToEdit is IOutModule editOutModule)
                        {
                            if (referenceOutModule.Out == null)
                            {
                                editOutModule.Out = null;
                                string errMsg = $"Connection: {editOutModule.GetType().Name} #{editOutModule.ModuleID} > - null";
                                Log.Info(errMsg);
                                listOfResults.Add(Result.Success(nameof(ConnectPipelineFollowingReference), errMsg));
                            }
                            else if (moduleByReferenceModuleID.TryGetValue(referenceOutModule.Out.ModuleID, out IModule moduleToEditOutputReferenceTo))
                            {
                                editOutModule.Out = moduleToEditOutputReferenceTo;
                                string errMsg = $"Connection: {editOutModule.GetType().Name} #{editOutModule.ModuleID} > - {moduleToEditOutputReferenceTo.GetType().Name} #{moduleToEditOutputReferenceTo.ModuleID}";
                                Log.Info(errMsg);
                                listOfResults.Add(Result.Success(nameof(ConnectPipelineFollowingReference), errMsg));
                            }
                            else if (!Pipeline.IsAStreamerModule(referenceOutModule.Out))
                            {
                                string errMsg = $"{referenceOutModule.Out.GetType().Name} #{referenceOutModule.Out.ModuleID} is not present in the pipeline to modify but present at output of referenced module {referenceOutModule.ModuleID} - unable to edit connections!";
                                Log.Error(errMsg);
                                listOfResults.Add(Result.Failure(unchecked((ResultValue)ResultCode.NotFound), nameof(ConnectPipelineFollowingReference), errMsg));
                            }
                        }
                        else
                        {
                            if (referenceModule is IOutModules referenceOutModules && moduleToEdit is IOutModules editOutModules)
                            {
                                // Outs is rebuilt from scratch. For example, reference outputs A,
                                // streamer S and B, with S never created, give edited Outs [A',
                                // B'] and no failure.
                                editOutModules.Outs.Clear();
                                foreach (var referenceOut in referenceOutModules.Outs)
                                {
                                    if (moduleByReferenceModuleID.TryGetValue(referenceOut.ModuleID, out IModule moduleToEditOutputReferenceTo))
                                    {
                                        editOutModules.Outs.Add(moduleToEditOutputReferenceTo);
                                        string errMsg = $"Connection: {editOutModules.GetType().Name} #{editOutModules.ModuleID} > - {moduleToEditOutputReferenceTo.GetType().Name} #{moduleToEditOutputReferenceTo.ModuleID}";
                                        Log.Info(errMsg);
                                        listOfResults.Add(Result.Success(nameof(ConnectPipelineFollowingReference), errMsg));
                                    }
                                    else
                                    {
                                        // Same exemptions as for a missing module: streamers,
                                        // Recorders while recording is disabled, and AudioCaptures
                                        // while audio is off are dropped from Outs without a
                                        // failure.
                                        bool isStreamerException = Pipeline.IsAStreamerModule(referenceOut) || (referenceOut is Recorder && disableRecording);
                                        bool isAudioException = (referenceOut is AudioCapture && !isAudioEnabledOnDevice);//we are not going to throw error when we try to connect a non-existent audio in solo Mode
                                        if (!(isStreamerException || isAudioException))
                                        {
                                            string errMsg = $"{referenceOut.GetType().Name} #{referenceOut.ModuleID} is not present in the pipeline to modify but present at output of referenced module {referenceOutModules.ModuleID} - unable to edit connections!";
                                            Log.Error(errMsg);
                                            listOfResults.Add(Result.Failure(unchecked((ResultValue)ResultCode.NotFound), nameof(ConnectPipelineFollowingReference), errMsg));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string errMsg = $"Module type mismatch: #{referenceModule.ModuleID} to modify is {moduleToEdit.GetType().Name} while reference module is {referenceModule.GetType().Name} - unable to edit connections!";
                        Log.Error(errMsg);
                        listOfResults.Add(Result.Failure(unchecked((ResultValue)ResultCode.NotFound), nameof(ConnectPipelineFollowingReference), errMsg));
                    }
                }
                else
                {
                    // Modules that were never created on purpose are exempt: streamers, Recorders
                    // while recording is disabled, and AudioCaptures while audio is off. Any other
                    // missing module is a NotFound failure.
                    bool isStreamerException = Pipeline.IsAStreamerModule(referenceModule) || (referenceModule is Recorder && disableRecording);
                    bool isAudioException = (referenceModule is AudioCapture && !isAudioEnabledOnDevice);//we are not going to throw error when we try to connect a non-existent audio in solo Mode

                    if (!(isStreamerException || isAudioException))
                    {
                        string errMsg = $"{referenceModule.GetType().Name} #{referenceModule.ModuleID} is not present in the pipeline to modify - unable to edit connections!";
                        Log.Error(errMsg);
                        listOfResults.Add(Result.Failure(unchecked((ResultValue)ResultCode.NotFound), nameof(ConnectPipelineFollowingReference), errMsg));
                    }
                }
            }

            // On any failure the full list is returned, successes included, so the caller sees
            // every connection made before and after the problem. When all succeeded, the
            // individual entries are dropped for one summary success.
            if (AggregateResult.AreAllSuccess(listOfResults))
            {
                return AggregateResult.Success(nameof(ConnectPipelineFollowingReference));
            }
            else
            {
                return new AggregateResult(listOfResults);
            }
        }

        /// <summary>
        /// Captures are linked before processors. The processor stage runs only when every capture
        /// result succeeded; otherwise only the capture results are returned.
        /// </summary>
        private AggregateResult ConnectXMSLFollowingPipeline(Pipeline functionalPipeline)
        {
            List<Result> listOfResults = new List<Result>();

            var captures = functionalPipeline.Modules.Where(m => Pipeline.IsACaptureModule(m));
            listOfResults.AddRange(ConnectCapturesToXMSLModulesDownstream(captures).Results);

            if (AggregateResult.AreAllSuccess(listOfResults))
            {
                var processors = functionalPipeline.Modules.Where(m => m is AVProcessor);
                listOfResults.AddRange(ConnectProcessorsToXMSLModulesDownstream(processors).Results);
            }

            if (AggregateResult.AreAllSuccess(listOfResults))
            {
                return AggregateResult.Success(nameof(ConnectXMSLFollowingPipeline));
            }
            else
            {
                return new AggregateResult(listOfResults);
            }
        }

        /// <summary>
        /// Links captures one by one and stops at the first capture whose result is not a success,
        /// leaving later captures unlinked. A non-capture entry is recorded as a failure but does
        /// not stop the loop.
        /// </summary>
        private AggregateResult ConnectCapturesToXMSLModulesDownstream(IEnumerable<IModule> modules)
        {
            List<Result> listOfResults = new List<Result>();

            foreach (var m in modules)
            {
                if (Pipeline.IsACaptureModule(m))
                {
                    // The cast gives null for a capture that is not an IOutModules, and the callee
                    // then returns an InvalidArguments failure.
                    var resultGetXConnections = ConnectXMSLCaptureToDownstreamModules(m as IOutModules);
                    listOfResults.AddRange(resultGetXConnections.Results);

                    if (!resultGetXConnections.IsSuccess){break;}
                }
                else
                {
                    string errMsg = $"{m.GetType().Name} #{m.ModuleID} found in module list supposed to contain only Capture modules!";
                    Log.Error(errMsg);
                    listOfResults.Add(Result.Failure(unchecked((ResultValue)ResultCode.NotFound), nameof(ConnectCapturesToXMSLModulesDownstream), errMsg));
                }
            }

            if (AggregateResult.AreAllSuccess(listOfResults))
            {
                return AggregateResult.Success(nameof(ConnectCapturesToXMSLModulesDownstream));
            }
            else
            {
                return new AggregateResult(listOfResults);
            }
        }

        /// <summary>
        /// Same pattern for processors: each AVProcessor's compositor is linked to its terminal
        /// modules. The first unsuccessful processor ends the loop, and a non-AVProcessor entry is
        /// recorded without stopping it.
        /// </summary>
        private AggregateResult ConnectProcessorsToXMSLModulesDownstream(IEnumerable<IModule> modules)
        {
            List<Result> listOfResults = new List<Result>();

            foreach (var m in modules)
            {
                var processor = m as AVProcessor;
                if (processor != null)
                {
                    var aggregateConnectFromXMSLCompositorToModulesDownstream = ConnectXMSLCompositorToTerminalModules(processor);
                    listOfResults.AddRange(aggregateConnectFromXMSLCompositorToModulesDownstream.Results);

                    if (!aggregateConnectFromXMSLCompositorToModulesDownstream.IsSuccess)
                    {
                        break;
                    }
                }
                else
                {
                    string errMsg = $"{m.GetType().Name} #{m.ModuleID} found in module list supposed to contain only AVProcessor modules!";
                    Log.Error(errMsg);
                    listOfResults.Add(Result.Failure(unchecked((ResultValue)ResultCode.NotFound), nameof(ConnectProcessorsToXMSLModulesDownstream), errMsg));
                }
            }

            if (AggregateResult.AreAllSuccess(listOfResults))
            {
                return AggregateResult.Success(nameof(ConnectProcessorsToXMSLModulesDownstream));
            }
            else
            {
                return new AggregateResult(listOfResults);
            }
        }



        /// <summary>
        /// Creates native XMSL links from one capture to what sits behind each of its outputs. An
        /// AnalogAudioOutput is linked directly; otherwise the output is a processor-source module
        /// whose Out must be an AVProcessor. A video capture whose compositor already has an XMSL
        /// instance is linked straight to a free compositor input and recorded in xmslConnections.
        /// Other cases are handed to ConnectDownstreamXMSLModules with video or audio link
        /// parameters.
        /// </summary>
        private AggregateResult ConnectXMSLCaptureToDownstreamModules(IOutModules capture)
        {
            // Returns true only for a VideoCapture in Automatic frame-rate-divider mode whose
            // current input signal's height times width times frame rate exceeds the fixed cap.
            // Any other mode, a null capture or missing signal parameters give false.
            bool IsInputExceedRawEncodingCapacity(VideoCapture videoCapture, FrameRateDividerMode frameRateDividerMode)
            {
                bool result = false; // assume this input does not exceed capacity, unless we detect that we should
                if (videoCapture != null && frameRateDividerMode == FrameRateDividerMode.Automatic)
                {
                    // Query the current video parameters for the port number we're connecting:
                    var videoParameters = lowLevelFrontEnd.GetVideoInputSignalParametersAsync(videoCapture.PortIndex).Result;
                    if (videoParameters != null)
                    {
                        // We can support resolutions higher than 1080p, if the frame rate divider mode is set properly, but with there is a total pixels x frame rate cap.
                        var freqInHz = (double)videoParameters.Mode.FrameRate.Numerator / (double)videoParameters.Mode.FrameRate.Denominator;
                        // The frame area is multiplied by the double rate, so the comparison is
                        // done in floating point. For example 1920 x 1080 at 60 Hz gives
                        // 124416000, below the cap, while 3840 x 2160 at 60 Hz gives 497664000,
                        // above it.
                        if (videoParameters.Mode.FrameSize.Height * videoParameters.Mode.FrameSize.Width * freqInHz > 257126400)
                        {
                            result = true;
                        }
                    }
                }

                return result;
            }

            // Each check up to the output loop returns a single failure at once, before any native
            // call is made.
            if (capture == null)
            {
                Log.Error("passed-in capture module is null");
                return AggregateResult.Failure(unchecked((ResultValue)ResultCode.InvalidArguments), nameof(ConnectXMSLCaptureToDownstreamModules));
            }

            if (!Pipeline.IsACaptureModule(capture))
            {
                string errMsg = $"{capture.GetType().Name} #{capture.ModuleID} is not a Capture module!";
                Log.Error(errMsg);
                return AggregateResult.Failure(unchecked((ResultValue)ResultCode.InvalidModuleType), nameof(ConnectXMSLCaptureToDownstreamModules), errMsg);
            }

            // The capture's native handle is looked up once here and reused for every link made
            // below.
            if (!this.xmslInstanceDataByModuleID.TryGetValue(capture.ModuleID, out XmslModuleData captureXmslData))
            {
                string errMsg = $"Capture #{capture.ModuleID} has no corresponding XMSL capture handle - unable to connect - assuming no input!"; // we expect this failure if the capture is not connected to an SDI input since the hardware does not set the port type to SDI in such a situation
                Log.Warn(errMsg);
                return AggregateResult.Failure(unchecked((ResultValue)ResultCode.XmslModuleHandleMissing), nameof(ConnectXMSLCaptureToDownstreamModules), errMsg);
            }

            // A capture with no outputs is an error, not a no-op. In
            // ConnectCapturesToXMSLModulesDownstream that failure stops the remaining captures
            // from being linked.
            if (capture.Outs.Count == 0)
            {
                string errMsg = $"Capture #{capture.ModuleID} not connected to anything.";
                Log.Error(errMsg);
                return AggregateResult.Failure(unchecked((ResultValue)ResultCode.NotFound), nameof(ConnectXMSLCaptureToDownstreamModules), errMsg);
            }

            var captureToAVProcessorResults = new List<Result>();
            // Each output is handled on its own. A problem is recorded and the loop moves on to
            // the next output, so one bad output does not block the others.
            foreach (var o in capture.Outs)
            {
                if (o == null)
                {
                    string errMsg = $"Capture #{capture.ModuleID} has a null entry in its output list!";
                    Log.Error(errMsg);
                    captureToAVProcessorResults.Add(Result.Failure(unchecked((ResultValue)ResultCode.NotFound), nameof(ConnectXMSLCaptureToDownstreamModules), errMsg));
                    continue;
                }

                // The capture decides which module types it accepts on its Out endpoint; anything
                // else is rejected before its links are examined.
                if (!capture.CanConnect(ModuleEndpoint.Out, o.GetType()))
                {
                    string errMsg = $"{o.GetType().Name} #{o.ModuleID} found in Capture outputs - this is not supported!";
                    Log.Error(errMsg);
                    captureToAVProcessorResults.Add(Result.Failure(unchecked((ResultValue)ResultCode.NotFound), nameof(ConnectXMSLCaptureToDownstreamModules), errMsg));
                    continue;
                }

                var processorSourceAsIOut = o as IOutModule;

                // An AnalogAudioOutput is a terminal target linked directly. Any other output must
                // have a downstream Out to go on.
                var analogAudioOutput = o as AnalogAudioOutput;
                if (analogAudioOutput == null && processorSourceAsIOut.Out == null)
                {
                    string errMsg = $"{o.GetType().Name} #{o.ModuleID} output is not a supported type!";
                    Log.Error(errMsg);
                    captureToAVProcessorResults.Add(Result.Failure(unchecked((ResultValue)ResultCode.NotFound), nameof(ConnectXMSLCaptureToDownstreamModules), errMsg));
                    continue;
                }

                if (analogAudioOutput != null)
                {
                    captureToAVProcessorResults.Add(ConnectXMSLCaptureToAnalogAudioOutput(capture, captureXmslData, analogAudioOutput));
                    continue;
                }

                if (processorSourceAsIOut != null)
                {
                    var compositor = processorSourceAsIOut.Out as AVProcessor;

                    if (compositor == null)
                    {
                        string errMsg = $"{processorSourceAsIOut.Out.GetType().Name} #{processorSourceAsIOut.Out.ModuleID} found in {processorSourceAsIOut.GetType().Name} #{processorSourceAsIOut.ModuleID} output which only accepts an AVProcessor module!";
                        Log.Error(errMsg);
                        captureToAVProcessorResults.Add(Result.Failure(unchecked((ResultValue)ResultCode.NotFound), nameof(ConnectXMSLCaptureToDownstreamModules), errMsg));
                        continue;
                    }

                    // The direct link is made only for a VideoCapture whose compositor already has
                    // an XMSL instance; every other case goes to the delegating branch below.
                    if (capture is VideoCapture &&
                        xmslInstanceDataByModuleID.TryGetValue(compositor.ModuleID, out var compositorData))
                    {
                        if (xmslInstanceDataByModuleID.TryGetValue(capture.ModuleID, out var connectedCaptureData))
                        {
                            // A link is identified by the processor-source module ID plus the
                            // source and destination handles. A second processor source from the
                            // same capture into the same compositor gets its own link, while
                            // repeating the same one is reported as a warning.
                            var exists = xmslConnections.FirstOrDefault(e =>
                                                                       e.SourcePipelineModuleID == processorSourceAsIOut.ModuleID &&
                                                                       e.SourceHandle == connectedCaptureData.Handle &&
                                                                       e.DestinationHandle == compositorData.Handle);
                            if (exists == null)
                            {
                                // The compositor input index comes from GetFreeInputPortIndex;
                                // when none is free, this output fails with NoFreePortFound.
                                if (GetFreeInputPortIndex(compositorData.Handle, out uint freeInputIndex))
                                {
                                    // Link parameters come from the VideoProcessorSource settings
                                    // and the capacity test. The capacity test can pass only when
                                    // that source's In is a VideoCapture.
                                    var videoProcessorSource = processorSourceAsIOut as VideoProcessorSource;
                                    var videoCapture = videoProcessorSource.In as VideoCapture;
                                    var exceedsRawEncodingCapacity = IsInputExceedRawEncodingCapacity(videoCapture, videoProcessorSource.Settings.FrameRateDividerMode);

                                    NativeMethods.Xmsl_ModLinkVideoParam linkParameters = new NativeMethods.Xmsl_ModLinkVideoParam();

                                    NativeConverters.UpdateLinkParameters(ref linkParameters, videoProcessorSource.Settings, exceedsRawEncodingCapacity);

                                    // A return of zero means success. Only then is the connection
                                    // recorded with its input index, so the duplicate check above
                                    // finds it on a later call.
                                    var ret = NativeMethods.Xmsl_ConnectModule(captureXmslData.Handle, compositorData.Handle, freeInputIndex, ref linkParameters, IntPtr.Zero);
                                    if (ret == 0)
                                    {
                                        string errMsg = $"Xmsl_ConnectModule() succeeded in connecting video capture {captureXmslData.Handle} #{capture.ModuleID} and compositor {compositorData.Handle} #{compositor.ModuleID} with using link parameters {linkParameters}";
                                        Log.Info(errMsg);
                                        captureToAVProcessorResults.Add(Result.Success(nameof(ConnectXMSLCaptureToDownstreamModules), errMsg));

                                        xmslConnections.Add(
                                            new XConnectionData
                                            {
                                                SourcePipelineModuleID = processorSourceAsIOut.ModuleID,
                                                SourceHandle = captureXmslData.Handle,
                                                DestinationHandle = compositorData.Handle,
                                                DestinationInputIndex = freeInputIndex
                                            });
                                    }
                                    else
                                    {
                                        string errMsg = $"Xmsl_ConnectModule failed to connect video capture {captureXmslData.Handle} #{capture.ModuleID} and compositor {compositorData.Handle} #{compositor.ModuleID} with return code {ret}. Link parameters: {linkParameters.ToString()}";
                                        Log.Error(errMsg);
                                        // A nonzero native code is wrapped in LowLevelResult so
                                        // the native return value stays with the result.
                                        captureToAVProcessorResults.Add(new LowLevelResult(ret, nameof(ConnectXMSLCaptureToDownstreamModules), errMsg));
                                    }
                                }
                                else
                                {
                                    string errMsg = $"Compositor {compositorData.Handle}, of AVProcessor #{compositor.ModuleID}, has no unused input port - unable to connect video capture {capture.ModuleID} to it!";
                                    Log.Error(errMsg);
                                    captureToAVProcessorResults.Add(Result.Failure(unchecked((ResultValue)ResultCode.NoFreePortFound), nameof(ConnectXMSLCaptureToDownstreamModules), errMsg));
                                }
                            }
                            else
                            {
                                string errMsg = $"Compositor {compositorData.Handle}, of AVProcessor #{compositor.ModuleID} already connected to video capture {capture.ModuleID}!";
                                Log.Info(errMsg);
                                captureToAVProcessorResults.Add(Result.Warning(nameof(ConnectXMSLCaptureToDownstreamModules), errMsg));
                            }
                        }
                        else
                        {
                            string errMsg = $"{capture.GetType().Name} #{capture.ModuleID} has no corresponding XMSL module known! Unable to connect it!";
                            Log.Info(errMsg);
                            captureToAVProcessorResults.Add(Result.Failure(unchecked((ResultValue)ResultCode.NotFound), nameof(ConnectXMSLCaptureToDownstreamModules), errMsg));
                        }
                    }
                    else
                    {
                        // Delegated path: both a video and an audio link parameter struct are
                        // passed. Only the one matching the processor-source type is filled; the
                        // other stays default-initialised.
                        var videoProcessorSource = processorSourceAsIOut as VideoProcessorSource;
                        var audioProcessorSource = processorSourceAsIOut as AudioProcessorSource;

                        if (videoProcessorSource != null)
                        { 
                            var videoCapture = videoProcessorSource.In as VideoCapture;
                            var exceedsRawEncodingCapacity = IsInputExceedRawEncodingCapacity(videoCapture, videoProcessorSource.Settings.FrameRateDividerMode);                        

                            var emptyAudioLinkParameters = new NativeMethods.Xmsl_ModLinkAudioParam();

                            NativeMethods.Xmsl_ModLinkVideoParam linkParameters = new NativeMethods.Xmsl_ModLinkVideoParam();                        

                            NativeConverters.UpdateLinkParameters(ref linkParameters, videoProcessorSource.Settings, exceedsRawEncodingCapacity);

                            captureToAVProcessorResults.AddRange(ConnectDownstreamXMSLModules(compositor, capture, captureXmslData.Handle, ref linkParameters, ref emptyAudioLinkParameters).Results);
                        }
                        else if (isAudioEnabledOnDevice && audioProcessorSource != null)
                        {
                            var emptyVideoLinkParameters = new NativeMethods.Xmsl_ModLinkVideoParam();

                            var linkParameters = new NativeMethods.Xmsl_ModLinkAudioParam();


                            captureToAVProcessorResults.AddRange(ConnectDownstreamXMSLModules(compositor, capture, captureXmslData.Handle, ref emptyVideoLinkParameters, ref linkParameters).Results);
                        }
                    }
                }
            }

            // Any failure, or an entry that is not a success such as the duplicate-link warning,
            // makes the method return the full list instead of one summary success.
            if (AggregateResult.AreAllSuccess(captureToAVProcessorResults))
            {
                return AggregateResult.Success(nameof(ConnectXMSLCaptureToDownstreamModules));
            }
            else
            {
                return new AggregateResult(captureToAVProcessorResults);
            }
        }
    }
}
