/*
 * Runtime controls for the pipeline that is already running. They grab a frame from a video
 * capture module, read or change the UserAction of recorder and streamer modules, list startable
 * modules, set and read audio input and output levels, run an RS232 command loop, and disconnect
 * streamers on a network interface. Reads mostly walk currentFunctionalPipeline. Changes take the
 * DeepClone of pipelinePassedToApply, edit it, pass it to ApplyChangesInternal while holding
 * pipelineChangeAsyncLock, then raise UpdateSettingsChangedAutonomously with the edited pipeline.
 * Audio calls check the port, and a range where one exists, against lowLevelFrontEnd before making
 * the native call on its SessionHandle.
 */
using Nito.AsyncEx;
using Nito.Disposables;
using ServiceStack;
using SV2.Types;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Utilities.Device.Core;

namespace SV2.Device.Interface
{
   internal partial class PipelineController
   {
      #region Methods 

      // *** Public methods. ***
      public SV2.Types.Result GrapVideoInputFrame(int portIndex, string filePath, ImageFileFormat imageFileFormat)
      {
         ResultValue result = ResultValue.Success;

         // The lock is held across the module lookup and the native write, so a pipeline change
         // that takes the same lock cannot run between them.
         using (pipelineChangeAsyncLock.Lock())
         {
            // Takes the first VideoCapture whose PortIndex matches; with no match the cast yields
            // null and the call reports VideoCaptureModuleWithPortIndexNotFound.
            VideoCapture videoCapture = currentFunctionalPipeline.Modules.FirstOrDefault(m => m is VideoCapture && (m as VideoCapture).PortIndex == portIndex) as VideoCapture;
            if (videoCapture != null)
            {
               XmslModuleData data;
               // The native handle comes from xmslInstanceDataByModuleID keyed by ModuleID; a
               // capture module with no entry there gives InstanceDataNotFoundForModuleID rather
               // than a native call.
               if (xmslInstanceDataByModuleID.TryGetValue(videoCapture.ModuleID, out data))
               {
                  // Every native code other than OK collapses to Failure; the specific
                  // LowLevelReturnCode is not carried into the returned Result.
                  if (NativeMethods.Xmsl_WriteNextFrameToImageFile(data.Handle, filePath, imageFileFormat.ToNative(), true) != LowLevelReturnCode.OK)
                  {
                     result = ResultValue.Failure;
                  }
                  else
                  {
                     result = ResultValue.Success;
                  }
               }
               else
               {
                  result = ResultValue.InstanceDataNotFoundForModuleID;
               }
            }
            else
            {
               result = ResultValue.VideoCaptureModuleWithPortIndexNotFound;
            }
         }

         return new Result(result, "PipelineController");
      }

