/*
 * Builds the current functional pipeline from requested modules and, where needed, the matching
 * native XMSL modules. Each creation step adds a deep clone of the requested module to
 * currentFunctionalPipeline.Modules and maps the requested ModuleID to that clone in the caller's
 * dictionary. Native handles and stream details are stored in xmslInstanceDataByModuleID under the
 * same ModuleID. The batch methods collect one Result per module and collapse to a single Success
 * only when every entry succeeded. Recorders are created in two passes: the managed clone first,
 * and the native file writer later, only for recorders set to Start that have no native entry yet.
 * Streamers also resolve their source address against the Ethernet interface chosen in their
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using SV2.Types;
using Utilities.Device.Core;
using static SV2.Device.Interface.NativeMethods;
using Utilities.Internal.Shared;
using Encoder = SV2.Types.Encoder;

namespace SV2.Device.Interface
{
    internal partial class PipelineController
    {
        /// <summary>
        /// A native compositor is created only when the processor has more than one
        /// VideoProcessorSource input or InputFailSafe is set. For example, two video sources give
        /// a compositor, while one source without fail-safe gives NoActionTaken. In that second
        /// case the clone is still added and mapped, so callers must not treat NoActionTaken as
        /// "nothing recorded". If native creation fails, nothing is added.
        /// </summary>
        private Result CreateThisProcessorModule(AVProcessor processor, Dictionary<Guid, IModule> currentModuleByNewModuleID)
        {

            if (processor == null)
            {
                Log.Error("passed-in module is null", nameof(CreateThisProcessorModule));
                return new Result(ResultValue.RequiredParameterMissingOrNull, nameof(CreateThisProcessorModule));
            }

            // Only inputs of type VideoProcessorSource count; other input kinds do not affect the
            // decision.
            var numberOfVideoSources = processor.Ins.Where(m => m is VideoProcessorSource).Count();
            if (numberOfVideoSources > 1 || processor.Settings.InputFailSafe)
            {
                NativeMethods.Xmsl_CompositorParam param = NativeConverters.ToNative(processor.Settings);
                LowLevelReturnCode ret = NativeMethods.Xmsl_CreateModule(this.lowLevelFrontEnd.SessionHandle, ref param, out ulong moduleHandle);
                if (ret == LowLevelReturnCode.Success)
                {
                    var msg = $"Xmsl_CreateModule() succeeded in creating XMSL compositor module {moduleHandle} for pipeline processor module {processor.ModuleID} using parameters [{param}]";
                    Log.Info(msg, nameof(CreateThisProcessorModule));
                    // The clone, not the caller's object, goes into the pipeline and the ID map,
                    // so later edits to the request do not change the current pipeline.
                    var currentProcessor = processor.DeepClone() as AVProcessor;
                    this.currentFunctionalPipeline.Modules.Add(currentProcessor);
                    currentModuleByNewModuleID[processor.ModuleID] = currentProcessor;

                    // The compositor handle is stored before the fail-safe step, so that step can
                    // find the compositor under this ModuleID.
                    this.xmslInstanceDataByModuleID.Add(currentProcessor.ModuleID,
                        new XmslModuleData() { Handle = moduleHandle });
                    if (processor.Settings.InputFailSafe)
                    {
                        // The outcome of the fail-safe creation is not checked here; the returned
                        // Success reflects only the compositor.
                        CreateAndLinkThisProcessorFailSafeModule(processor);
                    }
                    return new Result(ResultValue.Success, nameof(CreateThisProcessorModule), msg);
                }
                else
                {
                    var msg = $"Xmsl_CreateModule() failed to create compositor module with return code {ret} using parameters [{param}]";
                    Log.Error(msg, nameof(CreateThisProcessorModule));
                    // On this path neither the pipeline nor the caller's map receives the
                    // processor.
                    return new LowLevelResult(ret, nameof(CreateThisProcessorModule), msg);
                }
            }
            else
            {
                var currentProcessor = processor.DeepClone() as AVProcessor;
                this.currentFunctionalPipeline.Modules.Add(currentProcessor);
                currentModuleByNewModuleID[processor.ModuleID] = currentProcessor;
                var msg = $"Processor {processor.ModuleID} has {numberOfVideoSources} video source: no compositor needed";
                Log.Info(msg, nameof(CreateThisProcessorModule));

                return new Result(ResultValue.NoActionTaken, nameof(CreateThisProcessorModule), msg);
            }
        }

        /// <summary>
        /// Each module is handled on its own, so a non-Encoder entry adds an InvalidType result but
        /// does not stop the rest from being created. When any result is not a success, the
        /// returned aggregate holds all results, including the successful ones.
        /// </summary>
        private AggregateResult CreateEncoderModules(IEnumerable<IModule> modules, Dictionary<Guid, IModule> currentModuleByNewModuleID)
        {
            var results = new List<Result>();
            foreach (var m in modules)
            {
                var encoder = m as Encoder;
                if (encoder != null)
                {
                    results.Add(CreateThisEncoderModule(encoder, currentModuleByNewModuleID));
                }
                else
                {
                    var msg = $"{m.GetType().Name} #{m.ModuleID} found in module list supposed to contain only Encoder modules!";
                    Log.Error(msg, nameof(CreateEncoderModules));
                    results.Add(new Result(ResultValue.InvalidType, nameof(CreateEncoderModules), msg));
                }
            }

            if (AggregateResult.AreAllSuccess(results))
            {
                return new AggregateResult(ResultValue.Success, nameof(CreateEncoderModules));
            }
            else
            {
                return new AggregateResult(results);
            }
        }

        /// <summary>
        /// Encoders get no native module here; creating one only records the clone in the pipeline
        /// and in the caller's ID map.
        /// </summary>
        private Result CreateThisEncoderModule(Encoder module, Dictionary<Guid, IModule> currentModuleByNewModuleID)
        {
            if (module == null)
            {
                Log.Error("passed-in module is null", nameof(CreateThisEncoderModule));
                return new Result(ResultValue.RequiredParameterMissingOrNull, nameof(CreateThisEncoderModule));
            }

            Encoder encoder = module.DeepClone() as Encoder;
            this.currentFunctionalPipeline.Modules.Add(encoder);
            currentModuleByNewModuleID[module.ModuleID] = encoder;

            var resultMsg = $"Encoder #{module.ModuleID} created";
            Log.Info(resultMsg, nameof(CreateThisEncoderModule));
            return new Result(ResultValue.Success, nameof(CreateThisEncoderModule), resultMsg);
        }

        /// <summary>
        /// Follows the same per-module pattern as the encoder batch, using
        /// StreamerHelper.IsAStreamerModule to accept entries. A wrong-typed entry adds InvalidType
        /// and the loop goes on.
        /// </summary>
        private AggregateResult CreateStreamerModules(IEnumerable<IModule> modules, Dictionary<Guid, IModule> currentModuleByNewModuleID)
        {
            var results = new List<Result>();
            foreach (var m in modules)
            {
                if (StreamerHelper.IsAStreamerModule(m))
                {
                    results.Add(CreateThisStreamerModule(m, currentModuleByNewModuleID));
                }
                else
                {
                    var msg = $"{m.GetType().Name} #{m.ModuleID} found in module list supposed to contain only Streamer modules!";
                    Log.Error(msg, nameof(CreateStreamerModules));
                    results.Add(new Result(ResultValue.InvalidType, nameof(CreateStreamerModules), msg));
                }
            }

            if (AggregateResult.AreAllSuccess(results))
            {
                return new AggregateResult(ResultValue.Success, nameof(CreateStreamerModules));
            }
            else
            {
                return new AggregateResult(results);
            }
        }

        /// <summary>
        /// Returns the address the streamer should bind to, and whether it may be used. The
        /// automatic IPv4 or IPv6 markers are replaced by an address from the Lan1 or Lan2
        /// interface picked in the settings. A non-blank address is accepted only if it appears on
        /// that interface, or if the interface is Unknown. Any other interface id, or a blank
        /// result, yields false. For example, Lan2 with an explicit address not held by Lan2
        /// returns false and logs the interface's addresses.
        /// </summary>
        private bool TryResolveStreamSourceAddress(IModule streamer, out string streamSourceAddress)
        {
            StreamingProtocolSettingsBase streamBaseSettings = StreamingProtocolSettingsBase.GetStreamBaseSettings(streamer);
            bool result = false;
            streamSourceAddress = streamBaseSettings.StreamSourceAddress;
            EthernetInterfaceInformation auxInterface = null;

            // auxInterface stays null for any interface id other than Lan1 or Lan2. An automatic
            // marker then resolves to an empty string.
            if (streamBaseSettings.NetworkInterface == NetworkInterfaceId.Lan1)
            {
                auxInterface = ethernetInterface1;
            }
            else if (streamBaseSettings.NetworkInterface == NetworkInterfaceId.Lan2)
            {
                auxInterface = ethernetInterface2;
            }

            if (streamSourceAddress == StreamSourceAddressAutomatic.Ipv4)
            {
                streamSourceAddress = auxInterface?.Ipv4Address ?? string.Empty;
            }
            else if (streamSourceAddress == StreamSourceAddressAutomatic.Ipv6)
            {
                // The first IPv6 address that is not link-local is chosen. When none exists, Find
                // gives null and the ?? turns it into an empty string, so the method returns
                // false.
                streamSourceAddress = auxInterface?.Ipv6Addresses.Find(x => !IPAddressStringHelper.IsIPv6LinkLocalAddress(x)) ?? string.Empty;
            }

            if (!string.IsNullOrWhiteSpace(streamSourceAddress))
            {
                if (auxInterface != null)
                {
                    // The address is checked against the interface's IPv4 text and its list of
                    // IPv6 addresses. This also covers addresses typed in by hand rather than set
                    // by the automatic markers.
                    result = auxInterface.Ipv4Address.Contains(streamSourceAddress) || auxInterface.Ipv6Addresses.Contains(streamSourceAddress);

                    if (!result)
                    {
                        string ipAddresses = auxInterface.Ipv4Address + " " + string.Join(" ", auxInterface.Ipv6Addresses);
                        Log.Info($"TryResolveStreamSourceAddress: {streamSourceAddress} not found in list {ipAddresses}", nameof(TryResolveStreamSourceAddress));
                    }
                }
                else if (streamBaseSettings.NetworkInterface == NetworkInterfaceId.Unknown)
                {
                    result = true;
                }
            }
            return result;
        }

        private bool IsStreamSourceAddressUnavailable(IModule streamer)
        {
            // The resolved address is discarded; only whether resolution succeeded matters here.
            bool available = this.TryResolveStreamSourceAddress(streamer, out _);
            return !available;
        }

        /// <summary>
        /// Sets the ref hostname to the fully qualified domain name of the selected interface only
        /// when the settings use an automatic marker and that name resolves in DNS for the same
        /// address family. Explicit addresses, or a failed lookup, leave the caller's value
        /// unchanged.
        /// </summary>
        private void TryResolveStreamSourceHostname(IModule streamer, ref string streamSourceHostname)
        {
            StreamingProtocolSettingsBase streamBaseSettings = StreamingProtocolSettingsBase.GetStreamBaseSettings(streamer);

            string streamSourceAddress = streamBaseSettings.StreamSourceAddress;
            string fqdnDefault = this.unitIPAddress.GetFullyQualifiedDomainName(streamBaseSettings.NetworkInterface);

            if (streamSourceAddress == StreamSourceAddressAutomatic.Ipv4)
            {
                if (DnsHostLookupHelper.TryGetHostAddressesIPv4(fqdnDefault, out _))
                {
                    streamSourceHostname = fqdnDefault;
                }
            }
            else if (streamSourceAddress == StreamSourceAddressAutomatic.Ipv6)
            {
                if (DnsHostLookupHelper.TryGetHostAddressesIPv6(fqdnDefault, out _))
                {
                    streamSourceHostname = fqdnDefault;
                }
            }
        }

        /// <summary>
        /// The steps run in a fixed order, each only if the previous one succeeded: convert the
        /// settings to native NetServer parameters, then set up the net channel, then resolve the
        /// source address. After conversion and channel setup succeed, the stream information and
        /// the managed clone are always recorded, even when the interface is unavailable or native
        /// creation fails. Native data is stored only when a handle was obtained.
        /// </summary>
        private Result CreateThisStreamerModule(IModule module, Dictionary<Guid, IModule> currentModuleByNewModuleID)
        {
            if (module == null)
            {
                Log.Error("passed-in module is null", nameof(CreateThisStreamerModule));
                return new Result(ResultValue.RequiredParameterMissingOrNull, nameof(CreateThisStreamerModule));
            }

            // Checked again with Pipeline.IsAStreamerModule, so direct callers that skip the batch
            // method still get an InvalidType result for non-streamers.
            if (!Pipeline.IsAStreamerModule(module))
            {
                var msg = $"{module.GetType().Name} #{module.ModuleID} is NOT derived from the Streamer class. Module not created!";
                Log.Error(msg, nameof(CreateThisStreamerModule));
                return new Result(ResultValue.InvalidType, nameof(CreateThisStreamerModule), msg);
            }

            var netServerParams = new NativeMethods.Xmsl_NetServerParam();
            Result result = ConvertStreamerParameters(module as IInModule, ref netServerParams);
            if (result.IsSuccess)
            {
                result = SetupNetServerNetChannelForStream(module, ref netServerParams);
            }
            if (result.IsSuccess)
            {
                // The resolved address is written into the parameters even when it is invalid. It
                // is then used by the HLS folder path and by later logging.
                bool isValidNetworkInterface = this.TryResolveStreamSourceAddress(module, out var resolvedStreamSourceAddress);
                netServerParams.m_szNetInterface = resolvedStreamSourceAddress;

                // Stream information is added before, and regardless of, native creation.
                this.AddStreamInformation(module);

                // Stays 0 when the interface is unavailable; a value of 0 is later treated as "no
                // native module".
                var xmslModuleID = 0UL;
                if (isValidNetworkInterface)
                {
                    LowLevelReturnCode ret = NativeMethods.Xmsl_CreateModule(this.lowLevelFrontEnd.SessionHandle, ref netServerParams, out xmslModuleID);

                    if (ret == LowLevelReturnCode.Success)
                    {
                        string extendedParams = "none";
                        // Only RTSP streamers that are multicast-exclusive with switched routing
                        // get the multicast-only extended parameter.
                        if (module is Streamer<RTSPSettings> rtspStreamer && rtspStreamer.Settings.IsMulticastExclusive && rtspStreamer.Settings.RoutingScheme == RoutingScheme.Switched)
                        {
                            var modeStruct = new Xmsl_NetServerParamExTyped()
                            {
                                m_eType = Xmsl_ModuleType.Dst_NetServer,
                                m_oNetServerParamEx = new Xmsl_NetServerParamEx()
                                {
                                    m_uiActiveParams = NetServerExActiveParams.m_bMulticastOnly,
                                }
                            };
                            // ret is overwritten with the extended-parameter result. The returned
                            // LowLevelResult therefore reflects this call, even though the native
                            // module already exists and its handle is still stored.
                            ret = NativeMethods.Xmsl_SetModuleParamEx(xmslModuleID, ref modeStruct);
                            Log.Debug($"{nameof(NativeMethods.Xmsl_SetModuleParamEx)} returned {ret}", nameof(CreateThisStreamerModule));
                            extendedParams = modeStruct.ToString();
                        }
                        if (module is Streamer<HLSSettings> hlsStreamer)
                        {
                            var modeStruct = new Xmsl_NetServerParamExTyped()
                            {
                                m_eType = Xmsl_ModuleType.Dst_NetServer,
                                m_oNetServerParamEx = new Xmsl_NetServerParamEx()
                                {
                                    m_uiActiveParams = NetServerExActiveParams.m_bHlsFolder | NetServerExActiveParams.m_bHlsMaster,
                                    m_szHlsMaster = hlsStreamer.Settings.HlsMaster,
                                    m_szHlsFolder = Path.Combine("/var/run/nginx/", netServerParams.m_szNetInterface, "live"),
                                }
                            };
                            ret = NativeMethods.Xmsl_SetModuleParamEx(xmslModuleID, ref modeStruct);
                            Log.Debug($"{nameof(NativeMethods.Xmsl_SetModuleParamEx)} returned {ret}", nameof(CreateThisStreamerModule));
                            extendedParams = modeStruct.ToString();
                        }
                        string msg = $"Xmsl_CreateModule() succeeded in creating XMSL NetServer module {xmslModuleID} for pipeline processor module {module.ModuleID} using parameters {netServerParams} and extended parameters {extendedParams}";
                        Log.Info(msg, nameof(CreateThisStreamerModule));
                        result = new LowLevelResult(ret, nameof(CreateThisStreamerModule), msg);
                    }
                    else
                    {
                        string msg = $"Xmsl_CreateModule() failed to create network server module with return code {ret} using params:\r\n{netServerParams}";
                        Log.Error(msg, nameof(CreateThisStreamerModule));
                        result = new LowLevelResult(ret, nameof(CreateThisStreamerModule), msg);
                    }
                }
                else
                {
                    string msg = $"The selected network interface for module {module.GetType().Name} #{module.ModuleID} is unavailable. Module not created!";
                    Log.Warn(msg, nameof(CreateThisStreamerModule));
                    result = new Result(ResultValue.NetworkResolutionUnavailable, nameof(CreateThisStreamerModule), msg);
                }

                // Reached on success, native failure and unavailable interface alike, so the clone
                // is in the pipeline whatever the native outcome.
                IInModule currentModule = module.DeepClone() as IInModule;
                this.currentFunctionalPipeline.Modules.Add(currentModule);
                currentModuleByNewModuleID[module.ModuleID] = currentModule;

                if (xmslModuleID != 0)
                {
                    // Records what the native server was configured for (audio, video, frame size,
                    // pixel format, net channel port), taken from the converted parameters.
                    this.xmslInstanceDataByModuleID.Add(currentModule.ModuleID, new XmslModuleData()
                    {
                        Handle = xmslModuleID,
                        ExpectsAudio = netServerParams.m_bEnableAudio,
                        ExpectsVideo = netServerParams.m_bEnableVideo,
                        FrameSize = NativeConverters.ToManaged(netServerParams.m_oFrameSize),
                        PixelFormat = NativeConverters.ToManaged(netServerParams.m_oPixFmt),
                        NetChannelPort = netServerParams.m_uiNetChannelPort,
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same pattern as the other batches: each Recorder is created on its own, other
        /// types give InvalidType, and all results are returned when any of them is not a success.
        /// </summary>
        private AggregateResult CreateRecorderModules(IEnumerable<IModule> modules, Dictionary<Guid, IModule> currentModuleByNewModuleID)
        {
            var results = new List<Result>();
            foreach (var m in modules)
            {
                var recorder = m as Recorder;
                if (recorder != null)
                {
                    results.Add(CreateThisRecorderModule(recorder, currentModuleByNewModuleID));
                }
                else
                {
                    var msg = $"{m.GetType().Name} #{m.ModuleID} found in module list supposed to contain only Recorder modules!";
                    Log.Error(msg, nameof(CreateRecorderModules));
                    results.Add(new Result(ResultValue.InvalidType, nameof(CreateRecorderModules), msg));
                }
            }

            if (AggregateResult.AreAllSuccess(results))
            {
                return new AggregateResult(ResultValue.Success, nameof(CreateRecorderModules));
            }
            else
            {
                return new AggregateResult(results);
            }
        }

        /// <summary>
        /// Creates only the managed clone and mapping; the native file writer is made later by
        /// CreateThisXMSLRecorderModule. When recording is disabled, it returns NoActionTaken
        /// without adding the clone or the mapping.
        /// </summary>
        private Result CreateThisRecorderModule(Recorder module, Dictionary<Guid, IModule> currentModuleByNewModuleID)
        {
            if (module == null)
            {
                Log.Error("passed-in module is null", nameof(CreateThisRecorderModule));
                return new Result(ResultValue.RequiredParameterMissingOrNull, nameof(CreateThisRecorderModule));
            }
            if (this.disableRecording)
            {
                var msg = $"Xmsl_CreateModule() bypassed because recording is disabled ({module.GetType().Name} {module.ModuleID})";
                return new Result(ResultValue.NoActionTaken, nameof(CreateThisRecorderModule), msg);
            }
            if (!(module is Recorder recorder))
            {
                var msg = $"{module.GetType().Name} #{module.ModuleID} is NOT a recorder. Module not created!";
                Log.Error(msg, nameof(CreateThisRecorderModule));
                return new Result(ResultValue.InvalidType, nameof(CreateThisRecorderModule), msg);
            }

            // The pattern variable is replaced by the clone, so the pipeline holds a copy rather
            // than the requested recorder.
            recorder = module.DeepClone() as Recorder;
            this.currentFunctionalPipeline.Modules.Add(recorder);
            currentModuleByNewModuleID[module.ModuleID] = recorder;

            return new Result(ResultValue.Success, nameof(CreateThisRecorderModule));
        }

        /// <summary>
        /// Starts native file writers for recorders that need one; non-Recorder entries add
        /// InvalidType. An empty input adds a single NoActionTaken entry, so the result list is
        /// never empty when it is evaluated.
        /// </summary>
        private AggregateResult CreateXMSLRecorderModulesIfNeeded(IEnumerable<IModule> recodersModules)
        {
            var results = new List<Result>();
            foreach (var mod in recodersModules)
            {
                if (mod is Recorder recordModule)
                {
                    results.Add(this.CreateThisXMSLRecorderModuleIfNeeded(recordModule));
                }
                else
                {
                    var msg = $"Passed-in module is a {mod.GetType().Name} - expected a Recorder";
                    Log.Error(msg, nameof(CreateXMSLRecorderModulesIfNeeded));
                    results.Add(new Result(ResultValue.InvalidType, nameof(CreateXMSLRecorderModulesIfNeeded), msg));
                }
            }

            if (results.Count == 0)
            {
                results.Add(new Result(ResultValue.NoActionTaken, nameof(CreateXMSLRecorderModulesIfNeeded)));
            }

            if (AggregateResult.AreAllSuccess(results))
            {
                return new AggregateResult(ResultValue.Success, nameof(CreateXMSLRecorderModulesIfNeeded));
            }
            else
            {
                return new AggregateResult(results);
            }
        }

        private Result CreateThisXMSLRecorderModuleIfNeeded(Recorder recorderModule)
        {
            // A recorder gets a native module only when its user action is Start and no native
            // entry exists yet for its ModuleID. This keeps repeated calls from creating a second
            // file writer for the same recorder.
            if (recorderModule.Settings.UserAction == UserAction.Start && !this.xmslInstanceDataByModuleID.ContainsKey(recorderModule.ModuleID))
            {
                return this.CreateThisXMSLRecorderModule(recorderModule);
            }
            return new Result(ResultValue.NoActionTaken, nameof(CreateThisXMSLRecorderModuleIfNeeded));
        }

        /// <summary>
        /// Requires the recorder to be fed at its input by an Encoder. Stream settings are taken
        /// from that encoder chain, and the audio and video flags come from the encoder's content
        /// types. The target directory is resolved either by mounting a network share or from
        /// external storage. Drive information and free space are checked before the native file
        /// writer is created. A mounted share's token is kept on success and released on the later
        /// failure paths.
        /// </summary>
        private Result CreateThisXMSLRecorderModule(Recorder recorderModule)
        {
            Result result;
            if (this.IsRecorderFedAtInput(recorderModule))
            {
                // The upstream module must be an Encoder, because its content types decide the
                // audio and video flags.
                if (!(recorderModule.In is Encoder encoder))
                {
                    string errormsg = $"recorderModule's upstream Encoder is missing! Unable to obtain the A/V setting for the FileWriter";
                    Log.Error(errormsg, nameof(CreateThisXMSLRecorderModule));
                    return new Result(ResultValue.InvalidType, nameof(CreateThisXMSLRecorderModule), errormsg);
                }

                // Frame size and pixel format from the encoder chain feed both the native
                // parameters and the stored module data.
                result = this.GetStreamSettingsFromEncoderAndUp(recorderModule, out PixelFormat pixelFormat, out Size frameSize, out FrameRate frameRate);
                if (result.IsSuccess)
                {
                    var fileWriter = NativeConverters.ToNative(recorderModule.Settings, frameSize, pixelFormat);
                    bool audioNeeded = false;
                    bool videoNeeded = false;
                    result = this.UpdateModuleAudioVideoUsage(recorderModule, encoder.Settings.ContentTypesUsed, ref audioNeeded, ref videoNeeded);
                    if (result.IsSuccess)
                    {
                        // Flags are ORed into those already set by ToNative. For example, audio
                        // needed and video not needed adds only m_bEnableAudio.
                        fileWriter.m_oFlags |= (audioNeeded ? WriteFileParamFlags.m_bEnableAudio : 0) | (videoNeeded ? WriteFileParamFlags.m_bEnableVideo : 0);
                    }
                    else
                    {
                        return result;
                    }

                    string filePath = string.Empty;
                    // int.MinValue marks "no share mounted"; ReleaseNetworkShare relies on it to
                    // do nothing for local storage or a failed mount.
                    int networkShareToken = int.MinValue;
                    // Releases the share mounted for this recorder, when one was, on the paths that
                    // create no native module.
                    void ReleaseNetworkShare()
                    {
                        if (networkShareToken != int.MinValue)
                        {
                            this.recoderIdsNetworkShareToken.Remove(recorderModule.ModuleID);
                            this.recorderNetworkShare.Unmount(networkShareToken);
                        }
                    }
                    if (RecorderNetworkShare.IsNetworkRecordingPath(recorderModule.Settings.RecordingPath))
                    {
                        // Mount returns a result in Item1 and a token in Item2; a token of
                        // int.MinValue means the mount failed.
                        var paramReturn = recorderNetworkShare.Mount(recorderModule.Settings.RecordingPath, recorderModule.Settings.Domain);
                        networkShareToken = paramReturn.Item2;
                        if (paramReturn.Item2 != int.MinValue)
                        {
                            Log.Debug($"[Recorder] Added network token for path= {recorderModule.Settings.RecordingPath} ModuleId = {recorderModule.ModuleID}", nameof(CreateThisXMSLRecorderModule));
                            // The token is stored under the recorder's ModuleID so the share can
                            // be unmounted when the recorder is removed.
                            this.recoderIdsNetworkShareToken.Add(recorderModule.ModuleID, paramReturn.Item2);
                            filePath = this.recorderNetworkShare.GetLocalRecordingPath(recorderModule.Settings.RecordingPath);
                        }
                        else
                        {
                            // This default message is used for mount results that the switch below
                            // does not name.
                            var msg = $"Xmsl_CreateModule() not called because an unexpected reason caused the recorder network share to be unreachable.";
                            {
                                switch (paramReturn.Item1.Value)
                                {
                                    // No available share is reported as NoNetworkShareAvailable
                                    // with a warning. The other mount failures return Item1's own
                                    // value with a specific message. There is no share to release
                                    // on these paths, since the token is int.MinValue.
                                    case ResultValue.MissingValue:
                                        msg = $"Xmsl_CreateModule() not called because there is no network share available.";
                                        Log.Warn(msg, nameof(CreateThisXMSLRecorderModule));
                                        return new Result(ResultValue.NoNetworkShareAvailable, nameof(CreateThisXMSLRecorderModule), msg);

                                    case ResultValue.MountResultInvalidRecorderNetworkShare:
                                        msg = $"Xmsl_CreateModule() not called because the recording network share is invalid or unreachable.";
                                        break;

                                    case ResultValue.MountResultWriteToRecorderNetworkShareNotPermitted:
                                        msg = $"Xmsl_CreateModule() not called because writing to the recording network share is not permitted.";
                                        break;

                                    case ResultValue.MountResultAccessFailed:
                                        msg = $"Xmsl_CreateModule() not called because accessing to recorder network share has failed.";
                                        break;

                                    default:
                                        break;
                                }
                            }

                            Log.Error(msg, nameof(CreateThisXMSLRecorderModule));
                            Log.Debug("[Recorder] " + msg, nameof(CreateThisXMSLRecorderModule));
                            return new Result(paramReturn.Item1.Value, nameof(CreateThisXMSLRecorderModule), msg);
                        }
                    }
                    else
                    {
                        // For local storage the recording path is an id that external storage maps
                        // to a local directory; a blank mapping gives InvalidValue.
                        filePath = this.externalStorage.GetLocalPathFromId(recorderModule.Settings.RecordingPath);
                        if (string.IsNullOrWhiteSpace(filePath))
                        {
                            var msg = $"Xmsl_CreateModule() not called because the recording path is invalid.";
                            Log.Debug("[Recorder] " + msg + " this.externalStorage.GetLocalPathFromId for " + recorderModule.Settings.RecordingPath + " is null", nameof(CreateThisXMSLRecorderModule));
                            return new Result(ResultValue.InvalidValue, nameof(CreateThisXMSLRecorderModule), msg);
                        }
                    }

                    // If drive information cannot be read within the default timeout, any share
                    // mounted above is released before returning.
                    if (!DriveUtils.GetDriveInfo(filePath, out DriveUtils.DriveInformation driveInfo, DriveUtils.GetDriveInfoDefaultTimeout))
                    {
                        ReleaseNetworkShare();
                        return new LowLevelResult(LowLevelReturnCode.ParameterError, nameof(CreateThisXMSLRecorderModule), "Unable to retrieve drive information from path " + filePath);
                    }
                    else // min amount of storage space to start recording
                    {
                        // Recording is refused when free space is below 18,750,000 bytes. For
                        // example, 18,749,999 bytes free shows a disk-full message on the LCD,
                        // releases the share and returns NoMemory.
                        if (driveInfo.AvailableFreeSpace < 18750000L)
                        {
                            LCDController.ForceTextToLCD(this.lowLevelFrontEnd.SessionHandle, "Error on recorder", "Disk full");
                            ReleaseNetworkShare();
                            return new LowLevelResult(LowLevelReturnCode.NoMemory, nameof(CreateThisXMSLRecorderModule), $"Xmsl_CreateModule() not called because the storage does not have enough space to record.");
                        }
                    }
                    // The directory is set only after the path and space checks pass, so the
                    // native call always gets a resolved, checked path.
                    fileWriter.m_szDir = filePath;

                    LowLevelReturnCode ret = NativeMethods.Xmsl_CreateModule(this.lowLevelFrontEnd.SessionHandle, ref fileWriter, out ulong moduleHandle);
                    Log.Debug("[Recorder] fileWriter\n\t" + fileWriter.ToString(), nameof(CreateThisXMSLRecorderModule));
                    if (ret == LowLevelReturnCode.Success)
                    {
                        // The stored flags are read back from fileWriter, so they match what was
                        // actually passed to the native call.
                        this.xmslInstanceDataByModuleID.Add(recorderModule.ModuleID, new XmslModuleData()
                        {
                            Handle = moduleHandle,
                            FrameSize = frameSize,
                            PixelFormat = pixelFormat,
                            ExpectsAudio = fileWriter.m_oFlags.HasFlag(WriteFileParamFlags.m_bEnableAudio),
                            ExpectsVideo = fileWriter.m_oFlags.HasFlag(WriteFileParamFlags.m_bEnableVideo),
                        });
                        var msg = $"Xmsl_CreateModule() succeeded in creating XMSL Recorder module {moduleHandle} for pipeline module #{recorderModule.ModuleID} using parameters {recorderModule.Settings}";
                        Log.Info(msg, nameof(CreateThisXMSLRecorderModule));
                        Log.Debug("[Recorder] !!!!!!!!!!!!! C R E A T E !!!!!!!!!!!!!!!!!!!!!!!!\n\t " + msg, nameof(CreateThisXMSLRecorderModule));
                        result = new Result(ResultValue.Success, nameof(CreateThisXMSLRecorderModule), msg);
                    }
                    else
                    {
                        var msg = $"Xmsl_CreateModule() failed to create file writer module with return code {ret} using parameters [{fileWriter}]";
                        Log.Debug(msg, nameof(CreateThisXMSLRecorderModule));
                        // The share mounted for this recorder is released here when native
                        // creation fails; on success the token stays in
                        // recoderIdsNetworkShareToken for later cleanup.
                        ReleaseNetworkShare();
                        Log.Error(msg, nameof(CreateThisXMSLRecorderModule));
                        result = new LowLevelResult(ret, nameof(CreateThisXMSLRecorderModule), msg);
                    }
                }
            }
            else
            {
                // Without an active upstream capture nothing is created, and no share is mounted.
                var msg = $"Xmsl_CreateModule() not called because there is no active capture upstream of the recorder. Either captures are stopped or have no signal.";
                Log.Debug("[Recorder] " + msg, nameof(CreateThisXMSLRecorderModule));
                return new Result(ResultValue.NoActionTaken, nameof(CreateThisXMSLRecorderModule), msg);
            }

            return result;
        }
    }
}
