/*
 * Connects native XMSL modules for the pipeline controller: a processor's compositor or a capture
 * is linked to the streamer, recorder or analog audio output modules that consume it. Both connect
 * paths look up native handles in xmslInstanceDataByModuleID and check xmslConnections before
 * calling Xmsl_ConnectModule, so a link already recorded there is reported rather than made twice,
 * and each successful link is appended to that list. ConnectXMSLCompositorToTerminalModules starts
 * from default link parameter structs and hands them to ConnectDownstreamXMSLModules. That method
 * walks processor outputs to encoders and encoder outputs to consumers, fills the video or audio
 * link parameters from encoder settings, and returns one result per decision. The helpers at the
 * end adjust those video parameters, deriving the GOP from a temporal interval and forcing fit
 * scaling for fail-safe HLS streamers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SV2.Types;

namespace SV2.Device.Interface
{
   internal partial class PipelineController
   {
      #region Connection-Related Methods

      /// <summary>
      /// Links the XMSL instance that belongs to the processor to every streamer or recorder behind
      /// the processor's encoders. It returns PIPELINE_ERROR without connecting anything when the
      /// processor has no XMSL instance data.
      /// </summary>
      private AggregateResult ConnectXMSLCompositorToTerminalModules(AVProcessor processor)
      {
         XmslModuleData xmlInstanceData;
         // The processor's own XMSL handle is the link source, so the compositor output rather
         // than any capture feeds the downstream modules.
         if (xmslInstanceDataByModuleID.TryGetValue(processor.ModuleID, out xmlInstanceData))
         {
            // Both structs start zeroed. ConnectDownstreamXMSLModules fills in the fields from
            // each encoder's settings before each connect call.
            NativeMethods.Xmsl_ModLinkAudioParam audioLinkParameters = new NativeMethods.Xmsl_ModLinkAudioParam();
            NativeMethods.Xmsl_ModLinkVideoParam videoLinkParameters = new NativeMethods.Xmsl_ModLinkVideoParam();

            // The processor is passed both as the processor whose outputs are walked and as the
            // source module. An AVProcessor passes the source-type check and is not an audio
            // capture, so its links go to destination input 0 unless an upstream audio capture
            // changes the audio parameters.
            return ConnectDownstreamXMSLModules(processor, processor, xmlInstanceData.Handle, ref videoLinkParameters,
               ref audioLinkParameters);
         }

         return new AggregateResult(ResultValue.PIPELINE_ERROR, nameof(ConnectXMSLCompositorToTerminalModules));
      }

      private Result ConnectXMSLCaptureToAnalogAudioOutput(IOutModules capture,
         XmslModuleData captureXMSLData, AnalogAudioOutput analogAudioOut)
      {
         // With audio disabled on the device no XMSL capture exists for the audio input, so the
         // method reports PIPELINE_ERROR instead of trying to connect.
         if (!isAudioEnabledOnDevice)
         {
            string message = $"{capture.GetType().Name} #{capture.ModuleID} does not exist at the XMSL layer because all audio is disabled.";
            Log.Info(message);

            return new Result(ResultValue.PIPELINE_ERROR, nameof(ConnectXMSLCaptureToAnalogAudioOutput), message);
         }

         // Only 44100 Hz, 48000 Hz or 0 are accepted; missing AudioParameters also pass. For
         // example, a capture reporting 32000 Hz is rejected here with PIPELINE_ERROR and no
         // native call is made.
         if (captureXMSLData.AudioParameters != null &&
             (captureXMSLData.AudioParameters.SamplingRate != 44100 &&
             captureXMSLData.AudioParameters.SamplingRate != 48000 &&
             captureXMSLData.AudioParameters.SamplingRate != 0))
         {

            string message =
                  $"{capture.GetType().Name} #{capture.ModuleID} cannot be connected to {analogAudioOut.GetType().Name} #{analogAudioOut.ModuleID}. " +
                  $"Audio sampling rate of {captureXMSLData.AudioParameters.SamplingRate} Hz not supported by {analogAudioOut.GetType().Name} #{analogAudioOut.ModuleID}";
            Log.Info(message);
            return new Result(ResultValue.PIPELINE_ERROR, nameof(ConnectXMSLCaptureToAnalogAudioOutput), message);
         }

         // HDPRO-212/Input Change: Connect the XMSL capture module to the XMSL Terminal module regardless of 
         // an invalid input signal. This is because the lowlevelfrontend implementation which does not know how to
         // identify a pre-existing invalid input signal at initialization of the system will not 
         // know to reconnect the XMSL Terminal module to the XMSL Capture

         // Connect the XMSL capture module to the XMSL Terminal module.
         Result connectionResult = null;
         // The analog audio output must have its own XMSL instance. Without one the result is
         // CONFIG_ERROR.
         XmslModuleData moduleData;
         if (xmslInstanceDataByModuleID.TryGetValue(analogAudioOut.ModuleID, out moduleData))
         {
            // HDPRO-870
            // If the XMSL capture is already connected to the corresponding XMSL Terminal, don't redo the connection.
            XConnectionData alreadyConnectedCapture = xmslConnections.Where(c => c.DestinationHandle == moduleData.Handle).FirstOrDefault();
            // The duplicate check matches on the destination handle alone, so any source already
            // linked to this output blocks a new link, not only this capture. The caller receives
            // PIPELINE_ERROR, which it cannot tell apart from a real refusal by the value alone.
            if (alreadyConnectedCapture != null)
            {
               var message = $"{capture.GetType().Name} {alreadyConnectedCapture.SourceHandle} #{capture.ModuleID} already connected to " +
                            $"AnalogAudioOutput {moduleData.Handle} (pipeline module #{analogAudioOut.ModuleID}).";
               Log.Info(message);
               connectionResult = new Result(ResultValue.PIPELINE_ERROR, nameof(ConnectXMSLCaptureToAnalogAudioOutput), message);
            }
            else
            {
               // The audio link is marked as audio media and m_uiActiveParams is cleared, so no
               // optional audio parameter flags are set on this link.
               NativeMethods.Xmsl_ModLinkAudioParam audioLinkParameters = new NativeMethods.Xmsl_ModLinkAudioParam();
               audioLinkParameters.m_oHdr.m_eType = NativeMethods.Xmsl_MediaType.XmslMediaType_Audio;
               audioLinkParameters.m_uiActiveParams = 0;
               // The capture is connected to input 0 of the analog output, the same index that is
               // recorded below.
               var connectReturnCode = NativeMethods.Xmsl_ConnectModule(captureXMSLData.Handle, moduleData.Handle, 0, ref audioLinkParameters, System.IntPtr.Zero);
               if (connectReturnCode == LowLevelReturnCode.None)
               {
                  var message = $"{nameof(NativeMethods.Xmsl_ConnectModule)} succeeded to connect {capture.GetType().Name} {captureXMSLData.Handle} #{capture.ModuleID} -> {"AnalogAudioOutput"} {moduleData.Handle} #{analogAudioOut.ModuleID} with link parameters [{audioLinkParameters.ToString()}]";
                  Log.Info(message);
                  // A successful connection is reported as NoActionTaken, the value the aggregate
                  // logic in this class treats as success.
                  connectionResult = new Result(ResultValue.NoActionTaken, nameof(ConnectXMSLCaptureToAnalogAudioOutput), message);
                  // Recording the link is what lets the duplicate check above, and later
                  // disconnect logic that reads xmslConnections, see it. Skipping this step would
                  // allow a second Xmsl_ConnectModule on the same output.
                  xmslConnections.Add(new XConnectionData()
                  {
                     SourcePipelineModuleID = capture.ModuleID,
                     SourceHandle = captureXMSLData.Handle,
                     DestinationHandle = moduleData.Handle,
                     DestinationInputIndex = 0,
                  });
               }
               else
               {
                  var message = $"{nameof(NativeMethods.Xmsl_ConnectModule)} failed to connect {capture.GetType().Name} {captureXMSLData.Handle} #{capture.ModuleID} -> {"AnalogAudioOutput"} {moduleData.Handle} (pipeline module #{analogAudioOut.ModuleID}) with return code {connectReturnCode}. Link parameters: [{audioLinkParameters.ToString()}]";
                  Log.Error(message);
                  // The native return code is kept in a LowLevelResult so the caller sees the
                  // exact failure from Xmsl_ConnectModule.
                  connectionResult = new LowLevelResult(connectReturnCode, nameof(ConnectXMSLCaptureToAnalogAudioOutput), message);
               }
            }
         }
         else
         {
            var message = $"AnalogAudioOutput #{analogAudioOut.ModuleID} has no corresponding XMSL module handle - unable to connect!";
            Log.Error(message);
            // A missing XMSL instance for the output is a configuration problem rather than a
            // transient pipeline state, so CONFIG_ERROR is used.
            connectionResult = new Result(ResultValue.CONFIG_ERROR, nameof(ConnectXMSLCaptureToAnalogAudioOutput), message);
         }

         // We previously skip creating the connection when the source has an Invalid Signal detected.
         // See HDPRO-212.

         return connectionResult;
      }

      /// <summary>
      /// Connects linkSourceHandle to every streamer or recorder behind the encoders on
      /// processor.Outs. Audio sources use destination input 1 and all other sources use input 0.
      /// The link parameter structs are passed by ref and reused for every consumer, so the fields
      /// written for one consumer are still present for the next one and are visible to the caller
      /// afterwards. Every decision adds one Result, whether it is a connect, a skip or an error.
      /// </summary>
      private AggregateResult ConnectDownstreamXMSLModules(AVProcessor processor, IModule sourcePipelineModule,
         ulong linkSourceHandle, ref NativeMethods.Xmsl_ModLinkVideoParam videoLinkParameters,
         ref NativeMethods.Xmsl_ModLinkAudioParam audioLinkParameters)
      {
         // This list gathers one entry per output and consumer visited. The final return collapses
         // it when all entries succeed.
         var connectionResults = new List<Result>();

         // Make the connections at the XMSL layer from the SV2::Pipeline modules.
         if (
            !Pipeline.IsACaptureModule(sourcePipelineModule) &&
             !(sourcePipelineModule is AVProcessor))
         {
            // Only capture modules and processors can act as link sources. Anything else ends the
            // walk early with CONFIG_ERROR and no connections.
            var message = $"{sourcePipelineModule.GetType().Name} not accepted as source pipeline module";
            Log.Info(message);
            return new AggregateResult(ResultValue.CONFIG_ERROR, nameof(ConnectDownstreamXMSLModules), message);
         }

         // An audio capture has no XMSL counterpart when device audio is disabled, so there is
         // nothing to link.
         if (Pipeline.IsAnAudioCaptureModule(sourcePipelineModule) && !isAudioEnabledOnDevice)
         {
            var message = $"{sourcePipelineModule.GetType().Name} is an audio source pipeline module but audio is disabled on the device";
            Log.Info(message);
            return new AggregateResult(ResultValue.PIPELINE_ERROR, nameof(ConnectDownstreamXMSLModules), message);
         }

         // HDPRO-942
         AudioCapture audioCapture;
         AnalogAudioCapture analogAudioCapture;
         MicrophoneCapture microphoneCapture;

         // The source may itself be an audio capture. In that case these casts give the typed
         // module used below for audio parameters and audio formats.
         audioCapture = sourcePipelineModule as AudioCapture;
         analogAudioCapture = sourcePipelineModule as AnalogAudioCapture;
         microphoneCapture = sourcePipelineModule as MicrophoneCapture;
         AudioParameters audioParameters = null;

         // For a processor or video source, the first audio capture among the upstream root
         // modules is used instead. If none is found, all three stay null and audio constraints
         // fall back to encoder settings alone.
         if (audioCapture == null && analogAudioCapture == null && microphoneCapture == null)
         {
            List<IModule> upstreamRootModules = new List<IModule>();
            GetUpstreamRootModules(sourcePipelineModule, upstreamRootModules);

            var audioCaptureModule = upstreamRootModules.FirstOrDefault(m => Pipeline.IsAnAudioCaptureModule(m));

            audioCapture = audioCaptureModule as AudioCapture;
            analogAudioCapture = audioCaptureModule as AnalogAudioCapture;
            microphoneCapture = audioCaptureModule as MicrophoneCapture;
         }

         if (audioCapture != null)
         {
            // In fail-safe mode the expected sampling format from the capture settings is used
            // instead of the live signal. This keeps constraint enforcement working when no valid
            // input signal is present.
            if (audioCapture.Settings.FailSafeAudioEnabled)
            {
               int samplingRate, sampleSize, channelCount;
               GetSamplingParametersFromFormat(audioCapture.Settings.ExpectedAudioSamplingFormat, out samplingRate, out sampleSize, out channelCount);
               audioParameters = new AudioParameters { ChannelCount = channelCount, SampleSize = sampleSize, SamplingRate = samplingRate };
            }
            else
            {
               // The lock guards inputSignalInfoByPortIndex against concurrent signal updates. The
               // parameters are deep-cloned so later changes to the shared entry cannot alter
               // them.
               using (inputSignalInfoAsyncLock.Lock())
               {
                  InputSignalInfo sourceInputSignalInfo;
                  // A port without signal info, or a signal without AudioParameters, leaves
                  // audioParameters null. Constraint enforcement then depends only on analog or
                  // microphone captures.
                  if (inputSignalInfoByPortIndex.TryGetValue(audioCapture.PortIndex, out sourceInputSignalInfo))
                  {
                     // Note: Inputs that do not have AudioParameters for example a VideoCapture won't set off the Composite Audio Encoding
                     //       constraint logic.
                     audioParameters = sourceInputSignalInfo.AudioParameters?.DeepClone() as AudioParameters;
                  }
               }
            }
         }

         // Each processor output must be an Encoder. Null entries and other module types are
         // logged as CONFIG_ERROR and the loop moves on to the next output.
         foreach (var downstreamPipelineModule in processor.Outs)
         {
            if (downstreamPipelineModule == null)
            {
               var message = $"{nameof(AVProcessor)} #{processor.ModuleID} output is null!";
               Log.Error(message);
               connectionResults.Add(new Result(ResultValue.CONFIG_ERROR, nameof(ConnectDownstreamXMSLModules), message));
            }
            else
            {
               Encoder encoder = downstreamPipelineModule as Encoder;
               if (encoder == null)
               {
                  var message =
                     $"{downstreamPipelineModule.GetType().Name} #{downstreamPipelineModule.ModuleID} found attached to Processor #{processor.ModuleID}" +
                     $" output which only accepts an {nameof(Encoder)} module!";
                  Log.Error(message);
                  connectionResults.Add(new Result(ResultValue.CONFIG_ERROR, nameof(ConnectDownstreamXMSLModules), message));
               }
               else if ((encoder.Settings.ContentTypesUsed == AVCombination.Video) && Pipeline.IsAnAudioCaptureModule(sourcePipelineModule))
               {
                  // A video-only encoder cannot carry an audio source, so every consumer behind it
                  // is skipped with a single result for the encoder.
                  var message =
                     $"Trying to connect {sourcePipelineModule.GetType().Name} #{sourcePipelineModule.ModuleID} to modules downstream of " +
                     $"Encoder {encoder.ModuleID}, but the encoder uses only Video. Skipping all connections downstream of this encoder...";
                  Log.Info(message);
                  connectionResults.Add(new Result(ResultValue.PIPELINE_ERROR, nameof(ConnectDownstreamXMSLModules), message));
               }
               else if ((encoder.Settings.ContentTypesUsed == AVCombination.Audio) && !Pipeline.IsAnAudioCaptureModule(sourcePipelineModule))
               {
                  // In the same way, an audio-only encoder takes nothing from a non-audio source,
                  // which includes processors.
                  var message =
                     $"Trying to connect {sourcePipelineModule.GetType().Name} #{sourcePipelineModule.ModuleID} to modules downstream of " +
                     $"Encoder {encoder.ModuleID}, but the encoder uses only Audio. Skipping all connections downstream of this encoder...";
                  Log.Info(message);
                  connectionResults.Add(new Result(ResultValue.PIPELINE_ERROR, nameof(ConnectDownstreamXMSLModules), message));
               }
               else
               {
                  // Each encoder output is checked on its own, so one bad consumer does not stop
                  // links to its siblings.
                  foreach (IModule consumer in encoder.Outs)
                  {
                     if (consumer == null)
                     {
                        var message = $"AVEncoder #{encoder.ModuleID} has a null entry in its outputs!";
                        Log.Error(message);
                        connectionResults.Add(new Result(ResultValue.CONFIG_ERROR, nameof(ConnectDownstreamXMSLModules), message));
                     }
                     else
                     {
                        // Do not connect if the Streamer isn't running.
                        if ((Pipeline.IsAStreamerModule(consumer) &&
                              StreamerHelper.GetBaseSettings(consumer)?.UserAction == UserAction.Stop) ||
                              (StreamerHelper.GetHLSSettings(consumer) is HLSSettings hlsSettings &&
                              !hlsSettings.LadderLevelSettings.IsEnabled))
                        {
                           // A streamer whose UserAction is Stop, or an HLS streamer whose ladder
                           // level is disabled, is treated as stopped and skipped without touching
                           // XMSL.
                           var message = $"{consumer.GetType().Name} #{consumer.ModuleID} is stopped - skipping connection.";
                           Log.Info(message);
                           connectionResults.Add(new Result(ResultValue.PIPELINE_ERROR, nameof(ConnectDownstreamXMSLModules), message));
                        }
                        else if (consumer is Recorder || StreamerHelper.IsAStreamerModule(consumer))
                        {
                           XmslModuleData consumerXMSLData;
                           // A consumer with an XMSL instance can be linked. One without an
                           // instance falls through to the diagnosis branch below, which explains
                           // why it is absent.
                           if (xmslInstanceDataByModuleID.TryGetValue(consumer.ModuleID, out consumerXMSLData))
                           {
                              // Input 1 carries audio and input 0 carries video. An AVProcessor
                              // source always takes index 0.
                              uint destinationInputIndex = (uint)(Pipeline.IsAnAudioCaptureModule(sourcePipelineModule) ? 1 : 0);

                              // Duplicates are detected by the full key of source handle,
                              // destination handle and input index. The same source can therefore
                              // feed both inputs of one consumer, or several consumers.
                              var connection = xmslConnections.Where(c => c.SourceHandle == linkSourceHandle &&
                                                                     c.DestinationHandle == consumerXMSLData.Handle &&
                                                                     c.DestinationInputIndex == destinationInputIndex).FirstOrDefault();
                              if (connection == null)
                              {
                                 // Connect the XMSL capture module to the XMSL Streamer/Recorder module.
                                 LowLevelReturnCode connectReturnCode;
                                 // The pipeline is treated as optimal only for video links into
                                 // streamers, and the flag is recorded with the connection.
                                 var isEncoderPipelineOptimal = false;

                                 // Checking video connection only since we don't support audio only HLS at the moment.
                                 if (destinationInputIndex == 0)
                                 {
                                    // A consumer that does not expect video is skipped, and
                                    // continue moves straight to the next consumer without
                                    // reaching the connect and record steps.
                                    if (!consumerXMSLData.ExpectsVideo)
                                    {
                                       var message = $"{consumer.GetType().Name} #{consumer.ModuleID} doesn't expect video - skipping connection.";
                                       Log.Info(message);
                                       connectionResults.Add(new Result(ResultValue.PIPELINE_ERROR, nameof(ConnectDownstreamXMSLModules), message));
                                       continue;
                                    }

                                    VideoCapture vidCap = sourcePipelineModule as VideoCapture;
                                    // The link is optimal when a VideoCapture feeds a streamer,
                                    // the encoder does not force a frame size, and it either does
                                    // not force a pixel format or forces the same one as the
                                    // capture.
                                    isEncoderPipelineOptimal = vidCap != null && Pipeline.IsAStreamerModule(consumer)
                                                            && encoder.Settings.Video.UseFrameSize == false
                                                            && (encoder.Settings.Video.UsePixelFormat == false || encoder.Settings.Video.PixelFormat == vidCap.Settings.PixelFormat);

                                    // The order matters here: the base parameters come from the
                                    // encoder settings first. The GOP and scale-type adjustments
                                    // then overwrite selected fields, and they would be lost if
                                    // UpdateLinkParameters ran after them.
                                    NativeConverters.UpdateLinkParameters(ref videoLinkParameters, encoder.Settings.Video, isEncoderPipelineOptimal);
                                    UpdateEncoderTemporalIFrameInterval(ref encoder, ref videoLinkParameters);
                                    UpdateScalingModeForHlsStreamerInFailSafeMode(sourcePipelineModule, ref videoLinkParameters, consumer);

                                    // Video always connects to input 0 of the streamer or
                                    // recorder.
                                    connectReturnCode = NativeMethods.Xmsl_ConnectModule(linkSourceHandle, consumerXMSLData.Handle, destinationInputIndex, ref videoLinkParameters, IntPtr.Zero);
                                 }
                                 else
                                 {
                                    // A consumer that expects no audio is skipped in the same way
                                    // as the video case, with no native call.
                                    if (!consumerXMSLData.ExpectsAudio)
                                    {
                                       var message = $"{consumer.GetType().Name} #{consumer.ModuleID} doesn't expect audio - skipping connection.";
                                       Log.Info(message);
                                       connectionResults.Add(new Result(ResultValue.PIPELINE_ERROR, nameof(ConnectDownstreamXMSLModules), message));
                                       continue;
                                    }

                                    // The encoder's audio settings are cloned so that constraint
                                    // enforcement never changes the configured settings. It also
                                    // lets the override event compare the configured values with
                                    // the enforced ones.
                                    var encoderAudioSettingsToOverride = encoder.Settings.Audio.DeepClone() as EncoderAudioSettings;

                                    if (audioParameters != null)
                                    {
                                       try
                                       {
                                          // An ArgumentException from enforcement is swallowed,
                                          // and the link proceeds with whatever the clone holds at
                                          // that point.
                                          AudioEncodingConstraints.EnforceConstraints(encoderAudioSettingsToOverride,
                                             audioParameters.SamplingRate, audioParameters.SampleSize, audioParameters.ChannelCount);
                                       }
                                       catch (System.ArgumentException)
                                       { }
                                    }
                                    else if (analogAudioCapture != null || microphoneCapture != null)
                                    {
                                       try
                                       {
                                          int audioSamplingRateInHz, audioSampleSize, audioChannelCount;
                                          // For a microphone its own sampling format is used.
                                          // Otherwise, for an analog capture, the front end's
                                          // preferred analog input format is converted and used.
                                          GetSamplingParametersFromFormat(microphoneCapture?.Settings.SamplingFormat ?? NativeConverters.ToManaged(lowLevelFrontEnd.PreferredAnalogInputCaptureFormat), out audioSamplingRateInHz, out audioSampleSize, out audioChannelCount);

                                          AudioEncodingConstraints.EnforceConstraints(encoderAudioSettingsToOverride,
                                             audioSamplingRateInHz, audioSampleSize, audioChannelCount);
                                       }
                                       catch (System.ArgumentException)
                                       { }
                                    }

                                    // This event is raised for every audio link attempt, even when
                                    // nothing changed. The two flags show whether the bitrate or
                                    // AAC profile differ from the configured values; for example,
                                    // a configured 320000 bitrate enforced down to 256000 gives
                                    // IsAudioBitrateOverridden true and AudioBitrateOverride
                                    // 256000.
                                    AudioSettingsOverridden?.Invoke(this, new AudioSettingsOverrideEventArgs(new EncoderInformation
                                    {
                                       EncoderModuleID = encoder.ModuleID,
                                       IsAudioBitrateOverridden = !(encoder.Settings.Audio.Bitrate == encoderAudioSettingsToOverride.Bitrate),
                                       AudioBitrateOverride = encoderAudioSettingsToOverride.Bitrate,
                                       IsAudioAACProfileOverridden = !(encoder.Settings.Audio.Profile == encoderAudioSettingsToOverride.Profile),
                                       AudioAACProfileOverride = encoderAudioSettingsToOverride.Profile
                                    }));

                                    // The audio capture's port index is passed when the source
                                    // resolves to an AudioCapture. Otherwise 0 is used.
                                    NativeConverters.UpdateLinkParameters(ref audioLinkParameters, encoderAudioSettingsToOverride, audioCapture?.PortIndex ?? 0);
                                    connectReturnCode = NativeMethods.Xmsl_ConnectModule(linkSourceHandle, consumerXMSLData.Handle, destinationInputIndex, ref audioLinkParameters, IntPtr.Zero);
                                 }

                                 // Success and failure log whichever parameter struct matches the
                                 // source type, so the log shows the values actually sent.
                                 if (connectReturnCode == LowLevelReturnCode.None)
                                 {
                                    string message = $"{nameof(NativeMethods.Xmsl_ConnectModule)} succeeded to connect {sourcePipelineModule.GetType().Name} {linkSourceHandle} #{sourcePipelineModule.ModuleID} -> {consumer.GetType().Name} {consumerXMSLData.Handle} #{consumer.ModuleID}" +
                                       $" on port {destinationInputIndex} with link parameters [{(Pipeline.IsAnAudioCaptureModule(sourcePipelineModule) ? audioLinkParameters.ToString() : videoLinkParameters.ToString())}]";
                                    Log.Info(message);
                                    connectionResults.Add(new Result(ResultValue.NoActionTaken, nameof(ConnectDownstreamXMSLModules), message));
                                    // Only successful links are recorded, so a failed attempt can
                                    // be retried later by calling this method again.
                                    xmslConnections.Add(new XConnectionData()
                                    {
                                       SourcePipelineModuleID = sourcePipelineModule.ModuleID,
                                       SourceHandle = linkSourceHandle,
                                       DestinationHandle = consumerXMSLData.Handle,
                                       DestinationInputIndex = destinationInputIndex,
                                       OptimalEncoderPipeline = isEncoderPipelineOptimal
                                    });
                                 }
                                 else
                                 {
                                    string message = $"{nameof(NativeMethods.Xmsl_ConnectModule)} failed to connect {sourcePipelineModule.GetType().Name} {linkSourceHandle} #{sourcePipelineModule.ModuleID} -> {consumer.GetType().Name} {consumerXMSLData.Handle} (pipeline module #{consumer.ModuleID})" +
                                       $" on port {destinationInputIndex} with return code {connectReturnCode}. Link parameters: [{(Pipeline.IsAnAudioCaptureModule(sourcePipelineModule) ? audioLinkParameters.ToString() : videoLinkParameters.ToString())}]";
                                    Log.Error(message);
                                    // The native return code is kept so callers can tell driver
                                    // failures apart from configuration skips.
                                    connectionResults.Add(new LowLevelResult(connectReturnCode, nameof(ConnectDownstreamXMSLModules), message));
                                 }
                              }
                              else
                              {
                                 // An existing link is reported as PIPELINE_ERROR rather than
                                 // success, so repeated calls never count as an all-success run.
                                 var message = $"{sourcePipelineModule.GetType().Name} {linkSourceHandle} #{sourcePipelineModule.ModuleID} already connected to {consumer.GetType().Name} {consumerXMSLData.Handle} " +
                                    $"on port {destinationInputIndex} (pipeline module #{consumer.ModuleID}).";
                                 Log.Info(message);
                                 connectionResults.Add(new Result(ResultValue.PIPELINE_ERROR, nameof(ConnectDownstreamXMSLModules), message));
                              }
                           }
                           else
                           {
                              // The remaining branches only explain why the consumer has no XMSL
                              // instance. Each branch records one result and makes no native call.
                              if (consumer is Recorder)
                              {
                                 var recorder = consumer as Recorder;
                                 // A recorder that the user has stopped is expected to lack an
                                 // instance, so this is logged at Info level.
                                 if (recorder.Settings.UserAction == UserAction.Stop)
                                 {
                                    var message = $"XMSL Connection: Recorder not connected because the recorder is not started.";
                                    Log.Info(message);
                                    connectionResults.Add(new Result(ResultValue.PIPELINE_ERROR, nameof(ConnectDownstreamXMSLModules), message));
                                 }
                                 else if (!IsRecorderFedAtInput(recorder))
                                 {
                                    // The recorder is started but nothing feeds its input,
                                    // according to IsRecorderFedAtInput.
                                    var message = $"XMSL Connection: Recorder not connected because there is no active capture.";
                                    Log.Info(message);
                                    connectionResults.Add(new Result(ResultValue.PIPELINE_ERROR, nameof(ConnectDownstreamXMSLModules), message));
                                 }
                                 else if (recoderIdsNetworkShareToken.ContainsKey(recorder.ModuleID))
                                 {
                                    // A recorder with an entry in recoderIdsNetworkShareToken is
                                    // reported as RECORD_ERROR, which separates this case from the
                                    // plain pipeline skips.
                                    var message = $"XMSL Connection: Recorder not connected because there is no active capture.";
                                    Log.Info(message);
                                    connectionResults.Add(new Result(ResultValue.RECORD_ERROR, nameof(ConnectDownstreamXMSLModules), message));
                                 }
                                 else
                                 {
                                    // Any other recorder without an instance is reported as a
                                    // configuration error.
                                    var message = $"XMSL Connection: Recorder has no corresponding XMSL module handle - unable to connect to the remote recording location!";
                                    Log.Info(message);
                                    connectionResults.Add(new Result(ResultValue.CONFIG_ERROR, nameof(ConnectDownstreamXMSLModules), message));
                                 }
                              }
                              else if (Pipeline.IsAStreamerModule(consumer) && IsStreamSourceAddressUnavailable(consumer))
                              {
                                 // A streamer whose selected network interface is unavailable is a
                                 // runtime condition, so it gets PIPELINE_ERROR rather than
                                 // CONFIG_ERROR.
                                 var message = $"XMSL Connection: Streamer not connected because the selected network interface is not available.";
                                 Log.Info(message);
                                 connectionResults.Add(new Result(ResultValue.PIPELINE_ERROR, nameof(ConnectDownstreamXMSLModules), message));
                              }
                              else
                              {
                                 // Any other consumer without an XMSL instance is unexpected and
                                 // is logged at Error level.
                                 var message =
                                       $"{consumer.GetType().Name} #{consumer.ModuleID} has no corresponding XMSL module handle - unable to connect!";
                                 Log.Error(message);
                                 connectionResults.Add(new Result(ResultValue.CONFIG_ERROR, nameof(ConnectDownstreamXMSLModules), message));
                              }
                           }
                        }
                        else
                        {
                           // Encoder outputs may only be streamers or recorders. Any other module
                           // type is reported as a configuration error and not connected.
                           var message = $"{consumer.GetType().Name} #{consumer.ModuleID} found attached to {nameof(Encoder)} #{encoder.ModuleID}" +
                              $" output which only accepts Streamer<T> and Recorder module!";
                           Log.Error(message);
                           connectionResults.Add(new Result(ResultValue.CONFIG_ERROR, nameof(ConnectDownstreamXMSLModules), message));
                        }
                     }
                  }
               }
            }
         }

         // An all-success run collapses to a single NoActionTaken result. Otherwise every individual
         // result, including informational skips, is returned. Skips are recorded as
         // PIPELINE_ERROR, so they keep the aggregate from counting as success.
         return AggregateResult.AreAllSuccess(connectionResults) ?
            new AggregateResult(ResultValue.NoActionTaken, nameof(ConnectDownstreamXMSLModules)) :
            new AggregateResult(connectionResults);
      }

      /// <summary>
      /// Forces fit scaling on links into HLS streamers when the source is an AVProcessor with
      /// InputFailSafe enabled. For any other consumer or source, the link parameters are left
      /// unchanged.
      /// </summary>
      private void UpdateScalingModeForHlsStreamerInFailSafeMode(IModule sourcePipelineModule, ref NativeMethods.Xmsl_ModLinkVideoParam modLinkVideo, IModule encoderOut)
      {
         // Only the Streamer<HLSSettings> type qualifies, so other streamer types keep the scale
         // type set by UpdateLinkParameters.
         var streamer = encoderOut as Streamer<HLSSettings>;
         if (streamer != null)
         {
            var avProcessor = sourcePipelineModule as AVProcessor;
            if (avProcessor != null && avProcessor.Settings.InputFailSafe == true)
            {
               // SPECS: Fit scaling mode regardless settings as the streamer settings may be different than the global setting.
               // These settings is only available in after HLS and only if the stresam is using ABR.
               modLinkVideo.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bScaleType;
               modLinkVideo.m_eScaleType = NativeMethods.Xmsl_ScaleType.XmslScType_Fit;
            }
         }
      }

      /// <summary>
      /// Replaces the link's GOP with one derived from the encoder's temporal I-frame interval
      /// multiplied by the rounded source frame rate. For example, an interval of 2 at 29.97 fps
      /// gives round(29.97) = 30 and an IFrameInterval of 60 frames, with PFrameInterval copied
      /// unchanged.
      /// </summary>
      private void UpdateEncoderTemporalIFrameInterval(ref Encoder encoderModule, ref NativeMethods.Xmsl_ModLinkVideoParam modLinkVideo)
      {
         // An interval of 0 leaves the GOP exactly as UpdateLinkParameters set it.
         if (encoderModule.Settings.Video.GOP.TemporalIFrameInterval == 0)
         {
            return;
         }

         // The frame rate can only be found when the encoder's input is an AVProcessor. Any other
         // input leaves the GOP untouched.
         var quad = encoderModule.In as AVProcessor;
         if (quad != null)
         {
            var vsourceCount = quad.Ins.Where(m => m is VideoProcessorSource).Count();
            // With two or more video sources the processor's own output frame rate governs,
            // because the composited stream runs at that rate.
            if (vsourceCount > 1)
            {
               var frameRate = quad.Settings.FrameRate;
               var gop = new GroupOfPictures()
               {
                  IFrameInterval = (int)Math.Round(frameRate.AsDouble()) * encoderModule.Settings.Video.GOP.TemporalIFrameInterval,
                  PFrameInterval = encoderModule.Settings.Video.GOP.PFrameInterval,
               };

               // Only the GOP member of the H.264 encoding block is replaced; other encoding
               // fields keep their values.
               modLinkVideo.m_oH264Encoding.m_oGop = gop.ToNative();
            }
            else if (vsourceCount == 1)
            {
               // With exactly one video source, the live frame rate of the capture behind it is
               // used instead of the processor setting. This path is reached only when a
               // VideoProcessorSource exists, so the cast result is not null.
               var videoProcessorSource = quad.Ins.Where(m => m is VideoProcessorSource).FirstOrDefault() as VideoProcessorSource;
               if (videoProcessorSource.In != null)
               {
                  // If the source is not fed by a VideoCapture, the GOP is left unchanged.
                  var capture = videoProcessorSource.In as VideoCapture;
                  if (capture != null)
                  {
                     // Get any video signal info for this capture port since we override the default value at the QuadController level
                     // Otherwise we wouldn't know the frame rate of the source for this setting.
                     var inputSignal = lowLevelFrontEnd.GetVideoInputSignalParametersAsync(capture.PortIndex).Result;
                     // The front-end query is awaited synchronously through Result, and a null
                     // signal, such as when no input is detected, leaves the GOP unchanged.
                     if (inputSignal != null)
                     {
                        var frameRate = inputSignal.Mode.FrameRate;
                        var gop = new GroupOfPictures()
                        {
                           IFrameInterval = (int)Math.Round(frameRate.AsDouble()) * encoderModule.Settings.Video.GOP.TemporalIFrameInterval,
                           PFrameInterval = encoderModule.Settings.Video.GOP.PFrameInterval,
                        };

                        // Zero video sources, which is the only remaining count, falls through
                        // without any GOP change.
                        modLinkVideo.m_oH264Encoding.m_oGop = gop.ToNative();
                     }
                  }
               }
            }
         }

      }

      #endregion
   }
}