      /// <summary>
      ///    The user action to be associated with the specified <see href="SV2.Types.IModule.ModuleID"/>
      /// </summary>
      public SV2.Types.Result
      SetUserAction(Guid moduleID, UserAction userAction)
      {
         var idFound = false;
         var resultValue = ResultValue.Success;

         // Edits are made on the DeepClone result, and that object is what gets applied and
         // published, not pipelinePassedToApply itself.
         Pipeline clone = pipelinePassedToApply.DeepClone() as Pipeline;

         foreach (var module in clone.Modules)
         {
            if (module.ModuleID == moduleID)
            {
               idFound = true;
               // Only Recorder and the six Streamer settings types listed have a UserAction here;
               // a matching ID on any other module type resets idFound, so the call fails as if
               // the ID were unknown.
               switch (module)
               {
                  case Recorder r:
                     r.Settings.UserAction = userAction;
                     break;
                  case Streamer<RTSPSettings> s:
                     s.Settings.UserAction = userAction;
                     break;
                  case Streamer<RTPSettings> s:
                     s.Settings.UserAction = userAction;
                     break;
                  case Streamer<MPEG2TSSettings> s:
                     s.Settings.UserAction = userAction;
                     break;
                  case Streamer<SRTSettings> s:
                     s.Settings.UserAction = userAction;
                     break;
                  case Streamer<HLSSettings> s:
                     s.Settings.UserAction = userAction;
                     break;
                  case Streamer<RTMPSettings> s:
                     s.Settings.UserAction = userAction;
                     break;
                  default:
                     idFound = false;
                     break;
               }
               // The loop stops at the first module with the ID, whatever its type, so a later
               // module sharing that ID is never examined.
               break;
            }
         }

         if (idFound == true)
         {
            // Only the apply step runs under the lock; the clone and the edit above are done
            // before it is taken.
            using (pipelineChangeAsyncLock.Lock())
            {
               ApplyChangesInternal(clone, localPreviewPassedToApply, null, null, true, isRecordingSupported, disableRecording, ethernetInterface1, ethernetInterface2);
            }

            // Listeners receive the edited clone once the lock has been released.
            this.UpdateSettingsChangedAutonomously?.Invoke(this, new UpdatePipelineEventArgs(clone));
         }
         else
         {
            // An unknown ID and a module type without a UserAction both end here with the same
            // value.
            resultValue = ResultValue.ParameterOutOfAllowableRange;
         }

         return new SV2.Types.Result(resultValue, "SetUserAction");
      }
      /// <summary>
      /// Reads currentFunctionalPipeline, while SetUserAction edits a clone of
      /// pipelinePassedToApply, so the two look at different pipeline objects.
      /// </summary>
      public Tuple<SV2.Types.Result, UserAction>
      GetUserAction(Guid moduleID)
      {
         var idFound = false;
         var resultValue = ResultValue.Success;
         // Returned unchanged alongside the failure Result when no supported module matches.
         var foundAction = UserAction.Undefined;

         foreach (var module in currentFunctionalPipeline.Modules)
         {
            if (module.ModuleID == moduleID)
            {
               idFound = true;
               switch (module)
               {
                  case Recorder r:
                     foundAction = r.Settings.UserAction;
                     break;
                  case Streamer<RTSPSettings> s:
                     foundAction = s.Settings.UserAction;
                     break;
                  case Streamer<RTPSettings> s:
                     foundAction = s.Settings.UserAction;
                     break;
                  case Streamer<MPEG2TSSettings> s:
                     foundAction = s.Settings.UserAction;
                     break;
                  case Streamer<SRTSettings> s:
                     foundAction = s.Settings.UserAction;
                     break;
                  case Streamer<HLSSettings> s:
                     foundAction = s.Settings.UserAction;
                     break;
                  case Streamer<RTMPSettings> s:
                     foundAction = s.Settings.UserAction;
                     break;
                  default:
                     // foundAction stays Undefined, so callers get Undefined together with
                     // ParameterOutOfAllowableRange.
                     idFound = false;
                     break;
               }
               break;
            }
         }

         if (idFound == false)
         {
            resultValue = ResultValue.ParameterOutOfAllowableRange;
         }

         return new Tuple<SV2.Types.Result, UserAction>(new Result(resultValue, "GetUserAction"), foundAction);
      }

