/*
 * Validates and prunes a decoder Pipeline whose modules link to one another through Ins and Outs
 * collections. Validate runs a fixed series of checks that each append PipelineViolation entries
 * to one shared list and never stop early, so one call reports every problem found. The checks
 * after the first skip null entries in Modules, which the first check reports. Prune first calls
 * the base Prune overload with a shared predicate, then separately prunes each LocalAudioOut on a
 * paired port that has no LocalVideoOut on the same port.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SV2.Types.Extensions;

namespace SV2.Types.Decoder.Extensions
{
    public static class PipelineExtensions
    {
        /// <summary>
        /// Public so callers can recognize this layout violation by its Message;
        /// CheckLayoutViolations uses it when a multi-screen layout drives a LocalVideoOut whose
        /// ModeOperation is not UseExplicitVideoParameters.
        /// </summary>
        public const string MultiScreenLayoutVideoModeMustBeForced = "Multi-screen layout cannot be linked to a LocalVideoOut with an non-explicit video mode";
        /// <summary>
        /// Highest LocalAudioOut PortIndex that must pair with a LocalVideoOut on the same port;
        /// Prune removes unpaired ones at or below it, while its predicate treats an audio port
        /// above it, for example 4, like a VideoPanel at the In endpoint.
        /// </summary>
        public const int MaxPairedLocalAudioPortIndex = 3;



        /// <summary>
        /// Returns the first PipelineSettings among Modules, or null when there is none; null
        /// entries fail the type test and are passed over.
        /// </summary>
        public static PipelineSettings Settings(this Pipeline pipeline) => pipeline.Modules.FirstOrDefault(p => p is PipelineSettings) as PipelineSettings;



        /// <summary>
        /// danglingModuleAction may be null; it is invoked through ?. for each unpaired audio
        /// module pruned here and is handed on to the base pruning overloads.
        /// </summary>
        public static void Prune(this Pipeline pipeline, Action<IModule> danglingModuleAction= null)
        {
            // The base pass gets a predicate that is false only at the In endpoint of a VideoPanel
            // or of a LocalAudioOut above MaxPairedLocalAudioPortIndex; every other module and
            // endpoint yields true.
            pipeline.Prune(danglingModuleAction, (module, endPoint) => PruneModulePredicateCore(module, endPoint));

            // Prune any LocalAudioOut in the paired port range that has no LocalVideoOut on the same port
            var localAudioList = pipeline.Modules.Select(m => m as LocalAudioOut).Where(p => p != null).Where(p => p.PortIndex <= MaxPairedLocalAudioPortIndex);
            // Kept lazy, so it is re-evaluated against Modules for each audio module tested below.
            var localVideoOutList = pipeline.Modules.Select(m => m as LocalVideoOut).Where(p => p != null);

            // Example: audio on ports 1 and 2 with video only on port 1 leaves the port-2 audio
            // unpaired. ToList fixes this set before pruning starts, so removals in the loop
            // cannot change which modules it visits.
            var unpairedLocalAudioList = localAudioList.Where(localAudio => !localVideoOutList.Any(localVideo => localVideo.PortIndex == localAudio.PortIndex)).ToList();

            foreach (var module in unpairedLocalAudioList)
            {
                // The last lambda always prunes the unpaired audio module itself and reports it to
                // danglingModuleAction; any other module reached during this prune is judged by
                // DefaultPruneModulePredicate.
                pipeline.PruneModule(module,danglingModuleAction, (module, endPoint) => PruneModulePredicateCore(module, endPoint),
                    (m, d, v) => { var shouldPrune = true; if (module == m) { d?.Invoke(m); } else { shouldPrune = PipelineBaseExtensions.DefaultPruneModulePredicate(m, d, v); } return shouldPrune; });
            }

            // Shared by both pruning passes so the VideoPanel and high-port audio rule is the same
            // in each.
            bool PruneModulePredicateCore(IModule module, ModuleEndpoint endPoint)
            {

                return !((module is VideoPanel || (module is LocalAudioOut local && local.PortIndex > MaxPairedLocalAudioPortIndex)) && endPoint == ModuleEndpoint.In);
            }

        }


        /// <summary>
        /// Returns a new list on each call; an empty list means the pipeline passed every check.
        /// </summary>
        public static IEnumerable<PipelineViolation> Validate(this Pipeline pipeline)
        {
            // Shared by every check below; the call order here is the order in which violations
            // appear in the returned list.
            var violations = new List<PipelineViolation>();

            pipeline.CheckNullModuleCollections(violations);
            pipeline.CheckUniqueModuleIDs(violations);
            pipeline.CheckAllModulesReferenced(violations);
            pipeline.CheckConnectionIntegrity(violations);
            pipeline.CheckConnectionConstraints(violations);
            pipeline.CheckLayoutViolations(violations);
            pipeline.CheckNetworkModulesViolations(violations);
            pipeline.CheckPixelFormatViolations(violations);

            return violations;
        }


        public static void CheckNullModuleCollections(this Pipeline pipeline, List<PipelineViolation> violations)
        {
            // Null modules give one violation in total, not one per null entry, and it carries no
            // ModuleIDs because a null entry has none.
            if (pipeline.Modules.Any(p => p == null))
            {
                violations.Add(new PipelineViolation { Message = "Pipeline contains null reference module (may be a deserialization issue)" });
            }

            foreach (var module in pipeline.Modules.Where(p => p != null))
            {
                // Only modules implementing IInModules or IOutModules are tested, so a module
                // implementing neither passes.
                if (module is IInModules ins && ins.Ins == null)
                {
                    violations.Add(
                        new PipelineViolation { Message = "Module's Ins collection cannot be null", ModuleIDs = new List<Guid> { module.ModuleID } });
                }

                if (module is IOutModules outs && outs.Outs == null)
                {
                    violations.Add(
                        new PipelineViolation { Message = "Module's Outs collection cannot be null", ModuleIDs = new List<Guid> { module.ModuleID } });
                }
            }
        }


        public static void CheckUniqueModuleIDs(this Pipeline pipeline, List<PipelineViolation> violations)
        {
            #region // Dictionary of moduleID [key] and violation info [value] (null == no violation was found)

            var modulesViolation = new Dictionary<Guid, PipelineViolation>();

            #endregion

            foreach (var module in pipeline.Modules.Where(p => p != null))
            {
                // Assume a duplicate until the ID turns out to be missing from the dictionary,
                // which marks its first occurrence.
                var violationDetected = true;

                if (!modulesViolation.ContainsKey(module.ModuleID))
                {
                    modulesViolation.Add(module.ModuleID, null);
                    violationDetected = false;
                }


                // The null test yields one violation per repeated ID however often it repeats:
                // three modules sharing an ID give a single violation naming that ID once.
                if (violationDetected && modulesViolation[module.ModuleID] == null)
                {
                    modulesViolation[module.ModuleID] = new PipelineViolation { Message = "All modules part of a pipeline must have unique ModuleID properties", ModuleIDs = new List<Guid> { module.ModuleID } };
                }
            }

            // IDs seen only once still map to null and are skipped.
            foreach (var violation in modulesViolation.Values.Where(p => p != null))
            {
                violations.Add(violation);

            }
        }

        public static void CheckAllModulesReferenced(this Pipeline pipeline, List<PipelineViolation> violations)
        {
            // Each violation lists the unknown neighbor first and the module that refers to it
            // second.
            void AddViolation(IModule badModuleRef, IModule refOrigin)
            {
                violations.Add(
                    new PipelineViolation { Message = "All modules referenced in the pipeline modules are listed in the pipeline module list", ModuleIDs = new List<Guid> { badModuleRef.ModuleID, refOrigin.ModuleID } });
            }

            foreach (var module in pipeline.Modules.Where(p => p != null))
            {
                // Membership is by ModuleID, not by reference, so a neighbor that is a different
                // instance with a listed ID passes.
                foreach (var inModule in module.Ins())
                {
                    // Null entries in Modules are skipped here; they are reported by the earlier
                    // null check, which does not stop validation from continuing.
                    if (!pipeline.Modules.Any(p => p != null && p.ModuleID == inModule.ModuleID))
                    {
                        AddViolation(inModule, module);
                    }
                }

                foreach (var outModule in module.Outs())
                {
                    if (!pipeline.Modules.Any(p => p != null && p.ModuleID == outModule.ModuleID))
                    {
                        AddViolation(outModule, module);
                    }
                }
            }
        }

        public static void CheckConnectionIntegrity(this Pipeline pipeline, List<PipelineViolation> violations)
        {
            // Each violation names the neighbor lacking the back link first, then the module
            // holding the link.
            void AddViolation(IModule badModuleRef, IModule refOrigin)
            {
                violations.Add(new PipelineViolation { Message = "A module's connections must be reciprocal (in both directions)", ModuleIDs = new List<Guid> { badModuleRef.ModuleID, refOrigin.ModuleID } });
            }

            foreach (var module in pipeline.Modules.Where(p => p != null))
            {
                foreach (var inModule in module.Ins())
                {
                    if (!inModule.Outs().Any(p => p.ModuleID == module.ModuleID))
                    {
                        AddViolation(inModule, module);
                    }
                }

                foreach (var outModule in module.Outs())
                {
                    // Example: if A lists B in its Outs but B's Ins omit A, visiting A reports B
                    // then A; visiting B finds no link to A, so the pair is reported once.
                    if (!outModule.Ins().Any(p => p.ModuleID == module.ModuleID))
                    {
                        AddViolation(outModule, module);
                    }
                }
            }
        }



        public static void CheckConnectionConstraints(this Pipeline pipeline, List<PipelineViolation> violations)
        {
            void AddViolation(IModule badModuleRef, IModule refOrigin)
            {
                violations.Add(new PipelineViolation { Message = "A module's connections must respect the CanConnect constraints", ModuleIDs = new List<Guid> { badModuleRef.ModuleID, refOrigin.ModuleID } });
            }

            foreach (var module in pipeline.Modules.Where(p => p != null))
            {
                foreach (var inModule in module.Ins())
                {
                    // Each module judges only its own endpoints, by the neighbor's runtime type;
                    // the neighbor's view of the same link is checked when the loop reaches it,
                    // provided it is listed in Modules.
                    if (!module.CanConnect(ModuleEndpoint.In, inModule.GetType()))
                    {
                        AddViolation(inModule, module);
                    }
                }

                foreach (var outModule in module.Outs())
                {
                    if (!module.CanConnect(ModuleEndpoint.Out, outModule.GetType()))
                    {
                        AddViolation(outModule, module);
                    }
                }
            }
        }


        /// <summary>
        /// Only layouts driving two or more LocalVideoOut modules through their Outs are checked; a
        /// single-screen layout is exempt from all three rules.
        /// </summary>
        private static void CheckLayoutViolations(this Pipeline pipeline, IList<PipelineViolation> violations)
        {
            var videoLayouts = pipeline.Modules.Select(p => p as VideoLayout).Where(p => p != null);

            foreach (var layout in videoLayouts)
            {
                var localVideoOutList = layout.Outs.Select(p => p as LocalVideoOut).Where(p => p != null);
                // Skip(1).Any() tests for at least two without counting the whole sequence.
                if (localVideoOutList.Skip(1).Any())
                {
                    var explicitParametersLocalVideoOuts = localVideoOutList.Where(p => p.Settings.ModeOperation == VideoOutModeOperation.UseExplicitVideoParameters);
                    var nonExplicitParametersLocalVideoOuts = localVideoOutList.Where(p => p.Settings.ModeOperation != VideoOutModeOperation.UseExplicitVideoParameters);

                    if (nonExplicitParametersLocalVideoOuts.Any())
                    {
                        violations.Add(new PipelineViolation()
                        {
                            Message = MultiScreenLayoutVideoModeMustBeForced,
                            ModuleIDs = (new[] { layout.ModuleID }).Concat(nonExplicitParametersLocalVideoOuts.Select(p => p.ModuleID)).ToList()
                        }
                        );
                    }

                    // The first explicit output's mode is the reference; if none is explicit this
                    // is the default value, but badModeModules is then empty, so it is never
                    // compared.
                    var mode = explicitParametersLocalVideoOuts.Select(p => p.Settings.ForcedVideoOutMode.VideoMode).FirstOrDefault();


                    // Compared with the reference, not pairwise: explicit modes A, B, B report
                    // both B outputs, while B, A, A report both A outputs and leave the odd first
                    // module unflagged.
                    var badModeModules =
                        explicitParametersLocalVideoOuts.Where(p => !VideoModeComparisonPpm(p.Settings.ForcedVideoOutMode.VideoMode, mode));



                    if (badModeModules.Any())
                    {
                        violations.Add(new PipelineViolation()
                        {
                            Message = "Multi-screen layout all LocalVideoOut must share the same video mode",
                            ModuleIDs = (new[] { layout.ModuleID }).Concat(badModeModules.Select(p => p.ModuleID)).ToList()

                        }
                        );
                    }


                    if (layout.Settings.MatchSourceResolutionWhenPossible)
                    {
                        violations.Add(new PipelineViolation()
                        {
                            Message = "Multi-screen layout shall not have the flag MatchSourceResolutionWhenPossible",
                            ModuleIDs = new List<Guid> { layout.ModuleID }
                        }
                        );
                    }

                }

            }





            // Frame sizes must be equal, and frame rates, as doubles, must pass PpmCompare with
            // tolerance 0.00025.
            bool VideoModeComparisonPpm(VideoMode a, VideoMode b) => a.FrameSize == b.FrameSize && a.FrameRate.AsDouble().PpmCompare(b.FrameRate.AsDouble(), 0.00025);

        }


        private static void CheckNetworkModulesViolations(this Pipeline pipeline, IList<PipelineViolation> violations)
        {


            // Check the NetReceiver in Multicast mode
            var multicastNetReceivers = pipeline.Modules.Select(p => p as NetReceiver<NetReceiverSettingsMP2TS>);

            // Select with as keeps one entry per module, null for any other type, hence the null
            // test; the same pattern repeats for each receiver type below.
            foreach (var module in multicastNetReceivers)
            {
                // Only multicast receivers need an Address; other routing schemes are not checked
                // here.
                if (module != null && module.Settings.RoutingScheme == RoutingScheme.Multicast)
                {
                    if (string.IsNullOrEmpty(module.Settings.Address))
                    {
                        AddMessageModuleViolation("The address of a NetReceiver<MPEG-2 TS> cannot be null in Multicast", module);
                    }
                }
            }


            // Check the NetReceiver in Multicast mode
            var multicastNetReceiversRTP = pipeline.Modules.Select(p => p as NetReceiver<NetReceiverSettingsRTP>);

            foreach (var module in multicastNetReceiversRTP)
            {
                if (module != null && module.Settings.RoutingScheme == RoutingScheme.Multicast)
                {
                    if (string.IsNullOrEmpty(module.Settings.Address))
                    {
                        AddMessageModuleViolation("The address of a NetReceiver<RTP> cannot be null in Multicast", module);
                    }
                }
            }


            // Check the NetReceiver<RTSP> module
            var rtspModulesList = pipeline.Modules.Select(p => p as NetReceiver<NetReceiverSettingsRTSP>);

            foreach (var module in rtspModulesList)
            {
                if (module != null)
                {
                    // Only null is rejected; RTSP receivers have no routing or mode condition.
                    if (module.Settings.Uri == null)
                    {
                        AddMessageModuleViolation("The URI of a NetReceiver<RTSP> cannot be null", module);
                    }
                }
            }


            // Check the NetReceiver<SRT> module
            var srtModulesList = pipeline.Modules.Select(p => p as NetReceiver<NetReceiverSettingsSRT>);


            foreach (var module in srtModulesList)
            {
                // Only Caller and RendezVous modes need UnicastAddress; any other SRT mode passes
                // without it.
                if (module != null && (module.Settings.Mode == SrtConnectionMode.Caller || module.Settings.Mode == SrtConnectionMode.RendezVous))
                {
                    if (string.IsNullOrEmpty(module.Settings.UnicastAddress))
                    {
                        AddMessageModuleViolation("The encoder address of a NetReceiver<SRT> cannot be null with a connection type Caller or RendezVous", module);
                    }
                }
            }










            // Every network violation names only the offending module.
            void AddMessageModuleViolation(string message, IModule module)
            {
                violations.Add(new PipelineViolation() { Message = message, ModuleIDs = new List<Guid>() { module.ModuleID } });
            }


        }



        /// <summary>
        /// Checks the pixel format.
        /// </summary>
        /// <param name="pipeline">The pipeline.</param>
        /// <param name="violations">The violations.</param>
        private static void CheckPixelFormatViolations(this Pipeline pipeline, List<PipelineViolation> violations)
        {
            // Despite the name, this holds every non-null module; the LocalVideoOut test happens
            // inside the loop.
            var localVideoOuts = pipeline.Modules.Where(p => p != null);

            foreach (var module in localVideoOuts)
            {


                if (module is LocalVideoOut videoOut)
                {
                    // Pixel formats are only checked when explicitly forced; other modes skip both
                    // tests.
                    if (videoOut.Settings.PixelFormatModeOperation == PixelFormatModeOperation.UseExplicitPixelFormat)
                    {

                        // Catches a value cast from a number that matches no PixelFormat member; a
                        // module gets at most one of the two pixel format violations.
                        if (!Enum.IsDefined(typeof(PixelFormat), videoOut.Settings.ForcedVideoOutMode.PixelFormat))
                        {
                            violations.Add(new PipelineViolation()
                            {
                                Message = "The pixel format is invalid.",
                                ModuleIDs = new List<Guid> { module.ModuleID }
                            });
                        }
                        else
                        {


                            switch (videoOut.Settings.ForcedVideoOutMode.PixelFormat)
                            {
                                // Both ranges of 4:2:0 bi-planar are rejected for LocalVideoOut;
                                // every other defined format passes.
                                case PixelFormat.Yuv420PBiPlanarLimitedRange:
                                case PixelFormat.Yuv420PBiPlanarFullRange:
                                    {
                                        violations.Add(new PipelineViolation()
                                        {
                                            Message = "The pixel format 4:2:0 bi-planar is not supported with a LocalVideoOut.",
                                            ModuleIDs = new List<Guid> { module.ModuleID }
                                        });
                                        break;
                                    }
                            }
                        }
                    }
                }
            }


        }




    }
}
