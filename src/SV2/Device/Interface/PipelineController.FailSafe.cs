/*
 * Switches native fail-safe drawing sources on and off for AVProcessor modules, finding each
 * processor's drawing module by its ModuleID in xmslFailSafeByAVProcessorID. One method runs
 * against the current pipeline and stops drawing once a processor has an active upstream capture
 * and no active downstream streamer or recorder. The other runs before a new pipeline takes effect
 * and decides, for each processor that is kept, whether to start or stop drawing from the captures
 * enabled upstream in the new pipeline. Native failures are only logged, so one failed call does
 * not stop the loop from handling the remaining processors.
 */
using Utilities.Device.Core;
using SV2.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SV2.Device.Interface
{
    internal partial class PipelineController
    {
        /// <summary>
        /// Stops fail-safe drawing for each fail-safe-enabled AVProcessor in the current pipeline
        /// that has an active upstream capture, unless a downstream streamer or recorder is still active.
        /// </summary>
        private void StopAVProcessorFailsafeWhenCaptureAvailable(Pipeline currentFunctionalPipeline)
        {
            // Only AVProcessor modules with InputFailSafe set are considered; any other module
            // type is skipped by the pattern match below.
            foreach (var module in currentFunctionalPipeline.Modules)
            {
                if (module is not AVProcessor processor)
                    continue;

                // Stop drawing fail safe for processors that have it enabled
                if (processor.Settings.InputFailSafe)
                {
                    // The helper fills these caller-created lists, walking upstream from the
                    // processor; only the capture list's count decides whether drawing may stop.
                    var upstreamActiveModules = new List<IModule>();
                    var upStreamActiveCaptures = new List<VideoCapture>();
                    GetUpstreamActiveCaptures(processor, upstreamActiveModules, upStreamActiveCaptures);

                    var upstreamEnabledModules = new List<IModule>();
                    var upStreamEnabledCaptures = new List<VideoCapture>();
                    GetUpstreamEnabledCaptures(processor, upstreamEnabledModules, upStreamEnabledCaptures);

                    // drawing continues while no upstream capture is active
                    if (upStreamActiveCaptures.Count == 0)
                        continue;

                    // drawing continues while a downstream streamer or recorder is active
                    if (IsDownstreamAnyStreamerOrRecorderActive(processor))
                        continue;

                    // No downstream streamer or recorder is active. So stop drawing
                    if (xmslFailSafeByAVProcessorID.TryGetValue(processor.ModuleID, out XmslModuleData xmslModuleData))
                    {
                        // A processor with fail safe enabled but no registered drawing module is
                        // skipped silently; the stop result is logged but never retried.
                        LowLevelReturnCode code = NativeMethods.Xmsl_StopSource(xmslModuleData.Handle);

                        // Log.
                        if (code == LowLevelReturnCode.XmslReturnCode_Success)
                        {
                            var infoMsg = $"Fail safe drawing module {xmslModuleData.Handle} for AVProcessor #{processor.ModuleID} is stopped";
                            Log.Info(infoMsg);
                        }
                        else
                        {
                            var errorMsg = $"Fail safe drawing module {xmslModuleData.Handle} for AVProcessor #{processor.ModuleID} failed Stop command with return code {code}";
                            Log.Error(errorMsg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skips processors that are removed, have fail safe off, or have no drawing module. When
        /// modulesToRemove is null, the null-conditional comparison yields null, which is not equal
        /// to false, so every processor is skipped and nothing is started or stopped.
        /// </summary>
        private void UpdateAVProcessorFailsafeBeforeNewPipeline(Pipeline currentFunctionalPipeline, Pipeline newFunctionalPipeline, HashSet<IModule> modulesToRemove)
        {
            foreach (var module in currentFunctionalPipeline.Modules)
            {
                if (module is not AVProcessor processor)
                    continue;

                // Fail safe enabled, processor kept and drawing module present.
                if (!(processor.Settings.InputFailSafe
                    && modulesToRemove?.Contains(processor) == false
                    && xmslFailSafeByAVProcessorID.TryGetValue(processor.ModuleID, out XmslModuleData xmslModuleData)))
                    continue;

                // Unlike the stop-only method, this path can also start drawing. With at least one
                // enabled capture upstream, the source is started; with none, it is stopped,
                // whatever the downstream state.
                var upstreamEnabledModules = new List<IModule>();
                var upStreamEnabledCaptures = new List<VideoCapture>();
                // The processor's counterpart in the new pipeline is matched on both ModuleID and
                // exact runtime type, so the upstream captures are read from the new wiring rather
                // than the current one.
                var processorCurrentState = newFunctionalPipeline.Modules.FirstOrDefault(m => m.ModuleID == processor.ModuleID && m.GetType() == processor.GetType());
                GetUpstreamEnabledCaptures(processorCurrentState, upstreamEnabledModules, upStreamEnabledCaptures);

                // upstream enabled captures exist.
                if (upStreamEnabledCaptures.Count > 0)
                {
                    // Start fail safe drawing.
                    LowLevelReturnCode code = NativeMethods.Xmsl_StartSource(xmslModuleData.Handle);

                    // Log.
                    if (code == LowLevelReturnCode.XmslReturnCode_Success)
                    {
                        // Success and failure share one message format, naming the native handle
                        // and processor ID so log entries can be traced back to a module.
                        var infoMsg = $"Fail safe drawing module {xmslModuleData.Handle} for AVProcessor #{processor.ModuleID} is started";
                        Log.Info(infoMsg);
                    }
                    else
                    {
                        var errorMsg = $"Fail safe drawing module {xmslModuleData.Handle} for AVProcessor #{processor.ModuleID} failed Start command with return code {code}";
                        Log.Error(errorMsg);
                    }
                }
                // upstream enabled captures not exist.
                else
                {
                    // Stop fail safe drawing.
                    LowLevelReturnCode code = NativeMethods.Xmsl_StopSource(xmslModuleData.Handle);

                    // Log.
                    if (code == LowLevelReturnCode.XmslReturnCode_Success)
                    {
                        // Reached when the new pipeline leaves the processor with no enabled
                        // upstream capture.
                        var infoMsg = $"Fail safe drawing module {xmslModuleData.Handle} for AVProcessor #{processor.ModuleID} is stopped";
                        Log.Info(infoMsg);
                    }
                    else
                    {
                        var errorMsg = $"Fail safe drawing module {xmslModuleData.Handle} for AVProcessor #{processor.ModuleID} failed Stop command with return code {code}";
                        Log.Error(errorMsg);
                    }
                }
            }
        }

    }
}