      /// <summary>
      /// Produces one entry per recorder or supported streamer, in the order of
      /// currentFunctionalPipeline.Modules; other module types are left out.
      /// </summary>
      public List<StartableModuleInfo> GetStartableModulesInfo()
      {
         bool isValid = false;
         UserAction action = UserAction.Undefined;
         string name = string.Empty;

         var information = new List<StartableModuleInfo>();
         foreach (var module in currentFunctionalPipeline.Modules)
         {
            isValid = true;
            switch (module)
            {
               case Recorder r:
                  action = r.Settings.UserAction;
                  // Joins the prefix and the string form of FileFormat with a dot, so a prefix
                  // "rec" and a format whose string form is "MP4" give "rec.MP4".
                  name = $"{r.Settings.FileNamePrefix}.{r.Settings.FileFormat}";
                  break;
               case Streamer<RTSPSettings> s:
                  action = s.Settings.UserAction;
                  name = s.Settings.FriendlyName;
                  break;
               case Streamer<RTPSettings> s:
                  action = s.Settings.UserAction;
                  name = s.Settings.FriendlyName;
                  break;
               case Streamer<MPEG2TSSettings> s:
                  action = s.Settings.UserAction;
                  name = s.Settings.FriendlyName;
                  break;
               case Streamer<SRTSettings> s:
                  action = s.Settings.UserAction;
                  name = s.Settings.FriendlyName;
                  break;
               case Streamer<HLSSettings> s:
                  action = s.Settings.UserAction;
                  name = s.Settings.FriendlyName;
                  break;
               case Streamer<RTMPSettings> s:
                  action = s.Settings.UserAction;
                  name = s.Settings.FriendlyName;
                  break;
               default:
                  // action and name may still hold the previous module's values, but isValid false
                  // keeps them from being added.
                  isValid = false;
                  break;
            }
            if (isValid == true)
            {
               // ModuleType is Type.ToString, the full type name; for the generic Streamer it
               // includes the settings type argument.
               information.Add(new SV2.Types.StartableModuleInfo()
               {
                  UserAction = action,
                  ModuleID = module.ModuleID,
                  ModuleType = module.GetType().ToString(),
                  Name = name
               });
            }
         }

         return information;
      }

      public bool WaitForInitialInputDetectionToCompleteAsync(TimeSpan giveUpOnInputDetectAfterDuration)
      {
         // Blocks the calling thread despite the name. Task.WaitAny returns -1 on timeout, so the
         // result is true once the completion source's task finishes within the duration, whether
         // it succeeded, faulted or was cancelled.
         return (Task.WaitAny(new Task[] { initialInputDetectionCompletionSource.Task }, giveUpOnInputDetectAfterDuration) == -1) ? false : true;
      }

      public Types.Result SetInputGain(int portIndex, int gain)
      {
         // DomainNotPresent is returned only when the front end has neither analog audio inputs
         // nor a microphone input.
         if (!lowLevelFrontEnd.HasAnalogAudioInputs && !lowLevelFrontEnd.HasMicrophoneInput)
         {
            return new Result(ResultValue.DomainNotPresent, "SetInputGain", $"Input {portIndex} not present");
         }

         // A port is accepted if it is one of the analog input indices or equals the microphone
         // input index.
         if (!lowLevelFrontEnd.AnalogAudioInputPortIndices.Contains(portIndex) && lowLevelFrontEnd.MicrophoneInputPortIndex != portIndex)
         {
            return new Result(ResultValue.ParameterOutOfAllowableRange, "SetInputGain", $"portIndex: {portIndex}");
         }

         Tuple<int, int, double, double> range = null;
         // The bounds check only happens when a range is registered for the port; Item1 and Item2
         // are inclusive limits, so with 0 and 100 a gain of 100 passes and 101 is rejected. A
         // port with no entry is not range-checked.
         if (lowLevelFrontEnd.GainRangesByInputPortIndex.TryGetValue(portIndex, out range))
         {
            if (gain < range.Item1 || gain > range.Item2)
            {
               return new Result(ResultValue.ParameterOutOfAllowableRange, "SetInputGain", $"gain: {gain}, valid range: {range.Item1} {range.Item2}");
            }
         }

         // The boolean true selects the input side of Xmsl_SetAudioVolume; SetOutputVolume makes
         // the same call with false.
         return new LowLevelResult(NativeMethods.Xmsl_SetAudioVolume(lowLevelFrontEnd.SessionHandle, true, (uint)portIndex, (uint)gain), "SetInputGain"); 
      }

