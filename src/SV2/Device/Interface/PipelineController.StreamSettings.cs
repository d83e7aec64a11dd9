/*
 * Turns pipeline modules into native XMSL modules and fills the native net-server parameters for
 * streamer modules. For analog audio outputs, each module is type-checked and deep-cloned into the
 * current functional pipeline. When audio is enabled, a native AudioPlayback module is also
 * created and its handle recorded in xmslInstanceDataByModuleID. For streamers,
 * ConvertStreamerParameters first resolves pixel format, frame size and frame rate by walking
 * upstream through Encoder, AVProcessor, VideoProcessorSource and VideoCapture. It then converts
 * the settings by their concrete Streamer<T> type and finally sets the audio/video enable flags
 * from the encoder's content type and the live input signal info, read under
 * inputSignalInfoAsyncLock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using NLog;
using Nito.AsyncEx;
using SV2.Types;
using Utilities.Device.Core;

namespace SV2.Device.Interface
{
	partial class PipelineController
	{
		/// <summary>
		/// Handles every module in the list, even after a failure, so one bad entry does not stop
		/// the others from being created. A module of the wrong type adds a NotValid result instead
		/// of going through CreateThisAnalogAudioOutputModule.
		/// </summary>
		AggregateResult CreateAnalogAudioOutputModules(IEnumerable<IModule> modules, Dictionary<Guid, IModule> currentModuleByNewModuleID)
		{
			List<Result> results = new List<Result>();
			foreach (IModule currentModule in modules)
			{
				if (currentModule is AnalogAudioOutput)
				{
					results.Add(CreateThisAnalogAudioOutputModule(currentModule, currentModuleByNewModuleID));
				} 
				else
				{
					string error = $"{currentModule.GetType().Name} #{currentModule.ModuleID} found in module list supposed to contain only Analog Audio Output modules!";
					Log.Error(error);
					results.Add(new Result(ResultValue.NotValid, nameof(this.CreateAnalogAudioOutputModules), error));
				}
			}
			// When every per-module result passes AreAllSuccess, they collapse into one Success
			// entry. Otherwise the whole list, including the successful entries, is returned so
			// the caller can see which modules failed.
			if (AggregateResult.AreAllSuccess(results))
			{
				return new AggregateResult(ResultValue.Success, nameof(this.CreateAnalogAudioOutputModules));
			}
			else
			{
				return new AggregateResult(results);
			}
		}

		/// <summary>
		/// Validates the module, creates the native playback module when audio is enabled on the
		/// device, then clones the module into currentFunctionalPipeline. Returns a LowLevelResult
		/// carrying the native return code when audio is enabled, Disabled when it is not, and
		/// InvalidArgument or NotValid for a null or wrongly typed module.
		/// </summary>
		Result CreateThisAnalogAudioOutputModule(IModule module, Dictionary<Guid, IModule> currentModuleByNewModuleID)
		{
			if (module == null)
			{
				Log.Error("passed-in module is null");
				return new Result(ResultValue.InvalidArgument, nameof(this.CreateThisAnalogAudioOutputModule));
			}

			if (!(module is AnalogAudioOutput))
			{
				string message = $"{module.GetType().Name} #{module.ModuleID} is NOT an analog audio output module. Module not created!";
				Log.Error(message);
				return new Result(ResultValue.NotValid, nameof(this.CreateThisAnalogAudioOutputModule), message);
			}

			// The header type tags which native module kind the struct describes, and the port
			// index is copied from the AnalogAudioOutput module.
			NativeMethods.Xmsl_AudioPlaybackParam parameters = new NativeMethods.Xmsl_AudioPlaybackParam();
			parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Dst_AudioPlayback;
			parameters.m_uiPortIndex = (uint)((AnalogAudioOutput)module).PortIndex;

			UInt64 moduleHandle = 0;
			string debugText = string.Empty;
			// Starts as Success so that, when audio is disabled and the native call is skipped,
			// the module is still cloned and registered below.
			LowLevelReturnCode result = LowLevelReturnCode.Success;
			if (isAudioEnabledOnDevice)
			{
				result = NativeMethods.Xmsl_CreateModule(lowLevelFrontEnd.SessionHandle, ref parameters, out moduleHandle);
				if (result == LowLevelReturnCode.Success)
				{
					debugText = $"Xmsl_CreateModule() succeeded in creating XMSL AudioPlayback module {moduleHandle} for pipeline processor module {module.ModuleID} using parameters {parameters}";
					Log.Info(debugText);
				}
			}
			else
			{
				debugText = $"Xmsl_CreateModule() bypassed because audio is disabled (pipeline processor module {module.ModuleID} using parameters {parameters})";

			}

			Result operationResult;
			if (result == LowLevelReturnCode.Success)
			{
				var createdModule = module.DeepClone() as IInModule;
				currentFunctionalPipeline.Modules.Add(createdModule);

				// Maps the source module's ID to its clone, so later steps using this dictionary
				// find the clone added to the pipeline.
				currentModuleByNewModuleID[module.ModuleID] = createdModule;
				if (isAudioEnabledOnDevice)
				{
					// The native handle is recorded only when a native module was actually
					// created. Dictionary.Add throws if the clone's ID is already present.
					xmslInstanceDataByModuleID.Add(createdModule.ModuleID, new XmslModuleData
					{
						Handle = moduleHandle,
						ExpectsAudio = true,
						ExpectsVideo = false
					});

					operationResult = new LowLevelResult(result, nameof(this.CreateThisAnalogAudioOutputModule), debugText);
				}
				else
				{
					// With audio disabled the clone is still in the pipeline but has no native
					// handle entry, and the caller gets Disabled rather than Success.
					operationResult = new Result(ResultValue.Disabled, nameof(this.CreateThisAnalogAudioOutputModule), "Audio is disabled");
				}


			}
			else
			{
				debugText = $"Xmsl_CreateModule() failed to create network server module with return code {result} using params:\r\n{parameters}";
				Log.Error(debugText);
				operationResult = new LowLevelResult(result, nameof(this.CreateThisAnalogAudioOutputModule), debugText);
			}

			return operationResult;
		}

		/// <summary>
		/// Fills netServerParameters for a streamer whose upstream module is an Encoder. Any
		/// non-success result from GetStreamSettingsFromEncoderAndUp, including the NotFound
		/// warnings for missing signals, is returned as is. In that case the struct is left
		/// unchanged and the A/V flags are not set.
		/// </summary>
		Result ConvertStreamerParameters(IInModule streamerModule, ref NativeMethods.Xmsl_NetServerParam netServerParameters)
		{
			if (!Pipeline.IsAStreamerModule(streamerModule))
			{
				var typeDetails = $"streamerModule parameter must be derived from the Streamer<T> class instead of {streamerModule.GetType().Name}";
				Log.Error(typeDetails);
				return new Result(ResultValue.NotValid, nameof(this.ConvertStreamerParameters), typeDetails);
			}
			var encoderModule = streamerModule.In as Encoder;
			if (encoderModule == null)
			{
				var errorDetails = "streamerModule's upstream Encoder is missing! Unable to obtain the A/V setting for the NetServer";
				Log.Error(errorDetails);
				return new Result(ResultValue.NotValid, nameof(this.ConvertStreamerParameters), errorDetails);
			}

			PixelFormat pixelFormat;
			Size frameSize;
			FrameRate frameRate;
			var result = GetStreamSettingsFromEncoderAndUp(streamerModule, out pixelFormat, out frameSize, out frameRate);

			if (result.IsSuccess)
			{
				// Replaces the settings lookup result with this method's own Success, so the value
				// returned on success names this method.
				result = new Result(ResultValue.Success, nameof(this.ConvertStreamerParameters));
				// Tries the settings types in a fixed order: MPEG2TS, SRT, RTMP, RTP, RTSP, HLS.
				// The credential lookup key differs per protocol: the SRT base port as text, the
				// RTMP push location, or the RTSP path suffix. Port 3049 overrides m_uiRtspPort
				// for every type except RTSP and HLS, which keep whatever ToNative set.
				var asMpg2TsStreamer = streamerModule as Streamer<MPEG2TSSettings>;
				if (asMpg2TsStreamer != null)
				{
					netServerParameters = NativeConverters.ToNative(asMpg2TsStreamer.Settings, frameSize, pixelFormat, unitIPAddress.GetNetworkInterfaceId());
					netServerParameters.m_uiRtspPort = 3049;
				}
				else
				{
					var asSrtStreamer = streamerModule as Streamer<SRTSettings>;
					if (asSrtStreamer != null)
					{
						var srtCredentials = streamCredentials.RetrieveCredentials(asSrtStreamer.Settings.BasePort.ToString());
						netServerParameters = NativeConverters.ToNative(asSrtStreamer.Settings, frameSize, pixelFormat, unitIPAddress.GetNetworkInterfaceId(), srtCredentials);
						netServerParameters.m_uiRtspPort = 3049;
						// After an SRT conversion, any cached IP info for the unicast host is
						// dropped under ipInfoByHostNameLock. A null or empty host name skips the
						// removal.
						var hostName = GetUnicastHostNameFromSrtSettings(asSrtStreamer);
						lock (ipInfoByHostNameLock)
						{
							if (!string.IsNullOrEmpty(hostName) && ipInfoByHostName.ContainsKey(hostName))
							{
								ipInfoByHostName.Remove(hostName);
							}
						}


					}
					else
					{
						var asRtmpStreamer = streamerModule as Streamer<RTMPSettings>;
						if (asRtmpStreamer != null)
						{
							var rtmpCredentials = streamCredentials.RetrieveCredentials(asRtmpStreamer.Settings.PushLocation);
							netServerParameters = NativeConverters.ToNative(asRtmpStreamer.Settings, frameSize, pixelFormat, unitIPAddress.GetNetworkInterfaceId(), rtmpCredentials);
							netServerParameters.m_uiRtspPort = 3049;
						}
						else
						{
							var asRtpStreamer = streamerModule as Streamer<RTPSettings>;
							if (asRtpStreamer != null)
							{
								netServerParameters = NativeConverters.ToNative(asRtpStreamer.Settings, frameSize, pixelFormat, unitIPAddress.GetNetworkInterfaceId());
								netServerParameters.m_uiRtspPort = 3049;
							}
							else
							{
								var asRtspStreamer = streamerModule as Streamer<RTSPSettings>;
								if (asRtspStreamer != null)
								{
									var rtspCredentials = streamCredentials.RetrieveCredentials(asRtspStreamer.Settings.PathSuffix);
									netServerParameters = NativeConverters.ToNative(asRtspStreamer.Settings, frameSize, pixelFormat, unitIPAddress.GetNetworkInterfaceId(), rtspCredentials);
								}
								else
								{
									var asHlsStreamer = streamerModule as Streamer<HLSSettings>;
									if (asHlsStreamer != null)
									{

										// Must run before ToNative, because the HLS ladder can
										// replace frameSize and change the encoder's bitrates, and
										// ToNative uses the adjusted frameSize.
										UpdateEncoderFromHLSLadderSettings(streamerModule, ref frameSize);
										netServerParameters = NativeConverters.ToNative(asHlsStreamer.Settings, frameSize, pixelFormat, unitIPAddress.GetNetworkInterfaceId());
									}
									else
									{
										// Streamer<T> has a single generic argument, so index 0 is
										// the settings type that matched none of the known ones.
										var errorDetails = $"streamer module specialized on unknown streamer setting type: {streamerModule.GetType().GetGenericArguments()[0]}";
										Log.Error(errorDetails);
										result = new Result(ResultValue.NotValid, nameof(this.ConvertStreamerParameters), errorDetails);
									}
								}
							}
						}
					}
				}
			}

			// The flags are written by ref straight into the native struct, and only after a
			// successful conversion. encoderModule is non-null here because of the earlier check.
			if (result.IsSuccess)
			{
				result = UpdateModuleAudioVideoUsage(streamerModule, encoderModule.Settings.ContentTypesUsed, ref netServerParameters.m_bEnableAudio, ref netServerParameters.m_bEnableVideo);
			}

			return result;
		}

		/// <summary>
		/// Maps the encoder's content type to the two enable flags. Audio-only follows the device
		/// audio switch with video off, and video-only enables only video. For audio-and-video, the
		/// upstream capture modules and their live signals decide. Any other value returns NotValid
		/// and leaves both flags untouched.
		/// </summary>
		Result UpdateModuleAudioVideoUsage(IModule module, AVCombination audioVideoCombination, ref bool enableAudioSetting, ref bool enableVideoSetting)
		{
			switch (audioVideoCombination)
			{
				case AVCombination.Audio:
				{
					enableAudioSetting = isAudioEnabledOnDevice;
					enableVideoSetting = false;
					break;
				}

				case AVCombination.Video:
				{
					enableAudioSetting = false;
					enableVideoSetting = true;
					break;
				}

				case AVCombination.AudioAndVideo:
				{
					var upstreamModules = new List<IModule>();
					// Collects the root modules upstream of this module into the list, which
					// supplies the audio capture and every video capture port checked below.
					GetUpstreamRootModules(module, upstreamModules);

					var upstreamAudioCaptureModule = upstreamModules.FirstOrDefault(m => Pipeline.IsAnAudioCaptureModule(m));
					// Only the first audio capture root is used. With none, the port is -1 and the
					// audio signal lookup is skipped.
					int captureAudioPort = upstreamAudioCaptureModule != null ? Pipeline.GetCapturePortIndex(upstreamAudioCaptureModule) : -1;
					var upstreamVideoCaptures = new List<int>(upstreamModules.Where(m => m is VideoCapture).Select(m => (m as VideoCapture).PortIndex));

					var upstreamAudioCaptureModuleAsAudioCaptureModule = upstreamAudioCaptureModule as AudioCapture;
					var upstreamAudioCaptureModuleAsMicrophoneCaptureModule = upstreamAudioCaptureModule as MicrophoneCapture;

					// Only an AudioCapture source needs audio parameters and a compatibility
					// check. Other audio capture types rely on the signal's IsAudioPresent flag
					// instead.
					bool shouldRequireAudio = upstreamAudioCaptureModuleAsAudioCaptureModule != null;
					bool isAudioSignalPresentOnDesiredAudioPort = false;

					bool isAudioDetectedFromSourceSignal = false;
					bool isVideoDetectedFromSourceSignal = false;

					// The first non-null UserAction among the capture types is used, and the
					// default is Stop. Only Start counts as wanting the fail-safe.
					bool shouldEnableFailsafeUserWants = (upstreamAudioCaptureModuleAsAudioCaptureModule?.Settings?.UserAction ??
					                                     (upstreamAudioCaptureModule as AnalogAudioCapture)?.Settings?.UserAction ??
					                                     upstreamAudioCaptureModuleAsMicrophoneCaptureModule?.Settings?.UserAction ??
					                                     UserAction.Stop) == UserAction.Start;

					// The async lock guards inputSignalInfoByPortIndex and is held only while the
					// signal entries are read.
					using (inputSignalInfoAsyncLock.Lock())
					{
						InputSignalInfo audioSignal;
						if (captureAudioPort != -1)
						{
							inputSignalInfoByPortIndex.TryGetValue(captureAudioPort, out audioSignal);
							// For non-AudioCapture sources, audio counts as detected only when the
							// user action is Start and the signal reports audio present.
							isAudioDetectedFromSourceSignal = shouldEnableFailsafeUserWants && audioSignal != null && audioSignal.IsAudioPresent;

							if (shouldRequireAudio && audioSignal != null)
							{
								// For an AudioCapture source this replaces the value above.
								// Detection then ignores the user action and depends on
								// AudioParameters, and the port counts as carrying audio only if
								// IsAudioSignalCompatible accepts those parameters.
								isAudioDetectedFromSourceSignal = audioSignal.AudioParameters != null;

								if (isAudioDetectedFromSourceSignal)
								{
									isAudioSignalPresentOnDesiredAudioPort = IsAudioSignalCompatible(upstreamAudioCaptureModuleAsAudioCaptureModule.PortIndex, audioSignal.AudioParameters);
								}
							}
							else
							{
								// Also reached for an AudioCapture whose port has no signal entry;
								// detection is false then, so the port flag is false too.
								isAudioSignalPresentOnDesiredAudioPort = isAudioDetectedFromSourceSignal;
							}
						}

						// Video counts as detected if any upstream VideoCapture port reports
						// video. Ports without a signal entry are ignored.
						foreach (int captureVideoPort in upstreamVideoCaptures)
						{
							if (inputSignalInfoByPortIndex.TryGetValue(captureVideoPort, out InputSignalInfo videoSignal) && videoSignal.IsVideoPresent)
							{
								isVideoDetectedFromSourceSignal = true;
								break;
							}
						}
					}

					if (!isAudioDetectedFromSourceSignal)
					{
						// Audio fail-safe applies only to AudioCapture (FailSafeAudioEnabled) and
						// MicrophoneCapture (FailSafeMicInput). Both audio flags then follow
						// whether the user action is Start.
						if ((upstreamAudioCaptureModuleAsAudioCaptureModule?.Settings?.FailSafeAudioEnabled ?? false) ||
						    (upstreamAudioCaptureModuleAsMicrophoneCaptureModule?.Settings?.FailSafeMicInput ?? false))
						{
							isAudioSignalPresentOnDesiredAudioPort = isAudioDetectedFromSourceSignal = shouldEnableFailsafeUserWants;
						}
					}

					if (!isVideoDetectedFromSourceSignal)
					{
						// An upstream AVProcessor with InputFailSafe makes video count as present
						// even without a live signal.
						var upstreamAvProcessor = GetUpstreamModuleOfType(module, typeof(AVProcessor)) as AVProcessor;
						if (upstreamAvProcessor != null && upstreamAvProcessor.Settings.InputFailSafe)
						{
							isVideoDetectedFromSourceSignal = true;
						}
					}

					// Example: video signal present and an AudioCapture whose signal has no
					// AudioParameters and no fail-safe gives audio false, video true. If nothing
					// at all is detected, both are enabled, with audio still subject to the device
					// audio switch.
					if (isAudioSignalPresentOnDesiredAudioPort || isVideoDetectedFromSourceSignal)
					{
						enableAudioSetting = isAudioSignalPresentOnDesiredAudioPort && isAudioEnabledOnDevice;
						enableVideoSetting = isVideoDetectedFromSourceSignal;
					}
					else
					{
						enableAudioSetting = isAudioEnabledOnDevice;
						enableVideoSetting = true;
					}

					break;
				}

				default:
				{
					var typeDetails = $"Encoder upstream of {module.GetType().Name} {module.ModuleID} has its ContentTypeUsed set to an unsupported value: {audioVideoCombination}";
					Log.Error(typeDetails);
					return new Result(ResultValue.NotValid, nameof(this.UpdateModuleAudioVideoUsage), typeDetails);
				}
			}

			Log.Debug($"audioVideoCombination {audioVideoCombination}, enableAudioSetting = {enableAudioSetting}, enableVideoSetting = {enableVideoSetting}");
			return new Result(ResultValue.Success, nameof(this.UpdateModuleAudioVideoUsage));
		}

		/// <summary>
		/// Returns defaults of 1920x1080, Unknown pixel format and 60/1 unless upstream modules
		/// supply values. Priority is the encoder's explicit size and format first, then the
		/// AVProcessor settings, then the single VideoCapture's settings and live signal. Each
		/// failure leaves the remaining defaults in place and returns NotValid or NotFound.
		/// </summary>
		private Result GetStreamSettingsFromEncoderAndUp(SV2.Types.IInModule module, out SV2.Types.PixelFormat pixelFormat, out SV2.Types.Size frameSize, out SV2.Types.FrameRate frameRate)
		{
			var result = new Result(ResultValue.Success, nameof(this.GetStreamSettingsFromEncoderAndUp));
			pixelFormat = PixelFormat.Unknown;
			frameSize = new Size() { Width = 1920, Height = 1080 };
			frameRate = new FrameRate() { Numerator = 60, Denominator = 1 };
			bool foundResolution = false;
			bool foundPixelFormat = false;
			bool foundFrameRate = false;

			var encoderModule = module.In as Encoder;
			if (encoderModule != null)
			{
				if (encoderModule.Settings.Video.UseFrameSize && encoderModule.Settings.Video.FrameSize != null)
				{
					frameSize = encoderModule.Settings.Video.FrameSize;
					foundResolution = true;
				}
				if (encoderModule.Settings.Video.UsePixelFormat)
				{
					pixelFormat = encoderModule.Settings.Video.PixelFormat;
					foundPixelFormat = true;
				}
				// foundFrameRate is still false here, since the encoder never supplies a frame
				// rate, so this branch is always taken when an encoder is present.
				if (!foundResolution || !foundPixelFormat || !foundFrameRate)
				{
					var avProcessorModule = encoderModule.In as AVProcessor;
					if (avProcessorModule != null)
					{
						// Counts VideoProcessorSource inputs, plus one if InputFailSafe is set.
						// Example: one source plus fail-safe gives 2, so the AVProcessor settings
						// are used. One source without fail-safe gives 1 and the capture is
						// traced. Zero sources with fail-safe also gives 1, but the Any check
						// fails and it reports no VideoProcessorSource.
						int qualifyingProcessors = avProcessorModule.Ins.Where(m => m is VideoProcessorSource).Count();
						if (avProcessorModule.Settings.InputFailSafe)
						{
							qualifyingProcessors++;
						}
						if (qualifyingProcessors > 1)
						{
							if (!foundResolution)
							{
								frameSize = avProcessorModule.Settings.FrameSize;
								foundResolution = true;
							}
							if (!foundPixelFormat)
							{
								pixelFormat = avProcessorModule.Settings.PixelFormat;
								foundPixelFormat = true;
							}

							// Unlike size and format, the frame rate is taken from the AVProcessor
							// unconditionally, since nothing earlier sets it.
							frameRate = avProcessorModule.Settings.FrameRate;
							foundFrameRate = true;
						}
						else if (qualifyingProcessors == 1 && avProcessorModule.Ins.Any(m => m is VideoProcessorSource))
						{
							var videoProcessorSource = avProcessorModule.Ins.Where(m => m is VideoProcessorSource).FirstOrDefault() as VideoProcessorSource;
							if (videoProcessorSource.In != null)
							{
								var videoCaptureModule = videoProcessorSource.In as VideoCapture;
								if (videoCaptureModule != null)
								{
									if (!foundPixelFormat)
									{
										pixelFormat = videoCaptureModule.Settings.PixelFormat;
										foundPixelFormat = true;
									}

									VideoParameters videoParameters = null;
									if (!foundResolution)
									{
										// .Result blocks the calling thread until the query
										// completes. A null result means no signal on the port,
										// and the 1920x1080 default is kept.
										videoParameters = lowLevelFrontEnd.GetVideoInputSignalParametersAsync(videoCaptureModule.PortIndex).Result;
										if (videoParameters != null)
										{
											frameSize = videoParameters.Mode.FrameSize;
											foundResolution = true;
										}
										else
										{
											var warningText = $"No signal at input of port {videoCaptureModule.PortIndex} - Unable to determine the frame size for the streamer. Using 1920x1080.";
											Log.Warn(warningText);
											result = new Result(ResultValue.NotFound, nameof(this.GetStreamSettingsFromEncoderAndUp), warningText);
										}

									}

									if (!foundFrameRate)
									{
										// Reuses the signal parameters fetched for the resolution.
										// A second query happens only when the encoder already
										// supplied the frame size.
										if (videoParameters == null)
										{
											videoParameters = lowLevelFrontEnd.GetVideoInputSignalParametersAsync(videoCaptureModule.PortIndex).Result;
										}
										if (videoParameters != null)
										{
											frameRate = videoParameters.Mode.FrameRate;
											foundFrameRate = true;
										}
										else
										{
											var warningText = $"No signal at input of port {videoCaptureModule.PortIndex} - Unable to determine the frame rate for the streamer. Using 60 Hz.";
											Log.Warn(warningText);
											// If both size and rate are missing, this NotFound
											// result replaces the one from the resolution step.
											result = new Result(ResultValue.NotFound, nameof(this.GetStreamSettingsFromEncoderAndUp), warningText);
										}
									}
								}
								else
								{
									var errorDetails = $"VideoProcessorSource #{avProcessorModule.ModuleID} input is a {videoProcessorSource.In.GetType().Name} - expected a VideoCapture module! Unable to determine the pixel format and frame size for the streamer. Using 1920x1080, YUV420_8bits, 60 Hz.";
									Log.Error(errorDetails);
									result = new Result(ResultValue.NotValid, nameof(this.GetStreamSettingsFromEncoderAndUp), errorDetails);
								}
							}
							else
							{
								var errorDetails = $"VideoProcessorSource #{avProcessorModule.ModuleID} has no Capture connected to it! Unable to determine the pixel format and frame size for the streamer. Using 1920x1080, YUV420_8bits, 60 Hz.";
								Log.Error(errorDetails);
								result = new Result(ResultValue.NotValid, nameof(this.GetStreamSettingsFromEncoderAndUp), errorDetails);
							}
						}
						else
						{
							var errorDetails = $"AVProcessor #{avProcessorModule.ModuleID} has no VideoProcessorSource! Unable to determine the pixel format and frame size for the streamer. Using 1920x1080, YUV420_8bits, 60 Hz.";
							Log.Error(errorDetails);
							result = new Result(ResultValue.NotValid, nameof(this.GetStreamSettingsFromEncoderAndUp), errorDetails);
						}
					}
				}
				else
				{
					var errorDetails = $"Encoder #{encoderModule.ModuleID} not connected to an AVProcessor! Unable to determine the pixel format and frame size for the streamer. Using 1920x1080, YUV420_8bits, 60 Hz.";
					Log.Error(errorDetails);
					result = new Result(ResultValue.NotValid, nameof(this.GetStreamSettingsFromEncoderAndUp), errorDetails);
				}
			}
			else
			{
				var errorDetails = $"Streamer #{module.ModuleID} not connected to an Encoder! Unable to determine the pixel format and frame size for the streamer. Using 1920x1080, YUV420_8bits, 60 Hz.";
				Log.Error(errorDetails);
				result = new Result(ResultValue.NotValid, nameof(this.GetStreamSettingsFromEncoderAndUp), errorDetails);
			}

			return result;
		}

		/// <summary>
		/// Applies the HLS ladder of every HLS streamer fed by the same encoder, in Outs order, so
		/// a later streamer's values overwrite an earlier one's. It changes frameSize and the
		/// shared encoder settings in place, so the effect lasts beyond this call.
		/// </summary>
		void UpdateEncoderFromHLSLadderSettings(SV2.Types.IInModule module, ref Size frameSize)
		{
			var encoderModule = module.In as Encoder;
			if (encoderModule != null)
			{
				if (encoderModule.Outs.Any(item => item is Streamer<HLSSettings>))
				{
					foreach (var asHlsModule in encoderModule.Outs.Where(m => m is Streamer<HLSSettings>))
					{
						var asHlsStreamer = asHlsModule as Streamer<HLSSettings>;
						if (asHlsStreamer.Settings.UseAutoLadderConfiguration)
						{
							// Ladder index 0 leaves size and bitrate unchanged. Otherwise the
							// level is computed from the current frame size and target bitrate,
							// and applied only if the computed size is positive in both
							// dimensions.
							if (asHlsStreamer.Settings.LadderLevelSettings.LadderIndex > 0)
							{
								var ladderLevelSettings = HLSLadderLevelsHelper.GetLadderLevel(asHlsStreamer.Settings.LadderLevelSettings.LadderIndex, asHlsStreamer.Settings.LadderLevelSettings.LadderCount, new Size() { Width = frameSize.Width, Height = frameSize.Height }, encoderModule.Settings.Video.TargetBitrate);
								if (ladderLevelSettings.LadderVideoSize.Height > 0 && ladderLevelSettings.LadderVideoSize.Width > 0)
								{
									frameSize = ladderLevelSettings.LadderVideoSize;
									encoderModule.Settings.Video.TargetBitrate = ladderLevelSettings.VideoBitRate;
									encoderModule.Settings.Video.RateControl.MaxBitrate = ladderLevelSettings.VideoBitRate;
								}
							}

						}
						else
						{
							frameSize = asHlsStreamer.Settings.LadderLevelSettings.LadderVideoSize;
							// The target bitrate can only go down here. Example: ladder 3000000
							// with target 5000000 gives target and max both 3000000. Because the
							// lowered target is stored, a later call compares against it.
							encoderModule.Settings.Video.TargetBitrate = Math.Min(asHlsStreamer.Settings.LadderLevelSettings.VideoBitRate, encoderModule.Settings.Video.TargetBitrate);
							encoderModule.Settings.Video.RateControl.MaxBitrate = encoderModule.Settings.Video.TargetBitrate;
							encoderModule.Settings.Video.FrameRateDivider = asHlsStreamer.Settings.LadderLevelSettings.FrameRateDivider;
						}
					}
				}
			}
		}
	}
}
