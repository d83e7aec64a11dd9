using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using Nito.AsyncEx;
using SV2.Types;
using Encoder = SV2.Types.Encoder;
using Utilities.Device.Core;
using Utilities.Internal.Shared;

namespace SV2.Device.Interface
{
    /// <summary>
    /// Responsible for applying the given <see cref="Pipeline"/> on the system.
    /// </summary>
    internal partial class PipelineController
    {
        #region Private Core Methods

        private AggregateResult ApplyChangesInternal(Pipeline pipeline, EncoderLocalPreview localPreview, Dictionary<string, Credentials> networkShareCredentials, Dictionary<string, Credentials> streamCredentials, bool localChanges, bool isRecordingSupported, bool disableRecording, EthernetInterfaceInformation ethernetInterface1, EthernetInterfaceInformation ethernetInterface2)
        {
            Log.Debug("[PipelineController/ApplyChangesInternal] " + (localChanges ? "(local change)" : "(external change)") + "...");

            string operationDescription = "ApplyChanges";

            pipelinePassedToApply = pipeline;

            bool ethernetInterfaceChanged = false;
            if (ethernetInterface1 != null)
            {
                // A change is any difference in the IPv4 address or in the ordered IPv6 address
                // list; SequenceEqual is order-sensitive, so the same IPv6 addresses in a
                // different order also count as a change.
                ethernetInterfaceChanged = this.ethernetInterface1 == null || this.ethernetInterface1.Ipv4Address != ethernetInterface1.Ipv4Address || !this.ethernetInterface1.Ipv6Addresses.SequenceEqual(ethernetInterface1.Ipv6Addresses);
            }
            else if (this.ethernetInterface1 != null)
            {
                // An interface that was present before and is now absent counts as a change.
                ethernetInterfaceChanged = true;
            }
            if (ethernetInterface2 != null)
            {
                // The |= keeps a change already found on the first interface; the second interface
                // can only add to the flag, never clear it.
                ethernetInterfaceChanged |= this.ethernetInterface2 == null || this.ethernetInterface2.Ipv4Address != ethernetInterface2.Ipv4Address || !this.ethernetInterface2.Ipv6Addresses.SequenceEqual(ethernetInterface2.Ipv6Addresses);
            }
            else if (this.ethernetInterface2 != null)
            {
                ethernetInterfaceChanged = true;
            }

            if (pipeline == null)
            {
                return new AggregateResult(ResultValue.Failure, operationDescription);
            }

            Log.Info("ApplyChangesInternal Begins");

            // upgrade the network interface settings of the streamers
            foreach (var module in pipeline.Modules)
            {
                if (module is Streamer<RTSPSettings> rtspStreamer)
                {
                    UpgradeNetworkInterfaceSettings(rtspStreamer.Settings);
                }
                else if (module is Streamer<RTPSettings> rtpStreamer)
                {
                    UpgradeNetworkInterfaceSettings(rtpStreamer.Settings);
                }
                else if (module is Streamer<MPEG2TSSettings> mpeg2TSStreamer)
                {
                    UpgradeNetworkInterfaceSettings(mpeg2TSStreamer.Settings);
                }
                else if (module is Streamer<SRTSettings> srtStreamer)
                {
                    UpgradeNetworkInterfaceSettings(srtStreamer.Settings);
                }
            }

            // ensure valid DNS hosts to avoid possible deadlock scenario later
            foreach (var module in pipeline.Modules)
            {
                if (module is Streamer<RTPSettings> || module is Streamer<MPEG2TSSettings> || module is Streamer<SRTSettings>)
                {
                    string unicastAddress = null;
                    string ipv6UnicastAddress = null;
                    RoutingScheme routingScheme = RoutingScheme.Unspecified;
                    bool isNetworkInterfaceIPv6 = false;

                    string[] addresses = null;

                    if (module is Streamer<RTPSettings> rtpStreamer)
                    {
                        routingScheme = rtpStreamer.Settings.RoutingScheme;
                        unicastAddress = rtpStreamer.Settings.UnicastAddress;
                        ipv6UnicastAddress = rtpStreamer.Settings.IPv6UnicastAddress;
                        isNetworkInterfaceIPv6 = rtpStreamer.Settings.IsNetworkInterfaceIPv6;
                    }
                    else if (module is Streamer<MPEG2TSSettings> mpeg2TSStreamer)
                    {
                        routingScheme = mpeg2TSStreamer.Settings.RoutingScheme;
                        unicastAddress = mpeg2TSStreamer.Settings.UnicastAddress;
                        ipv6UnicastAddress = mpeg2TSStreamer.Settings.IPv6UnicastAddress;
                        isNetworkInterfaceIPv6 = mpeg2TSStreamer.Settings.IsNetworkInterfaceIPv6;
                    }
                    else if (module is Streamer<SRTSettings> srtStreamer)
                    {
                        routingScheme = srtStreamer.Settings.RoutingScheme;
                        unicastAddress = srtStreamer.Settings.UnicastAddress;
                        ipv6UnicastAddress = srtStreamer.Settings.IPv6UnicastAddress;
                        isNetworkInterfaceIPv6 = srtStreamer.Settings.IsNetworkInterfaceIPv6;

                        // A listener accepts incoming connections instead of dialling out, so
                        // loopback addresses are used; they always pass the literal-address check
                        // and no DNS lookup happens for them.
                        if (srtStreamer.Settings.SrtConnectionMode == SrtConnectionMode.Listener)
                        {
                            unicastAddress = IPAddress.Loopback.ToString();
                            ipv6UnicastAddress = IPAddress.IPv6Loopback.ToString();
                        }
                    }

                    // NOTE: we only perform DNS check against hostnames (not IP addresses)
                    if (routingScheme == RoutingScheme.Unicast)
                    {
                        if (isNetworkInterfaceIPv6)
                        {
                            // A literal IPv6 unicast address short-circuits the check; only a
                            // hostname reaches the lookup. The resolved addresses are not used
                            // further here, only whether resolution succeeded.
                            if (!IPAddressStringHelper.IsIPv6UnicastAddress(ipv6UnicastAddress) && !DnsHostLookupHelper.TryGetHostAddressesIPv6(ipv6UnicastAddress, out addresses))
                            {
                                // Returning here leaves the running pipeline untouched, since
                                // nothing has been destroyed yet.
                                return new AggregateResult(ResultValue.Lost_Input, "ApplyChangesInternal", "DNS lookup failed for " + ipv6UnicastAddress);
                            }
                        }
                        else if (!IPAddressStringHelper.IsIPv4UnicastAddress(unicastAddress) && !DnsHostLookupHelper.TryGetHostAddressesIPv4(unicastAddress, out addresses))
                        {
                            return new AggregateResult(ResultValue.Lost_Input, "ApplyChangesInternal", "DNS lookup failed for " + unicastAddress);
                        }
                    }
                }
            }

            // Note: the pipeline copy with backup modules list is only kept locally as we don't report failover switches to the outside world
            Pipeline pipelineCopyWithBackup;
            // The passed pipeline is reduced in place, while the copy keeps the backup modules;
            // everything below that builds or connects modules works from the copy.
            Pipeline.ReducePipelineToMinimumFunctional(pipeline, out pipelineCopyWithBackup);

            // Validation runs on the reduced pipeline, so backup modules kept only in the copy are
            // not validated here.
            var violations = pipeline.Validate(IsHDCPEnabled);
            if (violations.Count > 0)
            {
                return new AggregateResult(new PipelineViolationsResult(violations, "ApplyChangesInternal"));
            }

            // The snapshots are stored only once the change analysis below will see the change, so
            // an apply that returned an error above leaves it for the next one.
            this.ethernetInterface1 = ethernetInterface1?.DeepClone() as EthernetInterfaceInformation;
            this.ethernetInterface2 = ethernetInterface2?.DeepClone() as EthernetInterfaceInformation;

            var processedModuleForwardReferenceMapping = new Dictionary<Guid, IModule>();

            // analyze pipeline changes
            HashSet<IModule> modulesToDestroy = new HashSet<IModule>();
            HashSet<IModule> modulesToCreate = new HashSet<IModule>();
            HashSet<IModule> staticModulesToDisconnect = new HashSet<IModule>();

            var results = new List<Result>();

            // Fills the three sets and the ID-to-module mapping by comparing the running pipeline
            // with the requested one; every later stage reads only these collections.
            AnalyzePipelineChanges(currentFunctionalPipeline, pipelineCopyWithBackup, processedModuleForwardReferenceMapping, modulesToDestroy, modulesToCreate, staticModulesToDisconnect, streamCredentials, isRecordingSupported, disableRecording, ethernetInterfaceChanged);

            // Share credentials are refreshed before recorder analysis so that analysis and later
            // recorder creation see the new values.
            results.AddRange(recorderNetworkShare.UpdateCredentials(networkShareCredentials).Results);

            // Update cached values
            this.streamCredentials.UpdateCredentials(streamCredentials);
            this.disableRecording = disableRecording;
            this.isRecordingSupported = isRecordingSupported;

            // Recorder analysis adds to the same sets filled above, so it must run before any
            // disconnect or destroy step reads them.
            var recorderChangesResult = AnalyzeRecoderChanges(currentFunctionalPipeline, pipelineCopyWithBackup,
                processedModuleForwardReferenceMapping, modulesToDestroy, modulesToCreate, staticModulesToDisconnect,
                networkShareCredentials, localChanges);

            results.AddRange(recorderChangesResult.Results);

            // Must do this *before* we disconnect since disconnecting causes the underlying output to go away...
            UpdateAVProcessorFailsafeBeforeNewPipeline(currentFunctionalPipeline, pipelineCopyWithBackup, modulesToDestroy);

            // Disconnect downstream inputs of any *processor sources (because we're going to delete them) so that decoders keep on goin...
            // Disconnect these streamers and recorders (because we're going to delete them) so that encoders keep on goin...
            var result = DisconnectProcessorSources(staticModulesToDisconnect.Where(m => m is VideoProcessorSource || m is AudioProcessorSource));
            results.AddRange(result.Results);

            // Only streamers and recorders that stay alive are disconnected here; those scheduled
            // for destruction are removed later, after their events are raised.
            result = DisconnectStreamersAndRecorders(staticModulesToDisconnect.Where(m => m is Recorder || StreamerHelper.IsAStreamerModule(m)));
            results.AddRange(result.Results);

            // Disconnect anlog audio outputs for tracked streamers/recorders...
            result = DisconnectAnalogAudioOutputs(staticModulesToDisconnect.Where(m => m is AnalogAudioOutput));
            results.AddRange(result.Results);

            // Delete analog audio outputs
            result = DestroyModules(modulesToDestroy.Where(m => m is AnalogAudioOutput));
            results.AddRange(result.Results);

            // Destroy capture modules
            result = DestroyModules(modulesToDestroy.Where(m => Pipeline.IsACaptureModule(m)));
            results.AddRange(result.Results);

            // Destroy processor sources
            result = DestroyModules(modulesToDestroy.Where(m => m is VideoProcessorSource || m is AudioProcessorSource));
            results.AddRange(result.Results);

            // Delete VideoProcessors
            result = DestroyModules(modulesToDestroy.Where(m => m is AVProcessor));
            results.AddRange(result.Results);

            // AAC audio settings may need to be reset when the encoder is deleted, so inform the local preview about any overrides
            var encoders = modulesToDestroy.Where(m => m is Encoder).ToList();
            foreach (var encoder in encoders)
            {
                // Both override flags are sent as false so the local preview drops any AAC bitrate
                // or profile override tied to the destroyed encoder.
                AudioSettingsOverridden?.Invoke(this, new AudioSettingsOverrideEventArgs(new EncoderInformation { EncoderModuleID = encoder.ModuleID, IsAudioBitrateOverridden = false, IsAudioAACProfileOverridden = false }));
            }

            // Delete encoders
            result = DestroyModules(encoders);
            results.AddRange(result.Results);

            // Delete static streamers
            var streamers = modulesToDestroy.Where(m => StreamerHelper.IsAStreamerModule(m));
            foreach (var streamer in streamers)
            {
                // Enable "Waiting for application to apply settings"
                StreamActionChanged?.Invoke(this, new StreamerActionEventArgs(streamer.ModuleID, false));
            }
            var staticRecorders = modulesToDestroy.Where(m => m is Recorder);
            foreach (var recorder in staticRecorders)
            {
                // Enable "Waiting for application to apply settings"
                RecorderStateChanged?.Invoke(this, new RecorderEventArgs(recorder.ModuleID, false, ((Recorder)recorder).Settings.IsRecordingScheduled, true));
            }

            result = DestroyModules(streamers);
            results.AddRange(result.Results);

            // Delete static recorders
            result = DestroyModules(staticRecorders);
            results.AddRange(result.Results);

            // create capture modules
            result = CreateCaptureModules(modulesToCreate.Where(m => Pipeline.IsACaptureModule(m)), processedModuleForwardReferenceMapping);
            results.AddRange(result.Results);

            Log.Debug("Trying to create capture modules - signal might be present now...");

            // Recreate any broken XML-based capture modules
            result = CreateXMSLCaptureModulesIfNeeded(pipelineCopyWithBackup.Modules.Where(m => Pipeline.IsACaptureModule(m)));
            results.AddRange(result.Results);

            // create the processors
            result = CreateProcessorModules(modulesToCreate.Where(m => m is AVProcessor), processedModuleForwardReferenceMapping);
            results.AddRange(result.Results);

            // create encoders
            result = CreateEncoderModules(modulesToCreate.Where(m => m is Encoder), processedModuleForwardReferenceMapping);
            results.AddRange(result.Results);

            // create streamers           
            result = CreateStreamerModules(modulesToCreate.Where(m => m is Streamer<RTSPSettings>), processedModuleForwardReferenceMapping);
            results.AddRange(result.Results);

            result = CreateStreamerModules(modulesToCreate.Where(m => m is Streamer<MPEG2TSSettings>), processedModuleForwardReferenceMapping);
            results.AddRange(result.Results);

            result = CreateStreamerModules(modulesToCreate.Where(m => m is Streamer<SRTSettings>), processedModuleForwardReferenceMapping);
            results.AddRange(result.Results);

            result = CreateStreamerModules(modulesToCreate.Where(m => m is Streamer<RTMPSettings>), processedModuleForwardReferenceMapping);
            results.AddRange(result.Results);

            result = CreateStreamerModules(modulesToCreate.Where(m => m is Streamer<RTPSettings>), processedModuleForwardReferenceMapping);
            results.AddRange(result.Results);

            result = CreateStreamerModules(modulesToCreate.Where(m => m is Streamer<HLSSettings>), processedModuleForwardReferenceMapping);
            results.AddRange(result.Results);

            // create static recorders
            result = CreateRecorderModules(modulesToCreate.Where(m => m is Recorder), processedModuleForwardReferenceMapping);

            results.AddRange(result.Results);

            // create analog audio outputs
            result = CreateAnalogAudioOutputModules(modulesToCreate.Where(m => m is AnalogAudioOutput), processedModuleForwardReferenceMapping);
            results.AddRange(result.Results);

            // create new listings for any new processor sources
            foreach (var module in modulesToCreate.Where(m => m is VideoProcessorSource || m is AudioProcessorSource))
            {
                // Processor sources have no separate creation step; a clone is listed in the
                // running pipeline and mapped so that the connection step can find it by ID.
                var moduleCopy = module.DeepClone() as IModule;
                currentFunctionalPipeline.Modules.Add(moduleCopy);
                processedModuleForwardReferenceMapping[module.ModuleID] = moduleCopy;
            }

            // reconnect the pipeline
            result = ConnectPipelineFollowingReference(pipelineCopyWithBackup, processedModuleForwardReferenceMapping);
            results.AddRange(result.Results);

            // Determine if any static modules were created and connected via XMSL recorders
            // Note: this is difficult since we must perform XML injection *before* starting the pipelines
            HashSet<IModule> recordersWithPipelineInput = new HashSet<IModule>();
            HashSet<IModule> recordersWithoutPipelineInput = new HashSet<IModule>();
            foreach (var module in pipelineCopyWithBackup.Modules.Where(m => m is Recorder))
            {
                // Recorders are split by whether they have live input after connection; only fed
                // recorders get XMSL instances, the rest are torn down below.
                if (IsRecorderFedAtInput(module as Recorder))
                {
                    recordersWithPipelineInput.Add(module);
                }
                else
                {
                    recordersWithoutPipelineInput.Add(module);
                }
            }

            // XMSL recorders are created, connected and given their user actions before the
            // failsafe is stopped, because the XML injection must happen before the pipelines
            // start.
            result = CreateXMSLRecorderModulesIfNeeded(recordersWithPipelineInput);
            results.AddRange(result.Results);

            // connect XMSL modules, if any
            result = ConnectXMSLFollowingPipeline(currentFunctionalPipeline);
            results.AddRange(result.Results);

            // apply any user actions (currently, only start recording, or stop recording possible) on XMSL modules
            result = ApplyUserActionToXMSLFollowingPipeline(currentFunctionalPipeline);
            results.AddRange(result.Results);

            // The failsafe is stopped only after capture has been recreated and connected.
            StopAVProcessorFailsafeWhenCaptureAvailable(currentFunctionalPipeline);

            DestroyXMSLModules(recordersWithoutPipelineInput);

            // Enable "Waiting for application to apply settings"
            foreach (var module in recordersWithoutPipelineInput)
            {
                // No final flag is passed here, unlike the destroy step above.
                RecorderStateChanged?.Invoke(this, new RecorderEventArgs(module.ModuleID, false, ((Recorder)module).Settings.IsRecordingScheduled, null));
            }

            // Update recording state for static recorders
            foreach (var module in pipelineCopyWithBackup.Modules.Where(m => m is Recorder))
            {
                // Disable "Waiting for application to apply settings"
                var hasModule = xmslInstanceDataByModuleID.TryGetValue(module.ModuleID, out XmslModuleData xmslInstanceData);

                // A recorder counts as active only while at least one of its files is open.
                bool xmslRecorderActive = xmslRecorderActive = recorderFileOpenCountByModuleHandle.Any(m => m.Value.Item2.ModuleID == module.ModuleID);

                bool? isRecordingEnabled = null;
                if (!xmslRecorderActive)
                {
                    // Since this flag normally awaits the first recorded file to be opened we will set the status to false if there is no instance running.
                    // This can happen when we link a culprit XMSL recorder back to its invalid instance.
                    isRecordingEnabled = false;
                }

                // The first state is true only when an XMSL instance exists and its handle has an
                // open-file entry; isRecordingEnabled stays null while active, leaving the last
                // reported value in place.
                RecorderStateChanged?.Invoke(this, new RecorderEventArgs(module.ModuleID, hasModule && recorderFileOpenCountByModuleHandle.ContainsKey(xmslInstanceData.Handle), ((Recorder)module).Settings.IsRecordingScheduled, isRecordingEnabled));
            }

            // cleanup local preview
            // Not strictly required but can never hurt to do this.
            // Sometimes dynamic XMSL modules are only created for static recorder situations which makes for a strange local preview layout.
            CleanupPipelineAfterApply(currentFunctionalPipeline);

            Log.Info("PerformLocalPreviewPostApplyProcessing Begins...");

            // process local preview
            results.Add(PerformLocalPreviewPostApplyProcessing(localPreview, pipelinePassedToApply));

            Log.Info("PerformLocalPreviewPostApplyProcessing Ends");

            // cache local copy of local preview
            localPreviewPassedToApply = (localPreview?.DeepClone() ?? new EncoderLocalPreview(lowLevelFrontEnd.DeviceInformation.m_szSerialNumber)) as EncoderLocalPreview;

            Log.Info("ApplyChangesInternal Ends");

            // Any non-success result returns the full list so the caller sees every stage's
            // outcome; stages keep running after individual failures.
            return AggregateResult.AreAllSuccess(results) ? new AggregateResult(ResultValue.Success, operationDescription) : new AggregateResult(results);
        }