      public Types.Result SetInputMute(int portIndex, bool enable)
      {
         if (!lowLevelFrontEnd.HasAnalogAudioInputs && !lowLevelFrontEnd.HasMicrophoneInput)
         {
            return new Result(ResultValue.DomainNotPresent, "SetInputMute", "Input not present");
         }

         if (!lowLevelFrontEnd.AnalogAudioInputPortIndices.Contains(portIndex) && lowLevelFrontEnd.MicrophoneInputPortIndex != portIndex)
         {
            return new Result(ResultValue.ParameterOutOfAllowableRange, "SetInputMute", $"portIndex: {portIndex}");
         }

         return new LowLevelResult(NativeMethods.Xmsl_MuteAudio(lowLevelFrontEnd.SessionHandle, true, (uint)portIndex, enable), "SetInputMute");
      }

      public Types.Result GetInputGainAndMute(int portIndex, out int gain, out double gainInDb, out bool muteEnable)
      {
         // The outputs are zeroed before any check, so every early return hands back 0, 0.0 and
         // false.
         gain = 0;
         gainInDb = 0.0;
         muteEnable = false;

         if (!lowLevelFrontEnd.HasAnalogAudioInputs && !lowLevelFrontEnd.HasMicrophoneInput)
         {
            return new Result(ResultValue.DomainNotPresent, "GetInputGainAndMute", $"Input {portIndex} not present");
         }

         if (!lowLevelFrontEnd.AnalogAudioInputPortIndices.Contains(portIndex) && lowLevelFrontEnd.MicrophoneInputPortIndex != portIndex)
         {
            return new Result(ResultValue.ParameterOutOfAllowableRange, "GetInputGainAndMute", $"portIndex: {portIndex}");
         }

         NativeMethods.Xmsl_AudioVolumeInfo info = new NativeMethods.Xmsl_AudioVolumeInfo();

         // The outputs are filled from info even when retcode is not OK; the caller must check the
         // returned Result.
         var retcode = NativeMethods.Xmsl_GetAudioVolume(lowLevelFrontEnd.SessionHandle, true, (uint)portIndex, ref info);
         gain = (int)info.m_uiCurVolume;
         // The native value is divided by 100, so -650 becomes -6.5; the zero branch gives the
         // same 0.0 the division would.
         gainInDb = info.m_iCurVolumeGainDb != 0 ? info.m_iCurVolumeGainDb / 100.0 : 0.0;
         muteEnable = info.m_bMuted;

         return new LowLevelResult(retcode, "GetInputGainAndMute");
      }

      public Types.Result SetOutputVolume(int portIndex, int volume)
      {
         // Outputs are checked only against AnalogAudioOutputPortIndices; unlike the input
         // methods, there is no separate DomainNotPresent result.
         if (!lowLevelFrontEnd.AnalogAudioOutputPortIndices.Contains(portIndex))
         {
            return new Result(ResultValue.ParameterOutOfAllowableRange, "SetOutputVolume", $"portIndex: {portIndex}");
         }

         Tuple<int, int, double, double> range = null;
         // As with input gain, the limit is enforced only when VolumeRangesByOutputPortIndex has
         // an entry for the port.
         if (lowLevelFrontEnd.VolumeRangesByOutputPortIndex.TryGetValue(portIndex, out range))
         {
            if (volume < range.Item1 || volume > range.Item2)
            {
               return new Result(ResultValue.ParameterOutOfAllowableRange, "SetOutputVolume", $"volume: {volume}, valid range {range.Item1} {range.Item2}");
            }
         }

         return new LowLevelResult(NativeMethods.Xmsl_SetAudioVolume(lowLevelFrontEnd.SessionHandle, false, (uint)portIndex, (uint)volume), "SetOutputVolume"); 
      }

      public Types.Result SetOutputMute(int portIndex, bool enable)
      {
         if (!lowLevelFrontEnd.AnalogAudioOutputPortIndices.Contains(portIndex))
         {
            return new Result(ResultValue.ParameterOutOfAllowableRange, "SetOutputMute", $"portIndex: {portIndex}");
         }

         return new LowLevelResult(NativeMethods.Xmsl_MuteAudio(lowLevelFrontEnd.SessionHandle, false, (uint)portIndex, enable), "SetOutputMute");
      }

