using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
#if NET
using System.Net.NetworkInformation;
#endif
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Xml.Serialization;
using SV2.Types;
using SV2.Device.Interface;
using Encoder = SV2.Types.Encoder;
using Utilities.Device.Core;
using System.Globalization;
using System.Collections.Concurrent;
using Description = System.ComponentModel.DescriptionAttribute;
using System.ComponentModel;
using NLog.Targets.Wrappers;

namespace SV2.Device.Interface
{
    internal partial class PipelineController
    {
        private void AnalyzePipelineChanges(Pipeline originalPipeline, Pipeline modifiedPipeline, Dictionary<Guid, IModule> originalModuleByModifiedModuleID, HashSet<IModule> modulesToRemove, HashSet<IModule> modulesToAdd, HashSet<IModule> modulesToDisconnect, Dictionary<string, Credentials> modifiedStreamCredentials, bool isRecordingSupported, bool disableRecording, bool ethernetInterfaceChanged)
        {
            originalModuleByModifiedModuleID.Clear();
            modulesToRemove.Clear();
            modulesToAdd.Clear();
            modulesToDisconnect.Clear();

            // Compare this pipeline to the last pipeline
            List<Guid> modifiedModuleIDsMatchedOrHandled = new List<Guid>();
            foreach (IModule originalModule in originalPipeline.Modules)
            {
                // Compare modules by basic definition
                IModule modifiedModule = modifiedPipeline.Modules.FirstOrDefault(m =>
                    m.GetType() == originalModule.GetType() &&
                    m.ModuleID == originalModule.ModuleID);

                if (modifiedModule != null)
                {
                    // Track overall progress
                    originalModuleByModifiedModuleID[modifiedModule.ModuleID] = originalModule;
                    modifiedModuleIDsMatchedOrHandled.Add(modifiedModule.ModuleID);

                    // Initialize state variables to indicate if this module should be destroyed or disconnected
                    bool moduleConfigChanged = false;
                    bool moduleInputConnectionChanged = false;
                    bool moduleResultChangesPropogated = false;

                    // Detect differences
                    if (originalModule is VideoCapture)
                    {
                        moduleConfigChanged = ((VideoCapture)originalModule).Settings != ((VideoCapture)modifiedModule).Settings;
                        
                        if (moduleConfigChanged)
                        {
                            Log.Info($"Video capture module #{originalModule.ModuleID} to be destroyed - settings have changed");
                        }
                    }
                    else if (originalModule is AudioCapture)
                    {
                        moduleConfigChanged = ((AudioCapture)originalModule).Settings != ((AudioCapture)modifiedModule).Settings;

                        if (moduleConfigChanged)
                        {
                            Log.Info($"Audio capture module #{originalModule.ModuleID} to be destroyed - settings have changed");
                        }
                    }
                    else if (originalModule is AnalogAudioCapture)
                    {
                        moduleConfigChanged = ((AnalogAudioCapture)originalModule).Settings != ((AnalogAudioCapture)modifiedModule).Settings;
                        
                        if (moduleConfigChanged)
                        {
                            Log.Info($"Analog audio capture module #{originalModule.ModuleID} to be destroyed - settings have changed");
                        }
                    }
                    else if (originalModule is MicrophoneCapture)
                    {
                        moduleConfigChanged = ((MicrophoneCapture)originalModule).Settings != ((MicrophoneCapture)modifiedModule).Settings;
                        
                        if (moduleConfigChanged)
                        {
                            Log.Info($"Microphone capture module #{originalModule.ModuleID} to be destroyed - settings have changed");
                        }
                    }
                    else if (originalModule is AnalogAudioOutput)
                    {
                        moduleConfigChanged = ((AnalogAudioOutput)originalModule).Settings != ((AnalogAudioOutput)modifiedModule).Settings;
                        
                        if (moduleConfigChanged)
                        {
                            Log.Info($"Analog audio output module #{originalModule.ModuleID} to be destroyed - settings have changed");
                        }

                        moduleInputConnectionChanged = true;
                    }
                    else if (originalModule is VideoProcessorSource)
                    {
                        VideoProcessorSource originalPipelineModuleAsVideoProcessorSource = originalModule as VideoProcessorSource;
                        VideoProcessorSource configuredPipelineModuleAsVideoProcessorSource = modifiedModule as VideoProcessorSource;

                        moduleConfigChanged = originalPipelineModuleAsVideoProcessorSource.Settings != configuredPipelineModuleAsVideoProcessorSource.Settings;
                        
                        if (moduleConfigChanged)
                        {
                            Log.Info($"VideoProcessorSource module #{originalModule.ModuleID} to be destroyed - settings have changed");
                        }

                        if (moduleConfigChanged ||
                            originalPipelineModuleAsVideoProcessorSource.In.ModuleID != configuredPipelineModuleAsVideoProcessorSource.In.ModuleID ||
                            originalPipelineModuleAsVideoProcessorSource.Out.ModuleID != configuredPipelineModuleAsVideoProcessorSource.Out.ModuleID)
                        {
                            modulesToDisconnect.Add(originalPipelineModuleAsVideoProcessorSource);
                            
                            Log.Info($"VideoProcessorSource module #{originalModule.ModuleID} to be disconnected - capture or AVProcessor connection has changed");
                        }
                    }
                    else if (originalModule is AudioProcessorSource)
                    {
                        AudioProcessorSource originalPipelineModuleAsVideoProcessorSource = originalModule as AudioProcessorSource;
                        AudioProcessorSource configuredPipelineModuleAsVideoProcessorSource = modifiedModule as AudioProcessorSource;

                        moduleConfigChanged = originalPipelineModuleAsVideoProcessorSource.Settings != configuredPipelineModuleAsVideoProcessorSource.Settings;
                        
                        if (moduleConfigChanged)
                        {
                            Log.Info($"AudioProcessorSource module #{originalModule.ModuleID} to be destroyed - settings have changed");
                        }

                        if (moduleConfigChanged ||
                            originalPipelineModuleAsVideoProcessorSource.In.ModuleID != configuredPipelineModuleAsVideoProcessorSource.In.ModuleID ||
                            originalPipelineModuleAsVideoProcessorSource.Out.ModuleID != configuredPipelineModuleAsVideoProcessorSource.Out.ModuleID)
                        {
                            modulesToDisconnect.Add(originalPipelineModuleAsVideoProcessorSource);
                            
                            Log.Info($"AudioProcessorSource module #{originalModule.ModuleID} to be disconnected - capture or AVProcessor connection has changed");
                        }
                    }
                    else if (originalModule is AVProcessor)
                    {
                        AVProcessor originalPipelineModuleAsAVProcessor = originalModule as AVProcessor;
                        AVProcessor configuredPipelineModuleAsAVProcessor = modifiedModule as AVProcessor;

                        moduleConfigChanged = originalPipelineModuleAsAVProcessor.Settings != configuredPipelineModuleAsAVProcessor.Settings;
                        
                        if (moduleConfigChanged)
                        {
                            Log.Info($"AVProcessor module #{originalModule.ModuleID} to be destroyed - settings have changed");
                        }

                        int originalPipelineVideoInputsCount = originalPipelineModuleAsAVProcessor.Ins.Where(x => x != null).Count();
                        int configuredPipelineVideoInputsCount = configuredPipelineModuleAsAVProcessor.Ins.Where(x => x != null).Count();
                        if ((originalPipelineVideoInputsCount > 1 || originalPipelineModuleAsAVProcessor.Settings.InputFailSafe) !=
                            (configuredPipelineVideoInputsCount > 1 || configuredPipelineModuleAsAVProcessor.Settings.InputFailSafe))
                        {
                            foreach (IModule module in originalPipelineModuleAsAVProcessor.Ins.Where(x => x != null))
                            {
                                modulesToDisconnect.Add(module);
                            }

                            moduleConfigChanged = true;
                            
                            Log.Info($"AVProcessor module #{originalModule.ModuleID} to be destroyed - passing " +
                                    $"from {originalPipelineVideoInputsCount} video input(s) to {configuredPipelineVideoInputsCount} video input(s).");
                        }
                    }
                    else if (originalModule is Encoder)
                    {
                        Encoder originalPipelineModuleAsEncoder = originalModule as Encoder;
                        Encoder configuredPipelineModuleAsEncoder = modifiedModule as Encoder;

                        moduleConfigChanged = originalPipelineModuleAsEncoder.Settings != configuredPipelineModuleAsEncoder.Settings;
                        if (moduleConfigChanged)
                        {
                            modulesToDisconnect.UnionWith(originalPipelineModuleAsEncoder.Outs);
                            
                            Log.Info($"Encoder module #{originalModule.ModuleID} to have its downstream modules disconnected and itself " +
                                $"be destroyed - settings have changed");
                        }
                        else if (originalPipelineModuleAsEncoder.In.ModuleID != configuredPipelineModuleAsEncoder.In.ModuleID)
                        {
                            modulesToDisconnect.UnionWith(originalPipelineModuleAsEncoder.Outs);
                            
                            Log.Info($"Encoder module #{originalModule.ModuleID} input has changed from {originalPipelineModuleAsEncoder.In.ModuleID} " +
                                $"to {configuredPipelineModuleAsEncoder.In.ModuleID} - downstream modules to be disconnected");
                        }
                    }
                    else if (originalModule.GetType() == typeof(Streamer<MPEG2TSSettings>))
                    {
                        moduleConfigChanged =
                            ((Streamer<MPEG2TSSettings>)originalModule).Settings != ((Streamer<MPEG2TSSettings>)modifiedModule).Settings ||
                            !IsStreamerOrRecorderAVSettingCompatibleWithCurrentInputSignals(modifiedModule, true) ||
                            ethernetInterfaceChanged;

                        moduleInputConnectionChanged = true;
                        moduleResultChangesPropogated = true;
                    }
                    else if (originalModule.GetType() == typeof(Streamer<SRTSettings>))
                    {
                        moduleConfigChanged =
                            ((Streamer<SRTSettings>)originalModule).Settings != ((Streamer<SRTSettings>)modifiedModule).Settings ||
                            !IsStreamerOrRecorderAVSettingCompatibleWithCurrentInputSignals(modifiedModule, true) ||
                            ethernetInterfaceChanged;

                        var streamer = originalModule as Streamer<SRTSettings>;

                        if (!moduleConfigChanged)
                        {
                           string basePort = streamer.Settings.BasePort.ToString();
                           if (!string.IsNullOrEmpty(basePort) && modifiedStreamCredentials != null && modifiedStreamCredentials.ContainsKey(basePort))
                           {
                              Credentials currentCredentials = streamCredentials.RetrieveCredentials(streamer.Settings.BasePort.ToString());
                              Credentials modifiedCredentials = modifiedStreamCredentials[basePort];

                              moduleConfigChanged = currentCredentials != modifiedCredentials;

                           }
                        }

                        if (!moduleConfigChanged)
                        {
                           if (streamer.Settings.SrtConnectionMode == SrtConnectionMode.RendezVous ||
                               streamer.Settings.SrtConnectionMode == SrtConnectionMode.Caller)
                           {
                              string unicastHostName = GetUnicastHostNameFromSrtSettings(streamer);

                              lock (ipInfoByHostNameLock)
                              {
                                 if (!string.IsNullOrWhiteSpace(unicastHostName) &&
                                    ipInfoByHostName.TryGetValue(unicastHostName, out UnicastHostNameToIPInfo unicastHostNameToIPInfo))
                                 {
                                    if (unicastHostNameToIPInfo.IPRecentlyChanged)
                                    {
                                       moduleConfigChanged = true;
                                    }
                                 }
                              }
                           }
                        }

                        moduleInputConnectionChanged = true;
                        moduleResultChangesPropogated = true;
                    }
                    else if (originalModule.GetType() == typeof(Streamer<RTMPSettings>))
                    {
                        moduleConfigChanged =
                            ((Streamer<RTMPSettings>)originalModule).Settings != ((Streamer<RTMPSettings>)modifiedModule).Settings ||
                            !IsStreamerOrRecorderAVSettingCompatibleWithCurrentInputSignals(modifiedModule, true) ||
                            ethernetInterfaceChanged;

                        if (!moduleConfigChanged)
                        {
                            string pushLocation = ((Streamer<RTMPSettings>)originalModule).Settings.PushLocation;
                            if (!string.IsNullOrEmpty(pushLocation) && modifiedStreamCredentials != null && modifiedStreamCredentials.ContainsKey(pushLocation))
                            {
                                Credentials currentCredentials = streamCredentials.RetrieveCredentials(((Streamer<RTMPSettings>)originalModule).Settings.PushLocation);
                                Credentials modifiedCredentials = modifiedStreamCredentials[pushLocation];

                                moduleConfigChanged = currentCredentials != modifiedCredentials;
                            }
                        }

                        moduleInputConnectionChanged = true;
                        moduleResultChangesPropogated = true;
                    }
                    else if (originalModule.GetType() == typeof(Streamer<RTPSettings>))
                    {
                        moduleConfigChanged =
                            ((Streamer<RTPSettings>)originalModule).Settings != ((Streamer<RTPSettings>)modifiedModule).Settings ||
                            !IsStreamerOrRecorderAVSettingCompatibleWithCurrentInputSignals(modifiedModule, true) ||
                            ethernetInterfaceChanged;

                        moduleInputConnectionChanged = true;
                        moduleResultChangesPropogated = true;
                    }
                    else if (originalModule.GetType() == typeof(Streamer<RTSPSettings>))
                    {
                        moduleConfigChanged =
                            ((Streamer<RTSPSettings>)originalModule).Settings != ((Streamer<RTSPSettings>)modifiedModule).Settings ||
                            !IsStreamerOrRecorderAVSettingCompatibleWithCurrentInputSignals(modifiedModule, true) ||
                            ethernetInterfaceChanged;

                        if (!moduleConfigChanged)
                        {
                            string pathSuffix = ((Streamer<RTSPSettings>)originalModule).Settings.PathSuffix;
                            if (!string.IsNullOrEmpty(pathSuffix) && modifiedStreamCredentials != null && modifiedStreamCredentials.ContainsKey(pathSuffix))
                            {
                                Credentials currentCredentials = streamCredentials.RetrieveCredentials(((Streamer<RTSPSettings>)originalModule).Settings.PathSuffix);
                                Credentials modifiedCredentials = modifiedStreamCredentials[pathSuffix];

                                moduleConfigChanged = currentCredentials != modifiedCredentials;
                            }
                        }

                        moduleInputConnectionChanged = true;
                        moduleResultChangesPropogated = true;
                    }
                    else if (originalModule.GetType() == typeof(Streamer<HLSSettings>))
                    {
                        moduleConfigChanged =
                           ((Streamer<HLSSettings>)originalModule).Settings != ((Streamer<HLSSettings>)modifiedModule).Settings ||
                           !IsStreamerOrRecorderAVSettingCompatibleWithCurrentInputSignals(modifiedModule, true) ||
                           ethernetInterfaceChanged;

                        moduleInputConnectionChanged = true;
                        moduleResultChangesPropogated = true;
                    }
                    else if (originalModule.GetType() == typeof(Recorder))
                    {
                        moduleConfigChanged = false;

                        RecorderSettings originalRecorderSettings = ((Recorder)originalModule).Settings;
                        RecorderSettings modifiedRecorderSettings = ((Recorder)modifiedModule).Settings;

                        if (disableRecording || !isRecordingSupported)
                        {
                            modifiedRecorderSettings.IsRecordingScheduled = false;
                            modifiedRecorderSettings.UserAction = UserAction.Stop;

                            Log.Info($"Recording settings ignored for module {modifiedModule.ModuleID}. " +
                                $"Recording not {(isRecordingSupported ? "supported" : "allowed")}");
                        }

                        if (modifiedRecorderSettings.IsRecordingScheduled)
                        {
                            // Tell .NET to clear any/all cached cultural data so it will reload any changes made by updates to the OS.
                            CultureInfo.CurrentCulture.ClearCachedData();

                            DateTime startTime = DateTime.SpecifyKind(modifiedRecorderSettings.StartRecordingTime, DateTimeKind.Local).ToUniversalTime();
                            DateTime stopTime = DateTime.SpecifyKind(modifiedRecorderSettings.StopRecordingTime, DateTimeKind.Local).ToUniversalTime();

                            // some sanity checks to make sure the setting is possible - we need at least some time window
                            if (startTime >= stopTime)
                            {
                                Log.Debug($"[PipelineController/MatchPipelineModules](FAIL) Start time ({startTime.ToString("yyyy-MM-dd HH:mm:ss")}) is " +
                                    $"after stop time ({stopTime.ToString("yyyy-MM-dd HH:mm:ss")}). Stopping scheduled recording " +
                                    $"for {modifiedModule.ModuleID}.");
                                modifiedRecorderSettings.UserAction = UserAction.Stop;
                                modifiedRecorderSettings.IsRecordingScheduled = false;
                            }
                            else
                            {
                                startTime = startTime.Subtract(TimeSpan.FromSeconds(5));
                                DateTime timeNow = DateTime.UtcNow;

                                if (startTime > timeNow)
                                {
                                    Log.Debug($"[PipelineController/MatchPipelineModules] Current time ({timeNow.ToString("yyyy-MM-dd HH:mm:ss")}) " +
                                        $"is before start time ({startTime.ToString("yyyy-MM-dd HH:mm:ss")}). Stopping recording and wait for " +
                                        $"scheduled recording for recorder {modifiedModule.ModuleID}.");
                                    modifiedRecorderSettings.UserAction = UserAction.Stop;
                                }
                                else if (startTime < timeNow && stopTime > timeNow)
                                {
                                    Log.Debug($"[PipelineController/MatchPipelineModules] Current time ({timeNow.ToString("yyyy-MM-dd HH:mm:ss")}) is " +
                                        $"between start time({startTime.ToString("yyyy-MM-dd HH:mm:ss")}) and " +
                                        $"stop time({stopTime.ToString("yyyy-MM-dd HH:mm:ss")}). Starting scheduled recording " +
                                        $"for recorder {modifiedModule.ModuleID}.");
                                    modifiedRecorderSettings.UserAction = UserAction.Start;
                                }
                                else if (stopTime < timeNow)
                                {
                                    Log.Debug($"[PipelineController/MatchPipelineModules] Current time ({timeNow.ToString("yyyy-MM-dd HH:mm:ss")}) is " +
                                        $"after Stop time({stopTime.ToString("yyyy-MM-dd HH:mm:ss")}). Stopping scheduled recording for " +
                                        $"recorder {modifiedModule.ModuleID}.");
                                    modifiedRecorderSettings.UserAction = UserAction.Stop;
                                    modifiedRecorderSettings.IsRecordingScheduled = false;
                                }
                            }
                        }

                        moduleConfigChanged =
                           originalRecorderSettings.UserAction != modifiedRecorderSettings.UserAction ||
                           originalRecorderSettings.FileNamePrefix != modifiedRecorderSettings.FileNamePrefix ||
                           originalRecorderSettings.FileFormat != modifiedRecorderSettings.FileFormat ||
                           originalRecorderSettings.Fmp4Requested != modifiedRecorderSettings.Fmp4Requested ||
                           originalRecorderSettings.LimitFileDuration != modifiedRecorderSettings.LimitFileDuration ||
                           originalRecorderSettings.RecordingPath != modifiedRecorderSettings.RecordingPath ||
                           (originalRecorderSettings.IsRecordingScheduled != modifiedRecorderSettings.IsRecordingScheduled);

                        if (!moduleConfigChanged)
                        {
                            moduleConfigChanged = !IsStreamerOrRecorderAVSettingCompatibleWithCurrentInputSignals(modifiedModule, true);
                        }

                        if (!moduleConfigChanged && modifiedRecorderSettings.LimitFileDuration)
                        {
                            moduleConfigChanged = originalRecorderSettings.MaxFileDuration != modifiedRecorderSettings.MaxFileDuration;

                            if (moduleConfigChanged)
                            {
                                Log.Debug($"[PipelineController/MatchPipelineModules] Difference in recording settings detected for " +
                                    $"recorder {modifiedModule.ModuleID}.");
                            }
                        }

                        moduleInputConnectionChanged = true;
                        moduleResultChangesPropogated = true;
                    }

                    bool moduleShouldBeDestroyedAndRecreated = false;

                    // Check if the module should be destroyed and recreated due to a change in its properties
                    if (moduleConfigChanged)
                    {
                        // Module changed, destroy and recreate module
                        modulesToRemove.Add(originalModule);
                        modulesToAdd.Add(modifiedModule);
                        moduleShouldBeDestroyedAndRecreated = true;
                    }

                    // If a higher level module doesn't need to be destroyed and recreated, check and see if any upstream modules have a change
                    // in pixel format or frame size that would trigger a downstream recreation of this module
                    if (!moduleShouldBeDestroyedAndRecreated && moduleResultChangesPropogated)
                    {
                        PixelFormat newPipelineModulePixelFormat;
                        Size newPipelineModuleFrameSize;
                        FrameRate newPipelineModuleFrameRate;
                        GetStreamSettingsFromEncoderAndUp(modifiedModule as IInModule, out newPipelineModulePixelFormat, out newPipelineModuleFrameSize, out newPipelineModuleFrameRate);

                        XmslModuleData xmslPipelineModuleData;
                        if (xmslInstanceDataByModuleID.TryGetValue(originalModule.ModuleID, out xmslPipelineModuleData))
                        {
                            Streamer<HLSSettings> streamerModifiedModule = modifiedModule as Streamer<HLSSettings>;
                            if (streamerModifiedModule != null)
                            {
                                if (streamerModifiedModule.Settings.LadderLevelSettings.IsEnabled && (originalModule as IInModule).In as Encoder != null)
                                {
                                    Size previousFrameSize = xmslPipelineModuleData.FrameSize;

                                    Size configuredPipelineModuleLadderVideoSize;
                                    if (streamerModifiedModule.Settings.UseAutoLadderConfiguration)
                                    {
                                        if (streamerModifiedModule.Settings.LadderLevelSettings.LadderIndex > 0)
                                        {
                                            configuredPipelineModuleLadderVideoSize = HLSLadderLevelsHelper.GetLadderLevel(
                                                streamerModifiedModule.Settings.LadderLevelSettings.LadderIndex,
                                                streamerModifiedModule.Settings.LadderLevelSettings.LadderCount,
                                                new Size() { Width = newPipelineModuleFrameSize.Width, Height = newPipelineModuleFrameSize.Height },
                                                streamerModifiedModule.Settings.LadderLevelSettings.VideoBitRate
                                                ).LadderVideoSize;
                                        }
                                        else
                                            configuredPipelineModuleLadderVideoSize = newPipelineModuleFrameSize;
                                    }
                                    else
                                    {
                                        configuredPipelineModuleLadderVideoSize = streamerModifiedModule.Settings.LadderLevelSettings.LadderVideoSize;
                                        previousFrameSize = xmslPipelineModuleData.FrameSize;
                                    }

                                    if ((xmslPipelineModuleData.PixelFormat != newPipelineModulePixelFormat || 
                                        previousFrameSize != configuredPipelineModuleLadderVideoSize))
                                    {
                                        modulesToRemove.Add(originalModule);
                                        modulesToAdd.Add(modifiedModule);
                                        moduleShouldBeDestroyedAndRecreated = true;

                                        Log.Info($"{originalModule.GetType().Name} module #{originalModule.ModuleID} to be re-created - upstream " +
                                            $"pixel format or frame size has changed");
                                    }
                                }
                            }
                            else if (xmslPipelineModuleData.PixelFormat != newPipelineModulePixelFormat || xmslPipelineModuleData.FrameSize != newPipelineModuleFrameSize)
                            {
                                modulesToRemove.Add(originalModule);
                                modulesToAdd.Add(modifiedModule);
                                moduleShouldBeDestroyedAndRecreated = true;

                                Log.Info($"{originalModule.GetType().Name} module #{originalModule.ModuleID} to be re-created - upstream " +
                                    $"pixel format or frame size has changed");
                            }
                        }
                    }

                    // Check if the module should be disconnected from its upstream module due to an input module change
                    if (!moduleShouldBeDestroyedAndRecreated && moduleInputConnectionChanged)
                    {
                        IInModule originalModuleAsInModule = (IInModule)originalModule;
                        IInModule modifiedModuleAsInModule = (IInModule)modifiedModule;

                        if (originalModuleAsInModule.In.ModuleID != modifiedModuleAsInModule.In.ModuleID)
                        {
                            modulesToDisconnect.Add(originalModule);

                            Log.Info($"{originalModule.GetType().Name} module #{originalModule.ModuleID} to be " +
                                $"disconnected - input has changed from #{originalModuleAsInModule.In.ModuleID} " +
                                $"to #{modifiedModuleAsInModule.In.ModuleID}");
                        }
                    }
                }

                // Original module not found in modified pipeline, mark the module to be disconnected and destroyed
                if (modifiedModule == null)
                {
                    modulesToRemove.Add(originalModule);
                    Log.Info($"{originalModule.GetType().Name} module #{originalModule.ModuleID} to be removed - " +
                            $"no match found in the modified pipeline");

                    if (originalModule is VideoProcessorSource || originalModule is AudioProcessorSource)
                    {
                        Log.Info($"{originalModule.GetType().Name} module #{originalModule.ModuleID} to be disconnected " +
                            $"before destruction");

                        modulesToDisconnect.Add(originalModule);
                    }
                }
            }

            foreach (IModule module in new List<IModule>(modifiedPipeline.Modules.Where(m => !modifiedModuleIDsMatchedOrHandled.Contains(m.ModuleID))))
            {
                // Remaining module in modified pipeline not found in original pipeline, mark to be created
                Log.Info($"{module.GetType().Name} module #{module.ModuleID} to be added - no match found in the original pipeline");
                modulesToAdd.Add(module);
            }
        }

    }
}