        /// <summary>
        /// Removes modules whose upstream roots include neither a capture module nor an
        /// input-failsafe processor, then drops stream credentials for streamers no longer present.
        /// </summary>
        private void CleanupPipelineAfterApply(Pipeline currentFunctionalPipeline)
        {
            // Filter out any modules left in the pipeline that are not connected to an encoder,
            // streamer or recorder, can happen if we had an issue setting up one of our downstream
            // modules. We do not want to have a module preview left in the pipeline that is sitting there doing nothing.
            var modulesToRemoveFromPipeline = new List<IModule>();
            foreach (var fromModule in currentFunctionalPipeline.Modules)
            {
                var rootModules = new List<IModule>();
                // Roots are collected per module by walking upstream; a module without upstream
                // links is its own root only if the helper adds it.
                GetUpstreamRootModules(fromModule, rootModules);

                var captureModule = rootModules.FirstOrDefault(m => Pipeline.IsACaptureModule(m));
                var bypassProcessor = rootModules.FirstOrDefault(m =>
                {
                    var avProcessor = m as AVProcessor;
                    // A processor with input failsafe keeps producing output without capture, so
                    // it counts as a valid root.
                    return avProcessor?.Settings?.InputFailSafe == true;
                });

                if (captureModule == null && bypassProcessor == null)
                {
                    modulesToRemoveFromPipeline.Add(fromModule);
                }
            }

            // Destroyed in a second loop so the module collection is not changed while it is being
            // enumerated.
            foreach (var module in modulesToRemoveFromPipeline)
            {
                DestroyModule(module);
            }

            // Don't contare stale streaming credentials for the next pipeline
            var streamModules = new List<IModule>(currentFunctionalPipeline.Modules.Where(m => m is Streamer<RTMPSettings> || m is Streamer<RTSPSettings> || m is Streamer<SRTSettings>));
            this.streamCredentials.Cleanup(streamModules);
        }
        #endregion
    }
}