      public Types.Result GetOutputVolumeAndMute(int portIndex, out int volume, out double volumeInDb, out bool muteEnable)
      {
         volume = 0;
         volumeInDb = 0.0;
         muteEnable = false;

         if (!lowLevelFrontEnd.AnalogAudioOutputPortIndices.Contains(portIndex))
         {
            return new Result(ResultValue.ParameterOutOfAllowableRange, "GetOutputVolumeAndMute", $"portIndex: {portIndex}");
         }

         NativeMethods.Xmsl_AudioVolumeInfo info = new NativeMethods.Xmsl_AudioVolumeInfo();

         // The false flag selects the output side; the outputs are set from info regardless of
         // retcode.
         var retcode = NativeMethods.Xmsl_GetAudioVolume(lowLevelFrontEnd.SessionHandle, false, (uint)portIndex, ref info);
         volume = (int)info.m_uiCurVolume;
         volumeInDb = info.m_iCurVolumeGainDb != 0 ? info.m_iCurVolumeGainDb / 100.0 : 0.0;
         muteEnable = info.m_bMuted;

         return new LowLevelResult(retcode, "GetOutputVolumeAndMute");
      }

      // *** Internal methods. ***

      internal Thread StartRS232Thread(CancellationToken cancelToken, SerialPort serialPort)
      {
         // These instances are created once per thread and reused for every line received, so
         // state a command keeps between calls persists across lines.
         RS232CommandBase[] commands = { new HelpCommand(), new EchoCommand(), new ListStreamersCommand(), new EnableStreamerCommand(),
            new DisableStreamerCommand(), new ListRecordersCommand(), new EnableRecorderCommand(), new DisableRecorderCommand(), new RebootCommand() };
         // Captured by the lambda and passed by ref to Process, so a command can switch echoing on
         // or off for the following lines.
         bool echo = false;
         Thread thread = new Thread(() =>
         {
            // The outer loop restarts reading after an exception; it is left only through the
            // break after the inner loop, which happens only on cancellation.
            while (true)
            {
               try
               {
                  while (true)
                  {
                     // Waiting for user to send message on the COM port
                     if (cancelToken.IsCancellationRequested)
                     {
                        break;
                     }
                     string line = string.Empty;
                     char ch;
                     while (true)
                     {
                        if (cancelToken.IsCancellationRequested)
                        {
                           break;
                        }
                        // Polls every 100 ms instead of blocking in ReadChar, so a cancellation
                        // request is noticed even when no data arrives.
                        if (serialPort.BytesToRead == 0)
                        {
                           Thread.Sleep(100);
                           continue;
                        }
                        ch = (char)serialPort.ReadChar();
                        // Only a carriage return ends a line and writes the ">" prompt; any other
                        // character, including '\n', is appended to the line.
                        if (ch == '\r')
                        {
                           serialPort.WriteLine(">");
                           break;
                        }
                        // With echo on, every character is echoed as it arrives; the whole line
                        // goes to the commands after Enter.
                        if (echo)
                        {
                           serialPort.Write(ch.ToString());
                        }
                        line += ch;
                     }
                     if (cancelToken.IsCancellationRequested)
                     {
                        break;
                     }
                     // A command works on a copy of the pipeline now applied; when it changed the
                     // copy, the copy is applied as SetUserAction applies its own.
                     Pipeline pipeline = pipelinePassedToApply.DeepClone() as Pipeline;
                     // Each command in turn has Text set to the line before IsAMatch is asked, so
                     // commands earlier in the array keep this line in Text even when they don't
                     // match.
                     RS232CommandBase command = commands.FirstOrDefault(c => { c.Text = line; return c.IsAMatch(); });
                     if (command == null)
                     {
                        serialPort.WriteLine("Error: Unknown command\r");
                        continue;
                     }
                     command.SerialPort = serialPort;
                     // Process gets the cloned pipeline, the unit address and echo by reference; a
                     // true result means the clone was changed and must be applied and announced.
                     if (command.Process(pipeline, unitIPAddress, ref echo))
                     {
                        using (pipelineChangeAsyncLock.Lock())
                        {
                           ApplyChangesInternal(pipeline, localPreviewPassedToApply, null, null, true, isRecordingSupported, disableRecording, ethernetInterface1, ethernetInterface2);
                        }
                        this.UpdateSettingsChangedAutonomously?.Invoke(this, new UpdatePipelineEventArgs(pipeline));
                     }
                  }
                  break;
               }
               catch (Exception ex)
               {
                  // The exception is printed and the loop waits up to 100 ms, or less if
                  // cancellation is signalled, then starts a fresh line; any partly read line is
                  // lost.
                  Console.WriteLine(ex.ToString());
                  cancelToken.WaitHandle.WaitOne(100);
               }
            }
         });
         thread.Name = "PipeCtl/Rs232";
         // The thread starts at once; callers stop it through the token and can join the returned
         // Thread.
         thread.Start();

         return thread;
      }

