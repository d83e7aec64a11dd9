using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// Device Audio/Video processing pipeline configuration.
    /// See the Garvevik 6100 Series documentation (Garvevik 6100 Series.html), sections
    /// "Audio/video processing pipeline" and "Garvevik 6100 Series encoder devices pipeline".
    /// </summary>
    [Serializable]
    [DataContract]
    [Api("Device Audio/Video processing pipeline configuration. See the Garvevik 6100 Series documentation (Garvevik 6100 Series.html), sections \"Audio/video processing pipeline\" and \"Garvevik 6100 Series encoder devices pipeline\".")]
    public class Pipeline : PipelineBase, IDeepCloneable
    {
        /// <summary>
        /// Determines if a module is a capture module or not.
        /// </summary>
        /// <param name="module">The module to consider.</param>
        /// <returns>True if <paramref name="module"/> is a capture module, false otherwise.</returns>
        public static bool IsACaptureModule(IModule module)
        {
            if (module == null)
            {
                throw new ArgumentNullException((nameof(module)));
            }
            return module is VideoCapture || module is AudioCapture // digital audio capture
                || module is AnalogAudioCapture // analog audio capture
                || module is MicrophoneCapture; // microphone capture
        }

        /// <summary>
        /// Determines if a module is an audio capture module or not. 'Audio' capture modules are modules
        /// that do not capture video but either digital audio or analog audio.
        /// </summary>
        /// <param name="module">The module to consider.</param>
        /// <returns>True if <paramref name="module"/> is an audio capture module, false otherwise.</returns>
        public static bool IsAnAudioCaptureModule(IModule module)
        {
            if (module == null)
            {
                throw new ArgumentNullException((nameof(module)));
            }
            return module is AudioCapture // digital audio capture
                || module is AnalogAudioCapture // analog audio capture
                || module is MicrophoneCapture; // microphone capture
        }

        /// <summary>
        /// Determines if a module is an analog audio capture module or not.
        /// </summary>
        /// <param name="module">The module to consider.</param>
        /// <returns>True if <paramref name="module"/> is an analog audio capture module, false otherwise.</returns>
        public static bool IsAnAnalogAudioCaptureModule(IModule module)
        {
            if (module == null)
            {
                throw new ArgumentNullException((nameof(module)));
            }
            return module is AnalogAudioCapture // analog audio capture
                || module is MicrophoneCapture; // microphone capture
        }

        /// <summary>
        /// Determines if a module is a streamer module or not.
        /// </summary>
        /// <param name="module">The module to consider.</param>
        /// <returns>True if <paramref name="module"/> is a streamer module, false otherwise.</returns>
        public static bool IsAStreamerModule(IModule module)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }
            Type moduleType = module.GetType();
            return moduleType.IsConstructedGenericType
                && moduleType.GetGenericTypeDefinition() == typeof(Streamer<>);
        }

        /// <summary>
        /// Gets the port index from a capture module. Port indexes are numerically sequential
        /// based on a module's base class type and start at zero.
        /// 
        /// For example:
        /// 1. A VideoCapture can have a value of 0, 1 and 2 for its PortIndex property
        /// 2. A MicrophoneCapture can have a value of 0 for its PortIndex property
        /// 3. An AnalogAudioCapture can have a value of 0 and 1 for its PortIndex property
        /// 3. An AudioCapture can have a value of 0 for its PortIndex property
        /// 
        /// </summary>
        /// <param name="module">The capture module to consider. The module must be one of VideoCapture, AudioCapture,
        /// AnalogAudioCapture or MicrophoneCapture or an exception will be thrown.</param>
        /// <returns>The port index of the passed-in capture module.</returns>
        public static int GetCapturePortIndex(IModule module)
        {
            if(module == null)
            {
                throw new ArgumentNullException((nameof(module)));
            }
            VideoCapture vc = module as VideoCapture;
            AudioCapture ac = module as AudioCapture;
            AnalogAudioCapture aac = module as AnalogAudioCapture;
            MicrophoneCapture mc = module as MicrophoneCapture;
            // Each cast yields null unless the module is that exact capture type, so the chain of
            // null-coalescing operators picks the port of whichever one matched; -1 is reached
            // only when none matched, and is then reported as a non-capture module. For example, a
            // MicrophoneCapture on port 0 leaves vc, ac and aac null and yields 0.
            int portIndex = vc?.PortIndex ?? ac?.PortIndex ?? aac?.PortIndex ?? mc?.PortIndex ?? -1;
            // A genuine capture module always carries a port index of zero or more, so a negative
            // value can only mean the type did not match.
            if(portIndex < 0)
            {
                throw new ArgumentException($"Passed-in module isn't a capture module but is of type " +
                    $"{module.GetType().Name}");
            }
            return portIndex;
        }

        /// <summary>
        /// Reduces a pipeline's tree of elements to a minimum tree that is still valid, minimum, and functional.
        /// Although each pipeline is functional and valid, there is no concept of what is "better" when there are pipeline
        /// or the same type. 
        /// 
        /// 'Functional' in this case means that this method will try to find higher quality Processor -> Encoder -> Recorder
        /// or Processor -> Encoder -> Streamer trees.
        /// </summary>
        /// <param name="initialPipeline">The pipeline to reduce recursively and validate.</param>
        /// <param name="reducedPipeline">The reduced pipeline if one can be incrementally found.</param>
        /// <returns>True if an incremental pipeline was possible and therefore it can be found in 
        /// <paramref name="reducedPipeline"/>, false otherwise.
        /// The returned pipeline from this method is always valid and complete.</returns>
        public static bool ReducePipelineToMinimumFunctional(Pipeline initialPipeline, out Pipeline reducedPipeline)
        {
            // Reduction reads the whole module graph of the initial pipeline, and that pipeline is
            // never modified here; every change is made on a deep clone further down.
            initialPipeline.ThrowIfFrozen();
            bool bIsIncremental = false;
            // Use a set to track all our module IDs that will go into our pipeline
            // Modules referenced by ID in this list will be explicitly kept, module
            // without an ID will be removed in a cloned pipeline
            HashSet<Guid> idsToKeep = new HashSet<Guid>();
            // For all our AVProcessors
            var processors = initialPipeline.Modules
                .Where(m => m is AVProcessor);
            foreach (IModule module in processors)
            {
                AVProcessor processor = (AVProcessor)module;               
                // Keep a list of source and encoder module IDs to later decide if we should keep this processor
                List<Guid> processorSourceIds = new List<Guid>();
                List<Guid> processorEncoderOutputIds = new List<Guid>();
                // Figure out the modules that are connected to the processor downstream
                foreach (IModule processorSource in processor.Ins)
                {
                    // A processor source counts only when it is wired straight to a capture module
                    // of the matching media kind. Both the source and its capture are recorded so
                    // that the reduced pipeline keeps the whole capture-to-processor path.
                    VideoProcessorSource videoProcessorSource = processorSource as VideoProcessorSource;
                    if(videoProcessorSource != null && videoProcessorSource.In as VideoCapture != null)
                    {
                        processorSourceIds.Add(videoProcessorSource.ModuleID);
                        processorSourceIds.Add(videoProcessorSource.In.ModuleID);
                    }
                    // Audio sources accept any of the three audio capture kinds: digital, analog
                    // or microphone.
                    AudioProcessorSource audioProcessorSource = processorSource as AudioProcessorSource;
                    if(audioProcessorSource != null && (audioProcessorSource.In is AudioCapture 
                        || audioProcessorSource.In is AnalogAudioCapture || audioProcessorSource.In is MicrophoneCapture))
                    {
                        processorSourceIds.Add(audioProcessorSource.ModuleID);
                        processorSourceIds.Add(audioProcessorSource.In.ModuleID);
                    }
                }
                // Figure out the modules that this processor is connected to upstream
                foreach (IModule tmpModule in processor.Outs)
                {
                    // An encoder is kept only together with at least one downstream recorder or
                    // streamer. An encoder with no outputs produces no media, so it adds nothing
                    // to the chain.
                    Encoder encoder = tmpModule as Encoder;
                    if(encoder != null)
                    {
                        var encoderOutputModuleIds = encoder.Outs.Select(o => o.ModuleID);
                        // The encoder's own ID is added only when it has outputs. This keeps
                        // dangling encoders out of the kept set even when their processor is kept.
                        if(encoderOutputModuleIds.Count() > 0)
                        {
                            processorEncoderOutputIds.AddRange(encoderOutputModuleIds);
                            processorEncoderOutputIds.Add(encoder.ModuleID);
                        }
                    }
                    // No support for ProcessorDestination modules yet
                }
                // Determine if we keep this processor or not. This decision will have a bearing on which
                // of its input modules will be kept, but the more generic algorithm we execute stage after
                // a last will keep or not every of these modules but process each of them differently.
                // Algorithm: if we have at least one source for the processor and one destination for
                // it too. This is all that's required for a minimum pipeline.
                if(processorSourceIds.Count > 0 && processorEncoderOutputIds.Count > 0)
                {
                    idsToKeep.UnionWith(processorEncoderOutputIds);
                    idsToKeep.UnionWith(processorSourceIds);
                    // Add processor
                    idsToKeep.Add(processor.ModuleID);
                }
                // When a processor that can pass-thru, this is where we would trace the connections
                // coming out of a ProcessorSource module and through the ProcessorDestination module / etc.
            }
            // Figure out our analog audio outputs and keep a track of their source's ID
            var analogAudioOutputs = initialPipeline.Modules
                .Where(m => m is AnalogAudioOutput);
            // Analog audio outputs are kept on their own, independent of any processor, as long as
            // something feeds them. Only the output and its direct input are kept, not anything
            // further upstream of that input.
            foreach (IModule module in analogAudioOutputs)
            {
                AnalogAudioOutput analogAudioOutput = (AnalogAudioOutput)module;
                if(analogAudioOutput.In != null)
                {
                    idsToKeep.Add(analogAudioOutput.ModuleID);
                    idsToKeep.Add(analogAudioOutput.In.ModuleID);
                }
            }
            // Clone the pipeline if something can be reduced               
            if (initialPipeline.Modules.Count() == idsToKeep.Count())
            {
                // We are already minimum, return a clone of initialPipeline
                reducedPipeline = initialPipeline.DeepClone() as Pipeline;
            }
            else
            {
                // Links are cut on the clone rather than the original, so the caller's pipeline
                // stays untouched whatever this method returns.
                reducedPipeline = initialPipeline.DeepClone() as Pipeline;
                // Gather the modules to remove
                List<IModule> modulesToRemove = new List<IModule>();
                // Removal is deferred to a second loop because removing from Modules while
                // enumerating it would invalidate the enumerator.
                foreach (IModule module in reducedPipeline.Modules)
                {
                    bool bKeepModule = false;
                    // A null entry is never kept, because bKeepModule stays false; it is queued
                    // for removal like any module that was not selected.
                    if(module == null)
                    {
                        // No one should ever have gotten to create such a pipeline in the first place, but
                        // still we must check for this to avoid a crash in the loop.
                        Console.WriteLine($"{nameof(Pipeline)}.{nameof(ReducePipelineToMinimumFunctional)}: module is null.");
                    }
                    else
                    {
                        bKeepModule = idsToKeep.Contains(module.ModuleID);
                    }
                    if (bKeepModule)
                    {
                        // Disconnect everything that's connected to this module that won't be kept
                        if (module is IInModule inModule && inModule.In != null && !idsToKeep.Contains(inModule.In.ModuleID))
                        {
                            inModule.In = null;
                        }
                        if (module is IInModules inModules && inModules.Ins != null)
                        {
                            RemoveUnrequiredLinks(inModules.Ins, idsToKeep);
                        }
                        if (module is IOutModule oneOutModule && oneOutModule.Out != null && !idsToKeep.Contains(oneOutModule.Out.ModuleID))
                        {
                            oneOutModule.Out = null;
                        }
                        if (module is IOutModules multipleOutModules && multipleOutModules.Outs != null)
                        {
                            RemoveUnrequiredLinks(multipleOutModules.Outs, idsToKeep);
                        }
                    }
                    else
                    {
                        modulesToRemove.Add(module);
                    }
                }
                // Remove the module that are not referenced by other modules anymore
                foreach (IModule module in modulesToRemove)
                {
                    reducedPipeline.Modules.Remove(module);
                }
                // Set that the pipeline is incremental
                bIsIncremental = true;
            }
            // Done!
            return bIsIncremental;
        }

        /// <summary>
        /// <para>
        /// Validates a pipeline configuration against the rules detailed below and returns a list containing
        /// the errors. If the list is empty, then no error were found.
        /// </para>
        /// <para>
        /// What's validated:
        /// 1. No pipeline module is null
        /// 2. No pipeline module collection (a list of something) is empty
        /// 3. All modules are referenced in the module list
        /// 4. Connections are respecting _base_ API constraints and device capabilities. Ideally
        /// what's outlined here is still a subset of what the device supports, custom devices may
        /// further add stricter constraints.
        /// 5. All module IDs are unique. Every module in a pipeline has a unique GUID-based ID.
        /// 6. Every video processor has at least one VideoProcessorSource module connected downstream
        /// 7. Every audio processor has one or more AudioProcessorSource connected downstream
        /// 8. Every video processor and audio processor have one or more Encoder module connected upstream
        /// 9. Each AudioProcessorSource is connected to a capture module directly (AudioCapture for digital audio,
        /// MicrophoneCapture or AnalogAudioCapture for analog audio).
        /// 10. Each AudioProcessorSource is also connected to a VideoProcessorSource module directly
        /// 11. Every encoder has one or more Recorder or Streamer (regardless the type) connected downstream
        /// 12. Each AVProcessor has only one AudioProcessorSource.
        /// 13. All VideoCapture(s) use a valid PixelFormat (not YUV400_8bits or YUV400_10bits)
        /// </para>
        /// <para>
        /// Here are the more complex contraints for elements to connect to the same element:
        /// 1. VideoCapture:
        /// - Video Processors: up to as many video processors as exist in the pipeline design
        /// - MPEG2TS Encoder: null
        /// 2. AudioCapture, MicrophoneCapture and AnalogAudioCapture:
        /// - Audio Processors: up to as many audio processors as exist in the pipeline design
        /// - Audio Encoder: null
        /// 3. VideoProcessor:
        /// - VideoProcessorSource -> VideoEncoder: can connect to multiple VideoProcessorSource, can connect to multiple video
        /// encoders
        /// 4. AudioProcessor:
        /// - AudioProcessorSource -> AudioEncoder: can connect to multiple AudioProcessorSource, can connect to multiple audio
        /// encoders
        /// 5. MPEG2TSEncoderSettings:
        /// - RTP: null
        /// - RTSP: null
        /// - RTMP: null
        /// - SRT: null
        /// - HLS: null
        /// - HTTP Server: one TS stream per HTTP server
        /// - HTTP PUT: one TS stream per HTTP server
        /// 6. FMP4EncoderSettingsGroup:
        /// - RTP: null
        /// - RTSP: null
        /// - RTMP: null
        /// - SRT: null
        /// - HLS: null
        /// - HTTP Server: one FMP4 stream per HTTP server
        /// - HTTP PUT: one FMP4 stream per HTTP server
        /// </para>
        /// <para>
        /// This function only verifies the pipeline as a whole, not the content of each and every
        /// module in it. Most parameters will be validated at 'set' time if they include an invalid
        /// value, but constraints involving parameters from different modules of course cannot be verified.
        /// </para>
        /// <para>
        /// Note that on a live device, the server handling pipeline changes request may also refuse a pipeline
        /// request because that setting is not supported on the device. This validation is not meant to be a replacement
        /// but rather a way to catch high-level logic issues.
        /// </para>
        /// </summary>
        /// <returns>A (possibly empty) list of rules that the pipeline is against.</returns>
        [Obsolete("Use Validate(bool bIsHdcpEnabled) instead.")]
        public List<PipelineViolation> Validate()
        {
            // Kept for existing callers; it validates without the copy-protection streamer and
            // recorder rule.
            return Validate(false);
        }
        /// <summary>
        /// Every check runs even after an earlier one fails, so the caller receives all violations
        /// in a single pass. The order only affects the order of entries in the returned list. An
        /// empty list means no rule was broken.
        /// </summary>
        public List<PipelineViolation> Validate(bool bIsHdcpEnabled)
        {
            ThrowIfFrozen();
            var violations = new List<PipelineViolation>();
            // ID uniqueness is checked first. Later checks that report module IDs are only
            // unambiguous when the IDs are unique.
            CheckUniqueModuleIDs(ref violations);
            // Pipeline elements that cannot be part of the same processor
            CheckUniqueCapturePorts(ref violations, Modules.Where(m => m is VideoCapture));
            CheckUniqueCapturePorts(ref violations, Modules.Where(m => m is AudioCapture || m is AnalogAudioCapture ||
                m is MicrophoneCapture));
            CheckUniqueOutputPorts(ref violations, Modules.Where(m => m is AnalogAudioOutput));
            CheckNullModuleCollections(ref violations);
            CheckAllModulesReferenced(ref violations);
            CheckConnectionConstraints(ref violations);
            CheckProcessorsHaveSources(ref violations);
            CheckProcessorsAreConnectedDownstream(ref violations);
            CheckProcessorSourcesHaveInputs(ref violations);
            CheckEncodersHaveRecordersOrStreamers(ref violations);
            CheckProcessorsHaveNoMoreThanOneAudioProcessorSource(ref violations);
            CheckVideoCapturesUseValidPixelFormat(ref violations);
            CheckRecordingOptionsConstraints(ref violations);
            // The copy-protection rule only applies when the caller says copy protection is active
            // on the source; otherwise recorders and these streamer types are allowed.
            if(bIsHdcpEnabled)
            {
                CheckHDCPCompatibilityForRecordersOrStreamers(ref violations);
            }
            return violations;
        }

        /// <summary>
        /// Verifies a pipeline configuration against a HDCP DRM related rule.
        /// </summary>
        /// <param name="violations">The violation list - may be empty.</param>
        /// <returns>True if all clear.</returns>
        private bool CheckHDCPCompatibilityForRecordersOrStreamers(ref List<PipelineViolation> violations)
        {
            // Pretty simple - fail if we find any contradictions
            bool bRet = true;
            // Streamers are found by generic type definition, so any Streamer<T> is visited and
            // then matched against the specific settings types below.
            foreach (IModule module in Modules.Where(m => StreamerHelper.IsAStreamerModule(m)))
            {
                if (module is Streamer<MPEG2TSSettings>)
                {
                    bRet = false;
                    violations.Add(new PipelineViolation(PipelineRule.NotHDCPCompatible, module.ModuleID));
                }
                else
                {
                    Streamer<SRTSettings> srtStreamer = module as Streamer<SRTSettings>;
                    if(srtStreamer != null)
                    {
                        bRet = false;
                        violations.Add(new PipelineViolation(PipelineRule.NotHDCPCompatible, module.ModuleID));
                    }
                    else
                    {
                        Streamer<RTMPSettings> rtmpStreamer = module as Streamer<RTMPSettings>;
                        if (rtmpStreamer != null)
                        {
                            bRet = false;
                            violations.Add(new PipelineViolation(PipelineRule.NotHDCPCompatible, module.ModuleID));
                        }
                        else
                        {
                            Streamer<HLSSettings> hlsStreamer = module as Streamer<HLSSettings>;
                            if (hlsStreamer != null)
                            {
                                bRet = false;
                                violations.Add(new PipelineViolation(PipelineRule.NotHDCPCompatible, module.ModuleID));
                            }
                        }
                    }
                }
            }
            // Any recorder at all breaks the rule when copy protection is on, whatever it is
            // connected to.
            foreach (IModule module in Modules.Where(m => m is Recorder))
            {
                bRet = false;
                violations.Add(new PipelineViolation(PipelineRule.NotHDCPCompatible, module.ModuleID));
            }
            return bRet;
        }

        /// <summary>
        /// Performs a 'functional' equality check against another pipeline instance.
        /// This method is not the same as an equality check. 'Functional' refers to whether 2 
        /// pipelines lead to the same media output from the Garvevik 6100 device. If so, they are still
        /// functionally equal. Functional pipelines only need modules of the relevant chain. That means that
        /// the encoders connected directly to the capture or processors connected directly to capture are not
        /// taken into account. Once reduced to the minimum functional version, equality check is performed against
        /// modules we find based off of all the encoders with the same settings.
        /// </summary>
        /// <param name="other">The pipeline to consider.</param>
        /// <returns>True if pipelines are the same, false otherwise.</returns>
        public bool IsFunctionnallyEquals(Pipeline other)
        {
            // Both pipelines are first reduced to their functional core, so modules that produce
            // no output (for example an encoder without recorders or streamers) have no effect on
            // the comparison.
            ThrowIfFrozen();
            if(other == null)
            {
                // A null pipeline is never functionally equal to this one.
                return false;
            }
            // Reduce the pipelines to their most minimum functional state            
            Pipeline reducedPipeline1, reducedPipeline2;
            ReducePipelineToMinimumFunctional(this, out reducedPipeline1);
            ReducePipelineToMinimumFunctional(other, out reducedPipeline2);
            // Verify the captures
            var captures1 = new Dictionary<int, VideoCapture>();
            var captures2 = new Dictionary<int, VideoCapture>();
            foreach (IModule module in reducedPipeline1.Modules.Where(m => m is VideoCapture))
            {
                VideoCapture c = (VideoCapture)module;
                // Dictionary.Add throws on a repeated port index, so a reduced pipeline holding
                // two video captures on the same port makes this method throw instead of
                // returning.
                captures1.Add(c.PortIndex, c);
            }
            foreach (IModule module in reducedPipeline2.Modules.Where(m => m is VideoCapture))
            {
                VideoCapture c = (VideoCapture)module;
                captures2.Add(c.PortIndex, c);
            }
            // Only the captures of the first pipeline are iterated. A capture that exists only in
            // the second pipeline does not fail this loop, so the comparison of capture sets is
            // one-directional.
            foreach (var item1 in captures1)
            {
                VideoCapture capture1 = item1.Value;
                VideoCapture capture2;
                if (!captures2.TryGetValue(item1.Key, out capture2))
                {
                    return false;
                }
                else
                {
                    // Settings are compared with the != operator, so the outcome depends on how
                    // the settings type defines equality.
                    if (capture2.Settings != capture1.Settings)
                    {
                        return false;
                    }
                }
            }
            // Verify the digital audio captures
            var audioCaptures1 = new Dictionary<int, AudioCapture>();
            var audioCaptures2 = new Dictionary<int, AudioCapture>();
            foreach (IModule module in reducedPipeline1.Modules.Where(m => m is AudioCapture))
            {
                AudioCapture c = (AudioCapture)module;
                audioCaptures1.Add(c.PortIndex, c);
            }
            foreach (IModule module in reducedPipeline2.Modules.Where(m => m is AudioCapture))
            {
                AudioCapture c = (AudioCapture)module;
                audioCaptures2.Add(c.PortIndex, c);
            }
            foreach (var item1 in audioCaptures1)
            {
                AudioCapture capture1 = item1.Value;
                AudioCapture capture2;
                if (!audioCaptures2.TryGetValue(item1.Key, out capture2))
                {
                    return false;
                }
                else
                {
                    if (capture2.Settings != capture1.Settings)
                    {
                        return false;
                    }
                }
            }
            // Verify the analog audio captures
            var analogAudioCaptures1 = new Dictionary<int, AnalogAudioCapture>();
            var analogAudioCaptures2 = new Dictionary<int, AnalogAudioCapture>();
            foreach (IModule module in reducedPipeline1.Modules.Where(m => m is AnalogAudioCapture))
            {
                AnalogAudioCapture c = (AnalogAudioCapture)module;
                analogAudioCaptures1.Add(c.PortIndex, c);
            }
            foreach (IModule module in reducedPipeline2.Modules.Where(m => m is AnalogAudioCapture))
            {
                AnalogAudioCapture c = (AnalogAudioCapture)module;
                analogAudioCaptures2.Add(c.PortIndex, c);
            }
            foreach (var item1 in analogAudioCaptures1)
            {
                AnalogAudioCapture capture1 = item1.Value;
                AnalogAudioCapture capture2;
                if (!analogAudioCaptures2.TryGetValue(item1.Key, out capture2))
                {
                    return false;
                }
                else
                {
                    if (capture2.Settings != capture1.Settings)
                    {
                        return false;
                    }
                }
            }
            // Verify the microphone captures
            var microphoneCaptures1 = new Dictionary<int, MicrophoneCapture>();
            var microphoneCaptures2 = new Dictionary<int, MicrophoneCapture>();
            foreach (IModule module in reducedPipeline1.Modules.Where(m => m is MicrophoneCapture))
            {
                MicrophoneCapture c = (MicrophoneCapture)module;
                microphoneCaptures1.Add(c.PortIndex, c);
            }
            foreach (IModule module in reducedPipeline2.Modules.Where(m => m is MicrophoneCapture))
            {
                MicrophoneCapture c = (MicrophoneCapture)module;
                microphoneCaptures2.Add(c.PortIndex, c);
            }
            foreach (var item1 in microphoneCaptures1)
            {
                MicrophoneCapture capture1 = item1.Value;
                MicrophoneCapture capture2;
                if (!microphoneCaptures2.TryGetValue(item1.Key, out capture2))
                {
                    return false;
                }
                else
                {
                    if (capture2.Settings != capture1.Settings)
                    {
                        return false;
                    }
                }
            }
            // Verify the analog audio outputs
            var analogAudioOutputs1 = new Dictionary<int, AnalogAudioOutput>();
            var analogAudioOutputs2 = new Dictionary<int, AnalogAudioOutput>();
            foreach (IModule module in reducedPipeline1.Modules.Where(m => m is AnalogAudioOutput))
            {
                AnalogAudioOutput c = (AnalogAudioOutput)module;
                analogAudioOutputs1.Add(c.PortIndex, c);
            }
            foreach (IModule module in reducedPipeline2.Modules.Where(m => m is AnalogAudioOutput))
            {
                AnalogAudioOutput c = (AnalogAudioOutput)module;
                analogAudioOutputs2.Add(c.PortIndex, c);
            }
            foreach (var item1 in analogAudioOutputs1)
            {
                AnalogAudioOutput capture1 = item1.Value;
                AnalogAudioOutput capture2;
                if (!analogAudioOutputs2.TryGetValue(item1.Key, out capture2))
                {
                    return false;
                }
                else
                {
                    if (capture2.Settings != capture1.Settings)
                    {
                        return false;
                    }
                }
            }
            // Processors
            var processors1 = PipelineBase.GetModulesOfType<AVProcessor>(reducedPipeline1.Modules);
            var processors2 = PipelineBase.GetModulesOfType<AVProcessor>(reducedPipeline2.Modules);
            HashSet<Guid> seen2 = new HashSet<Guid>();
            foreach (var item1 in processors1)
            {
                foreach (var item2 in processors2)
                {
                    if(seen2.Contains(item2.ModuleID))
                    {
                        continue;
                    }
                    // Settings are compared first because that is cheaper than walking the outputs
                    // and inputs below it.
                    if (item1.Settings == item2.Settings)
                    {
                        // Verify the sources of both pipelines
                        if (AreProcessorOutputsFunctionallyEqual(item1.Outs, item2.Outs)
                            && AreProcessorInputsFunctionallyEqual(item1.Ins, item2.Ins))
                        {
                            seen2.Add(item2.ModuleID);
                            // The first acceptable partner wins; no backtracking is tried if a
                            // later processor needed that partner instead.
                            break;
                        }
                    }
                }
            }
            // If all good, the pipelines are considered the same
            return processors1.Count == seen2.Count;
        }

        public object DeepClone()
        {
            // The clone is a fresh Pipeline filled by the shared base-class copy, so the result is
            // never the same instance as this one.
            Pipeline cloned = new Pipeline();
            DeepClone(this, cloned);
            return cloned;
        }

        /// <summary>
        /// Each input in the first group must be a processor source whose own input is set, and it
        /// must match a distinct, not yet used, source in the second group. Matching uses port
        /// index and settings, never module IDs.
        /// </summary>
        private static bool AreProcessorInputsFunctionallyEqual(IEnumerable<IModule> inputGroup1,
            IEnumerable<IModule> inputGroup2)
        {
            HashSet<Guid> seen = new HashSet<Guid>();
            int count1 = 0;
            // Process the VideoCapture inputs for the input group 1
            foreach (IModule module in inputGroup1)
            {
                IInModule input1 = module as IInModule;
                // Any input without an upstream module makes the groups unequal right away, even
                // before the second group is looked at.
                if (input1?.In == null)
                {
                    return false;
                }
                VideoProcessorSource videoInput1 = input1 as VideoProcessorSource;
                VideoCapture videoCaptureInput1 = input1?.In as VideoCapture;
                AudioProcessorSource audioInput1 = input1 as AudioProcessorSource;
                AudioCapture audioCaptureInput1 = input1?.In as AudioCapture;
                AnalogAudioCapture analogAudioCaptureInput1 = input1?.In as AnalogAudioCapture;
                MicrophoneCapture microphoneAudioCaptureInput1 = input1?.In as MicrophoneCapture;
                if (videoInput1 != null)
                {
                    if (videoCaptureInput1 == null)
                    {
                        return false;
                    }
                    // The count grows for each first-group source even when no partner is found,
                    // so a source without a partner makes the final comparison fail.
                    count1++;
                    foreach (IModule module1 in inputGroup2)
                    {
                        if (seen.Contains(module1.ModuleID))
                        {
                            continue;
                        }
                        IInModule input2 = module1 as IInModule;
                        // Second-group entries that cannot match are skipped rather than failing,
                        // because they may still match a later first-group source.
                        if (input2?.In == null)
                        {
                            continue;
                        }
                        VideoProcessorSource input = input2 as VideoProcessorSource;
                        VideoCapture videoInputCaptuure = input2?.In as VideoCapture;
                        if (input == null || videoInputCaptuure == null)
                        {
                            continue;
                        }
                        if (videoCaptureInput1.PortIndex == videoInputCaptuure.PortIndex && videoCaptureInput1.Settings
                            == videoInputCaptuure.Settings && videoInput1.Settings == input.Settings)
                        {
                            seen.Add(module1.ModuleID);
                            break;
                        }
                    }
                }
                // Process the AudioCapture inputs for the input group 1
                else if (audioInput1 != null)
                {
                    if (audioCaptureInput1 == null && analogAudioCaptureInput1 == null && microphoneAudioCaptureInput1 == null)
                    {
                        return false;
                    }
                    count1++;
                    foreach (IModule module1 in inputGroup2)
                    {
                        if (seen.Contains(module1.ModuleID))
                        {
                            continue;
                        }
                        IInModule input2 = module1 as IInModule;
                        if (input2?.In == null)
                        {
                            continue;
                        }
                        AudioProcessorSource input = input2 as AudioProcessorSource;
                        AudioCapture audioCaptureInput2 = input2?.In as AudioCapture;
                        AnalogAudioCapture analogAudioCaptureInput2 = input2?.In as AnalogAudioCapture;
                        MicrophoneCapture microphoneAudioCaptureInput2 = input2?.In as MicrophoneCapture;
                        if (input != null && audioInput1.Settings == input.Settings)
                        {
                            // Audio sources match only when both sides use the same capture kind;
                            // a digital capture never matches an analog or microphone capture on
                            // the same port index.
                            if (audioCaptureInput1 != null && audioCaptureInput2 != null)
                            {
                                if (audioCaptureInput1.PortIndex == audioCaptureInput2.PortIndex &&
                                    audioCaptureInput1.Settings == audioCaptureInput2.Settings)
                                {
                                    seen.Add(module1.ModuleID);
                                    break;
                                }
                            }
                            else if(analogAudioCaptureInput1 != null && analogAudioCaptureInput2 != null)
                            {
                                if(analogAudioCaptureInput1.PortIndex == analogAudioCaptureInput2.PortIndex &&
                                    analogAudioCaptureInput1.Settings == analogAudioCaptureInput2.Settings)
                                {
                                    seen.Add(module1.ModuleID);
                                    break;
                                }
                            }
                            else if (microphoneAudioCaptureInput1 != null && microphoneAudioCaptureInput2 != null)
                            {
                                if (microphoneAudioCaptureInput1.PortIndex == microphoneAudioCaptureInput2.PortIndex &&
                                    microphoneAudioCaptureInput1.Settings == microphoneAudioCaptureInput2.Settings)
                                {
                                    seen.Add(module1.ModuleID);
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Any input that is neither a video nor an audio processor source makes the
                    // groups unequal.
                    return false;
                }
            }
            // The result is true only when every first-group source used up a distinct partner.
            // Second-group sources left over are not counted.
            return seen.Count == count1;
        }

        /// <summary>
        /// Outputs must have the same runtime type and equal settings, and their own downstream
        /// recorders and streamers must be functionally equal. Each output of the second group can
        /// be claimed once.
        /// </summary>
        private static bool AreProcessorOutputsFunctionallyEqual(IEnumerable<IModule> outputGroup1,
            IEnumerable<IModule> outputGroup2)
        {
            HashSet<Guid> seen = new HashSet<Guid>();
            int count1 = 0;
            // Process the AVProcessor -> Encoder groups
            foreach (IModule module in outputGroup1)
            {
                count1++;
                foreach (IModule module1 in outputGroup2)
                {
                    if (seen.Contains(module1.ModuleID))
                    {
                        continue;
                    }
                    // Types are compared exactly, so two encoder subclasses never match even when
                    // their settings compare equal.
                    if (module.GetType() != module1.GetType())
                    {
                        continue;
                    }
                    if (module is Encoder)
                    {
                        Encoder encoder1 = (Encoder)module;
                        Encoder encoder2 = (Encoder)module1;
                        if (encoder1.Settings != encoder2.Settings)
                        {
                            continue;
                        }
                        // There is no break after a match, so one first-group encoder can claim
                        // several equal encoders of the second group. The count check then
                        // tolerates duplicated encoders on the second side.
                        if (AreEncoderOutputsFunctionallyEqual(encoder1.Outs, encoder2.Outs))
                        {
                            seen.Add(module1.ModuleID);
                        }
                    }
                    // Processor to processor connections would come next
                }
            }
            return seen.Count == count1;
        }

        /// <summary>
        /// The one rule is that encoder can only have one type of output group. 
        /// MPEG2TS encoder -> (RTP stream + RTP stream) is functionally equal to MPEG2TS encoder
        /// -> RTP Stream, and also functionally equal to (MPEG2TS encoder -> RTP Stream) + (MPEG2TS encoder
        ///  -> RTP Stream). It's all the same media output for every case.
        /// </summary>
        private static bool AreEncoderOutputsFunctionallyEqual(IEnumerable<IModule> outputGroup1,
            IEnumerable<IModule> outputGroup2)
        {
            HashSet<Guid> seen = new HashSet<Guid>();
            int count1 = 0;
            // Process the Encoder -> Recorder / Streamer groups
            foreach (IModule module in outputGroup1)
            {
                count1++;
                foreach (IModule module1 in outputGroup2)
                {
                    if (seen.Contains(module1.ModuleID))
                    {
                        continue;
                    }
                    if (module.GetType() != module1.GetType())
                    {
                        continue;
                    }
                    // Each Streamer<T> is handled on its own branch because its Settings property
                    // is typed by T. Output types not listed here are never added to seen, so any
                    // such output makes the groups unequal.
                    if (module.GetType() == typeof(Streamer<RTPSettings>))
                    {
                        Streamer<RTPSettings> s1 = module as Streamer<RTPSettings>;
                        Streamer<RTPSettings> s2 = module1 as Streamer<RTPSettings>;
                        if (s1.Settings == s2.Settings)
                        {
                            seen.Add(s2.ModuleID);
                            break;
                        }
                    }
                    else if (module.GetType() == typeof(Streamer<RTMPSettings>))
                    {
                        Streamer<RTMPSettings> s1 = module as Streamer<RTMPSettings>;
                        Streamer<RTMPSettings> s2 = module1 as Streamer<RTMPSettings>;
                        if (s1.Settings == s2.Settings)
                        {
                            seen.Add(s2.ModuleID);
                            break;
                        }
                    }
                    else if (module.GetType() == typeof(Streamer<RTSPSettings>))
                    {
                        Streamer<RTSPSettings> s1 = module as Streamer<RTSPSettings>;
                        Streamer<RTSPSettings> s2 = module1 as Streamer<RTSPSettings>;
                        if (s1.Settings == s2.Settings)
                        {
                            seen.Add(s2.ModuleID);
                            break;
                        }
                    }
                    else if (module.GetType() == typeof(Streamer<MPEG2TSSettings>))
                    {
                        Streamer<MPEG2TSSettings> s1 = module as Streamer<MPEG2TSSettings>;
                        Streamer<MPEG2TSSettings> s2 = module1 as Streamer<MPEG2TSSettings>;
                        if (s1.Settings == s2.Settings)
                        {
                            seen.Add(s2.ModuleID);
                            break;
                        }
                    }
                    else if (module.GetType() == typeof(Streamer<SRTSettings>))
                    {
                        Streamer<SRTSettings> s1 = module as Streamer<SRTSettings>;
                        Streamer<SRTSettings> s2 = module1 as Streamer<SRTSettings>;
                        if (s1.Settings == s2.Settings)
                        {
                            seen.Add(s2.ModuleID);
                            break;
                        }
                    }
                    else if (module.GetType() == typeof(Streamer<HLSSettings>))
                    {
                        Streamer<HLSSettings> s1 = module as Streamer<HLSSettings>;
                        Streamer<HLSSettings> s2 = module1 as Streamer<HLSSettings>;
                        if (s1.Settings == s2.Settings)
                        {
                            seen.Add(s2.ModuleID);
                            break;
                        }
                    }
                    else if (module.GetType() == typeof(Recorder))
                    {
                        Recorder r1 = module as Recorder;
                        Recorder r2 = module1 as Recorder;
                        if (r1.Settings == r2.Settings)
                        {
                            seen.Add(r2.ModuleID);
                            break;
                        }
                    }
                }
            }
            return seen.Count == count1;
        }

        /// <summary>
        /// Every module sharing a duplicated ID is gathered into one violation per ID value. The
        /// first holder is added when the first duplicate shows up, and each later holder is
        /// appended. For example, three modules with ID X give one violation listing X three times.
        /// </summary>
        private bool CheckUniqueModuleIDs(ref List<PipelineViolation> violations)
        {
            bool bSuccess = true;
            // The dictionary key is the _value_ of the module ID, so two different module instances
            // with the same ID are considered to have the same key.
            Dictionary<Guid, IModule> allIDs = new Dictionary<Guid, IModule>();
            Dictionary<Guid, PipelineViolation> currentlyViolatingIDs = new Dictionary<Guid, PipelineViolation>();
            // Null entries are skipped here; they are reported by the null-collection check.
            foreach (IModule module1 in Modules.Where(p => p != null))
            {
                IModule foundModule;
                if (allIDs.TryGetValue(module1.ModuleID, out foundModule))
                {
                    bSuccess = false;
                    PipelineViolation foundViolation;
                    if (!currentlyViolatingIDs.TryGetValue(module1.ModuleID, out foundViolation))
                    {
                        foundViolation = new PipelineViolation(PipelineRule.UniqueModuleID);
                        foundViolation.ModuleIDs.Add(foundModule.ModuleID);
                        violations.Add(foundViolation);
                        currentlyViolatingIDs.Add(module1.ModuleID, foundViolation);
                    }
                    foundViolation.ModuleIDs.Add(module1.ModuleID);
                }
                else
                {
                    allIDs.Add(module1.ModuleID, module1);
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Every module reachable through any link must itself be present in Modules. Each link
        /// pointing outside the list produces its own violation, so one unlisted module can be
        /// reported more than once.
        /// </summary>
        private bool CheckAllModulesReferenced(ref List<PipelineViolation> violations)
        {
            bool bSuccess = true;
            foreach (IModule module in Modules)
            {
                IInModule oneInModule = module as IInModule;
                if (oneInModule != null && oneInModule.In != null)
                {
                    if (!IsModuleReferencedInModuleList(oneInModule.In))
                    {
                        bSuccess = false;
                        violations.Add(new PipelineViolation(PipelineRule.AllModulesReferenced,
                            oneInModule.In.ModuleID));
                    }
                }
                IInModules multipleInModules = module as IInModules;
                if (multipleInModules != null && multipleInModules.Ins != null)
                {
                    foreach (IModule inModule in multipleInModules.Ins)
                    {
                        // Null entries inside a link collection are skipped here; they are
                        // reported by the null-collection check.
                        if (inModule != null && !IsModuleReferencedInModuleList(inModule))
                        {
                            bSuccess = false;
                            violations.Add(new PipelineViolation(PipelineRule.AllModulesReferenced,
                                inModule.ModuleID));
                        }
                    }
                }
                IOutModule oneOutModule = module as IOutModule;
                if (oneOutModule != null && oneOutModule.Out != null)
                {
                    if (!IsModuleReferencedInModuleList(oneOutModule.Out))
                    {
                        bSuccess = false;
                        violations.Add(new PipelineViolation(PipelineRule.AllModulesReferenced,
                            oneOutModule.Out.ModuleID));
                    }
                }
                IOutModules multipleOutModules = module as IOutModules;
                if (multipleOutModules != null && multipleOutModules.Outs != null)
                {
                    foreach (IModule outModule in multipleOutModules.Outs)
                    {
                        if (outModule != null && !IsModuleReferencedInModuleList(outModule))
                        {
                            bSuccess = false;
                            violations.Add(new PipelineViolation(PipelineRule.AllModulesReferenced,
                                outModule.ModuleID));
                        }
                    }
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Reports modules in the given set that share a port index, with one violation per
        /// repeated index listing every module on it. The caller decides which module kinds share a
        /// port space.
        /// </summary>
        private bool CheckUniqueCapturePorts(ref List<PipelineViolation> violations,
            IEnumerable<IModule> captureModules)
        {
            bool bSuccess = true;
            Dictionary<int, PipelineViolation> currentlyFoundViolations = new Dictionary<int, PipelineViolation>();
            Dictionary<int, IModule> knownPortIndexes = new Dictionary<int, IModule>();
            foreach (IModule module in captureModules)
            {
                VideoCapture vc = module as VideoCapture;
                AudioCapture ac = module as AudioCapture;
                AnalogAudioCapture aac = module as AnalogAudioCapture;
                MicrophoneCapture mc = module as MicrophoneCapture;
                int portIndex = vc?.PortIndex ?? ac?.PortIndex ?? aac?.PortIndex ?? mc?.PortIndex ?? -1;
                // Modules that are not capture modules yield -1 and are ignored rather than
                // reported.
                if (portIndex < 0)
                {
                    continue;
                }
                IModule foundModule;
                if (knownPortIndexes.TryGetValue(portIndex, out foundModule))
                {
                    bSuccess = false;
                    PipelineViolation foundViolation;
                    if (!currentlyFoundViolations.TryGetValue(portIndex, out foundViolation))
                    {
                        foundViolation = new PipelineViolation(PipelineRule.UniqueCapturePort);
                        foundViolation.ModuleIDs.Add(foundModule.ModuleID);
                        violations.Add(foundViolation);
                        currentlyFoundViolations.Add(portIndex, foundViolation);
                    }
                    foundViolation.ModuleIDs.Add(module.ModuleID);
                }
                else
                {
                    knownPortIndexes.Add(portIndex, module);
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Works like the capture port check, but applies to analog audio outputs and reports them
        /// with the same rule value.
        /// </summary>
        private bool CheckUniqueOutputPorts(ref List<PipelineViolation> violations, IEnumerable<IModule> modules)
        {
            bool bSuccess = true;
            Dictionary<int, PipelineViolation> currentlyFoundViolations = new Dictionary<int, PipelineViolation>();
            Dictionary<int, IModule> knownPortIndexes = new Dictionary<int, IModule>();
            foreach (IModule module in modules)
            {
                AnalogAudioOutput aaom = module as AnalogAudioOutput;
                int portIndex = aaom?.PortIndex ?? -1;
                if (portIndex < 0)
                {
                    continue;
                }
                IModule foundModule;
                if (knownPortIndexes.TryGetValue(portIndex, out foundModule))
                {
                    bSuccess = false;
                    PipelineViolation foundViolation;
                    if (!currentlyFoundViolations.TryGetValue(portIndex, out foundViolation))
                    {
                        foundViolation = new PipelineViolation(PipelineRule.UniqueCapturePort);
                        foundViolation.ModuleIDs.Add(foundModule.ModuleID);
                        violations.Add(foundViolation);
                        currentlyFoundViolations.Add(portIndex, foundViolation);
                    }
                    foundViolation.ModuleIDs.Add(module.ModuleID);
                }
                else
                {
                    knownPortIndexes.Add(portIndex, module);
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Separates a collection that is missing (NoNullModuleCollection) from a collection
        /// holding a null entry (NoNullReferenceInModuleCollection). A null entry in Modules itself
        /// is reported with an empty ID because there is no module to take one from.
        /// </summary>
        private bool CheckNullModuleCollections(ref List<PipelineViolation> violations)
        {
            bool bSuccess = true;
            foreach (IModule module in Modules)
            {
                if (module == null)
                {
                    violations.Add(new PipelineViolation(PipelineRule.NoNullReferenceInModuleCollection,
                        Guid.Empty));
                }
                // The as cast gives null for a null module, so a null entry skips the link checks
                // below instead of throwing.
                IInModules multipleInModules = module as IInModules;
                if (multipleInModules != null)
                {
                    if (multipleInModules.Ins == null)
                    {
                        bSuccess = false;
                        violations.Add(new PipelineViolation(PipelineRule.NoNullModuleCollection,
                            module.ModuleID));
                    }
                    else
                    {
                        foreach (IModule oneInModule in multipleInModules.Ins)
                        {
                            if (oneInModule == null)
                            {
                                bSuccess = false;
                                violations.Add(new PipelineViolation(PipelineRule.NoNullReferenceInModuleCollection,
                                    module.ModuleID));
                            }
                        }
                    }
                }
                IOutModules multipleOutModules = module as IOutModules;
                if (multipleOutModules != null)
                {
                    if (multipleOutModules.Outs == null)
                    {
                        bSuccess = false;
                        violations.Add(new PipelineViolation(PipelineRule.NoNullModuleCollection,
                            module.ModuleID));
                    }
                    else
                    {
                        foreach (IModule oneOutModule in multipleOutModules.Outs)
                        {
                            if (oneOutModule == null)
                            {
                                bSuccess = false;
                                violations.Add(new PipelineViolation(PipelineRule.NoNullReferenceInModuleCollection,
                                    module.ModuleID));
                            }
                        }
                    }
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Each link is checked from the owning module's side, through its own CanConnect, against
        /// the runtime type of the linked module. The reported ID is that of the linked module, not
        /// the owner.
        /// </summary>
        private bool CheckConnectionConstraints(ref List<PipelineViolation> violations)
        {
            bool bSuccess = true;
            foreach (IModule module in Modules)
            {
                IInModule oneInModule = module as IInModule;
                if (oneInModule != null && oneInModule.In != null)
                {
                    if (!oneInModule.CanConnect(ModuleEndpoint.In, oneInModule.In.GetType()))
                    {
                        bSuccess = false;
                        violations.Add(new PipelineViolation(PipelineRule.RespectsConnectionConstraints,
                            oneInModule.In.ModuleID));
                    }
                }
                IInModules multipleInModules = module as IInModules;
                if (multipleInModules != null && multipleInModules.Ins != null)
                {
                    foreach (IModule inModule in multipleInModules.Ins)
                    {
                        if (inModule != null && !multipleInModules.CanConnect(ModuleEndpoint.In,
                            inModule.GetType()))
                        {
                            bSuccess = false;
                            violations.Add(new PipelineViolation(PipelineRule.RespectsConnectionConstraints,
                                inModule.ModuleID));
                        }
                    }
                }
                IOutModule oneOutModule = module as IOutModule;
                if (oneOutModule != null && oneOutModule.Out != null)
                {
                    if (!oneOutModule.CanConnect(ModuleEndpoint.Out, oneOutModule.Out.GetType()))
                    {
                        bSuccess = false;
                        violations.Add(new PipelineViolation(PipelineRule.RespectsConnectionConstraints,
                            oneOutModule.Out.ModuleID));
                    }
                }
                IOutModules multipleOutModules = module as IOutModules;
                if (multipleOutModules != null && multipleOutModules.Outs != null)
                {
                    foreach (IModule outModule in multipleOutModules.Outs)
                    {
                        if (outModule != null && !multipleOutModules.CanConnect(ModuleEndpoint.Out,
                            outModule.GetType()))
                        {
                            bSuccess = false;
                            violations.Add(new PipelineViolation(PipelineRule.RespectsConnectionConstraints,
                                outModule.ModuleID));
                        }
                    }
                }
            }
            return bSuccess;
        }

        private bool CheckProcessorsHaveSources(ref List<PipelineViolation> violations)
        {
            bool bSuccess = true;
            foreach (IModule avProcessorModule in Modules.Where(m => m is AVProcessor))
            {
                AVProcessor avProcessor = avProcessorModule as AVProcessor;
                // A null Ins collection counts as zero sources, so it is reported here as well as
                // by the null-collection check.
                if ((avProcessor.Ins?.Count ?? 0) == 0)
                {
                    bSuccess = false;
                    violations.Add(new PipelineViolation(PipelineRule.NeedsAtLeastOneProcessorSource,
                        avProcessorModule.ModuleID));
                }
            }
            return bSuccess;
        }

        private bool CheckProcessorSourcesHaveInputs(ref List<PipelineViolation> violations)
        {
            bool bSuccess = true;
            foreach (IModule iam in Modules.Where(m => m is AudioProcessorSource || m is VideoProcessorSource))
            {
                IInModule oneInModule = iam as IInModule;
                // A processor source with no input at all fails the type test, so it is reported
                // the same way as one wired to the wrong kind of module.
                if (oneInModule is AudioProcessorSource)
                {
                    if (!(oneInModule.In is AudioCapture) && !(oneInModule.In is AnalogAudioCapture)
                        && !(oneInModule.In is MicrophoneCapture))
                    {
                        bSuccess = false;
                        violations.Add(new PipelineViolation(PipelineRule.AudioProcessorSourceNeedsCapture,
                            oneInModule.ModuleID));
                    }
                }
                else if (oneInModule is VideoProcessorSource)
                {
                    if (!(oneInModule.In is VideoCapture))
                    {
                        bSuccess = false;
                        violations.Add(new PipelineViolation(PipelineRule.VideoProcessorSourceNeedsCapture,
                            oneInModule.ModuleID));
                    }
                }
            }
            return bSuccess;
        }

        private bool CheckProcessorsAreConnectedDownstream(ref List<PipelineViolation> violations)
        {
            bool bSuccess = true;
            foreach (IModule avProcessorModule in Modules.Where(m => m is AVProcessor))
            {
                AVProcessor avProcessor = avProcessorModule as AVProcessor;
                // Only direct outputs are counted; whether those outputs themselves lead anywhere
                // is left to the encoder check.
                if ((avProcessor.Outs?.Count ?? 0) == 0)
                {
                    // When pass-through processors exist in a pipeline (through ProcessorDestination modules), we'll
                    // have to use a graph traversal algorithm instead. Or maybe new rules will lead to a different way to do this.
                    bSuccess = false;
                    violations.Add(new PipelineViolation(PipelineRule.NeedsEncoder,
                        avProcessorModule.ModuleID));
                }
            }
            return bSuccess;
        }

        private bool CheckEncodersHaveRecordersOrStreamers(ref List<PipelineViolation> violations)
        {
            bool bSuccess = true;
            foreach (IModule encoderModule in Modules.Where(m => m is Encoder))
            {
                Encoder encoder = encoderModule as Encoder;
                // A null Outs collection counts as having no recorder or streamer.
                if ((encoder.Outs?.Count ?? 0) == 0)
                {
                    bSuccess = false;
                    violations.Add(new PipelineViolation(PipelineRule.NeedsRecorderOrStreamer,
                        encoderModule.ModuleID));
                }
            }
            return bSuccess;
        }

        private bool CheckProcessorsHaveNoMoreThanOneAudioProcessorSource(ref List<PipelineViolation> violations)
        {
            bool bSuccess = true;
            foreach (IModule avProcessorModule in Modules.Where(m => m is AVProcessor))
            {
                AVProcessor avProcessor = avProcessorModule as AVProcessor;
                // Ins is read without a null guard here, so a processor whose Ins is null makes
                // validation throw at this point rather than report.
                if (avProcessor.Ins.Where(m => m is AudioProcessorSource).Count() > 1)
                {
                    bSuccess = false;
                    violations.Add(new PipelineViolation(PipelineRule.NoMoreThanOneAudioProcessorSource,
                        avProcessorModule.ModuleID));
                }
            }
            return bSuccess;
        }

        private bool CheckVideoCapturesUseValidPixelFormat(ref List<PipelineViolation> violations)
        {
            bool bSuccess = true;
            foreach (IModule captureModule in Modules.Where(m => m is VideoCapture))
            {
                VideoCapture videoCapture = captureModule as VideoCapture;
                // Only the two YUV400 formats are refused; every other pixel format passes.
                if (videoCapture.Settings.PixelFormat == PixelFormat.YUV400_8bits || videoCapture.Settings.PixelFormat
                    == PixelFormat.YUV400_10bits)
                {
                    bSuccess = false;
                    violations.Add(new PipelineViolation(PipelineRule.VideoCapturePixelFormatAllowed,
                        captureModule.ModuleID));
                }
            }
            return bSuccess;
        }

        private bool CheckRecordingOptionsConstraints(ref List<PipelineViolation> violations)
        {
            bool bSuccess = true;
            foreach (IModule encoderModule in Modules.Where(m => m is Encoder))
            {
                Encoder encoder = encoderModule as Encoder;
                foreach (Recorder recorder in encoder.Outs.Where(m => m is Recorder))
                {
                    // The rule applies per recorder, so an encoder feeding several recorders that
                    // request fMP4 gets one violation for each of them. An interval of exactly 180
                    // is still allowed.
                    if(recorder.Settings.Fmp4Requested && encoder.Settings.Video.GOP.IFrameInterval > 180)
                    {
                        bSuccess = false;
                        violations.Add(new PipelineViolation(PipelineRule.IFrameIntervalTooHighForFmp4Option,
                            encoderModule.ModuleID));
                    }
                }
            }
            return bSuccess;
        }
    }
}