      internal async Task DisconnectXmslNetServerOnInterfaceAsync(NetworkInterfaceId netInterface)
      {
         // Awaits the async lock so no pipeline change runs while matching streamers are
         // disconnected.
         using (await pipelineChangeAsyncLock.LockAsync().ConfigureAwait(false))
         {
            // Figure out which streaming application is using the specified network interface (eth0/eth1)

            foreach(var module in pipelinePassedToApply.Modules.Where(m => Pipeline.IsAStreamerModule(m)))
            {
               // Every streamer in pipelinePassedToApply whose base settings name this interface
               // is disconnected, not just the first.
               if (StreamerHelper.GetBaseSettings(module).NetworkInterface == netInterface)
               {
                  this.DisconnectStreamerOrRecorder(module, true);
               }
            }
         }
      }

      // *** Private methods. ***
      private static void GetDownstreamTerminalModules(IModule module, List<IModule> downstreamTerminalModules)
      {
         var unaryOutput = module as IOutModule;
         var multipleOutputs = module as IOutModules;


         if (unaryOutput?.Out != null)
         {
            GetDownstreamTerminalModules(unaryOutput.Out, downstreamTerminalModules);
         }
         else if (multipleOutputs != null && multipleOutputs.Outs?.Count > 0)
         {
            foreach (var outModule in multipleOutputs.Outs)
            {
               GetDownstreamTerminalModules(outModule, downstreamTerminalModules);
            }
         }
         else
         {
            downstreamTerminalModules.Add(module);
         }
      }

      /// <summary>
      /// Mirror of the downstream walk toward the sources: In is preferred over Ins, and a module
      /// with no inputs is added as a root, once per path that reaches it.
      /// </summary>
      private static void GetUpstreamRootModules(IModule module, List<IModule> upstreamRootModules)
      {
         var unaryInput = module as IInModule;
         var multipleInputs = module as IInModules;

         if (unaryInput?.In != null)
         {
            GetUpstreamRootModules(unaryInput.In, upstreamRootModules);
         }
         else if (multipleInputs != null && multipleInputs.Ins?.Count > 0)
         {
            foreach (var inModule in multipleInputs.Ins)
            {
               GetUpstreamRootModules(inModule, upstreamRootModules);
            }
         }
         else
         {
            upstreamRootModules.Add(module);
         }
      }

      /// <summary>
      /// Fills a null or zero-length StreamSourceAddress with StreamSourceAddressAutomatic.Ipv4;
      /// any address already set is left as it is.
      /// </summary>
      private void UpgradeNetworkInterfaceSettings(StreamingProtocolSettingsBase settings)
      {
         if (settings.StreamSourceAddress == null || settings.StreamSourceAddress.Length == 0)
         {
            settings.StreamSourceAddress = SV2.Types.StreamSourceAddressAutomatic.Ipv4;
         }
      }

      #endregion Methods 
   }
}
