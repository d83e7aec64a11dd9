/*
 * Tracks the state that links the managed pipeline model to native XMSL modules: native handles by
 * module ID, per-port input signal info and ignore flags, recorder and network-share bookkeeping,
 * and local preview colours. The constructor subscribes to the low-level front end's events and
 * starts the preview and SRT monitor threads, so the object is live as soon as it is built. The
 * public async methods all take pipelineChangeAsyncLock, so an apply, a statistics read or an
 * input query never runs alongside another one. Streamer details reach listeners through
 * NetServerStateChanged. Each AVProcessor compositor can get a 1x1 fail-safe drawing source linked
 * behind it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Utilities.Device.Core;
using Nito.AsyncEx;
using SV2.Types;
using Encoder = SV2.Types.Encoder;

namespace SV2.Device.Interface
{
	internal partial class PipelineController
	{
		private Pipeline currentFunctionalPipeline = new Pipeline(); // Pipeline built from XMSL modules.  It may not exactly match what we last applied because some streaming changes cannot be applied to a running pipeline.

		/// <summary>
		/// GetVideoInputInfo falls back to this pipeline when a capture is not yet in
		/// currentFunctionalPipeline, for example when a streaming change was deferred.
		/// </summary>
		private Pipeline pipelinePassedToApply = new Pipeline();
		/// <summary>
		/// Serializes ApplyChangesAsync, GetModuleStatisticsAsync and GetVideoInputInfo. Nito's
		/// AsyncLock is not reentrant, so code holding it must not await another method that takes
		/// it.
		/// </summary>
		private AsyncLock pipelineChangeAsyncLock = new AsyncLock();

		private const ulong XMSL_HANDLE_INVALID = 0;

		// Pipeline module ID to XMSL instance handle, preview window coordinates.
		private Dictionary<Guid, XmslModuleData> xmslInstanceDataByModuleID = new Dictionary<Guid, XmslModuleData>();

		private List<XConnectionData> xmslConnections = new List<XConnectionData>();
		
		/// <summary>
		/// Maps an AVProcessor's ModuleID to the handle of its 1x1 fail-safe drawing module.
		/// Assignment by indexer replaces any earlier entry for the same processor.
		/// </summary>
		private Dictionary<Guid, XmslModuleData> xmslFailSafeByAVProcessorID = new Dictionary<Guid, XmslModuleData>();
		/// <summary>
		/// GetVideoInputInfo takes this lock while already holding pipelineChangeAsyncLock. Any
		/// other code that holds both should take them in that same order.
		/// </summary>
		private AsyncLock inputSignalInfoAsyncLock = new AsyncLock();
		private Dictionary<int, InputSignalInfo> inputSignalInfoByPortIndex = new Dictionary<int, InputSignalInfo>();
		/// <summary>
		/// Seeded with true for every video port in the constructor, so each port starts out
		/// ignoring signal changes.
		/// </summary>
		private Dictionary<int, bool> videoSignalChangeIgnoreByPortIndex = new Dictionary<int, bool>();
		private Dictionary<int, bool> audioSignalChangeIgnoreByPortIndex = new Dictionary<int, bool>();
		/// <summary>
		/// Keyed by native module handle. Each value pairs an int with the Recorder that owns that
		/// handle.
		/// </summary>
		private Dictionary<ulong, Tuple<int,Recorder>> recorderFileOpenCountByModuleHandle = new Dictionary<ulong, Tuple<int, Recorder>>();
		private StreamCredentials streamCredentials = new StreamCredentials();
		bool isRecordingSupported = true;
		private Dictionary<Guid, int> recoderIdsNetworkShareToken = new Dictionary<Guid, int>();
		private Dictionary<string, int> recordedFilenameNetworkShareToken = new Dictionary<string, int>();
		private CancellationTokenSource recordingSchedulerCancelTokenSource = new CancellationTokenSource();
		private CancellationTokenSource localPreviewCancelTokenSource = new CancellationTokenSource();
		private CancellationTokenSource srtUnicastIPChangeMonitorCancelTokenSource = new CancellationTokenSource();
		private TaskCompletionSource<bool> initialInputDetectionCompletionSource = new TaskCompletionSource<bool>();
		private Dictionary<ulong, PeriodicSnapshot> periodicSnapshotByModuleHandle = new Dictionary<ulong, PeriodicSnapshot>();
		private Dictionary<string, UnicastHostNameToIPInfo> ipInfoByHostName = new Dictionary<string, UnicastHostNameToIPInfo>();
		private object ipInfoByHostNameLock = new object();

		// Input port index to screen location, for drawing.
		private Dictionary<int, InputDrawLocation> drawLocationsByInputPortIndex = new Dictionary<int, InputDrawLocation>();

		/// <summary>
		/// The local preview grid starts as one row by one column.
		/// </summary>
		private int localPreviewNumRow = 1;
		private int localPreviewNumCol = 1;
		
		/// <summary>
		/// Both tile colours are opaque black (alpha 0xFF, RGB 0). Background text is opaque
		/// mid-grey (0x80 per channel) and foreground text is opaque white.
		/// </summary>
		private NativeMethods.Xmsl_ArgbPixel backgroundTileColor = new NativeMethods.Xmsl_ArgbPixel() { Alpha = 0xFF, Red = 0, Green = 0, Blue = 0 };
		private NativeMethods.Xmsl_ArgbPixel foregroundTileColor = new NativeMethods.Xmsl_ArgbPixel() { Alpha = 0xFF, Red = 0, Green = 0, Blue = 0 };
		private NativeMethods.Xmsl_ArgbPixel backgroundTextColor = new NativeMethods.Xmsl_ArgbPixel() { Alpha = 0xFF, Red = 0x80, Green = 0x80, Blue = 0x80 };
		private NativeMethods.Xmsl_ArgbPixel foregroundTextColor = new NativeMethods.Xmsl_ArgbPixel() { Alpha = 0xFF, Red = 0xFF, Green = 0xFF, Blue = 0xFF };

		public PipelineController(LowLevelFrontEnd lowLevelFrontEnd, RecorderNetworkShare recorderNetworkShare, ExternalStorage externalStorage, StreamCredentials streamCredentials, IUnitNetwork unitIpAddress, bool isHDCPEnabled)
		{
			this.lowLevelFrontEnd = lowLevelFrontEnd;
			unitIPAddress = unitIpAddress;
			IsHDCPEnabled = isHDCPEnabled;
			// The preview data is sized by the device's video input count, the same count used for
			// the video ignore flags below.
			xmslPreviewData = new XmslPreviewData((int)this.lowLevelFrontEnd.DeviceInformation.m_uiVinCount);

			// Ignore signal changes on every input until it has been detected once
			for (int videoPortIndex = 0; videoPortIndex < this.lowLevelFrontEnd.DeviceInformation.m_uiVinCount; videoPortIndex++)
			{
				videoSignalChangeIgnoreByPortIndex.Add(videoPortIndex, true);
			}
			// Audio ports are counted separately (m_uiAinCount), so the audio map can have a
			// different size from the video map.
			for (int audioPortIndex = 0; audioPortIndex < this.lowLevelFrontEnd.DeviceInformation.m_uiAinCount; audioPortIndex++)
			{
				audioSignalChangeIgnoreByPortIndex.Add(audioPortIndex, true);
			}

			this.recorderNetworkShare = recorderNetworkShare;
			this.externalStorage = externalStorage;
			this.streamCredentials = streamCredentials;

			// The handlers are attached before the background threads start, so events raised
			// during start-up reach this instance.
			this.lowLevelFrontEnd.InputSignalChanged += InputSignalChangedHandlerAsync;
			this.lowLevelFrontEnd.NetServerIsReady += NetServerIsReadyHandlerAsync;
			this.lowLevelFrontEnd.FileWriteOpenClosed += FileWriteOpenClosedHandlerAsync;
			this.lowLevelFrontEnd.StoppedOnEndOfStream += StoppedOnEndOfStreamHandlerAsync;
			this.lowLevelFrontEnd.StoppedOnFailure += OnXMSLModuleReturnCodeEvtProc;
			this.lowLevelFrontEnd.MonitorHotPlugDetected += MonitorHotPlugDetectedHandlerAsync;

			// The tokens come from sources created at field initialization, so the threads can be
			// cancelled later through those same sources.
			StartLocalPreviewThread(localPreviewCancelTokenSource.Token);
			StartSrtUnicastIPChangeMonitorThread(srtUnicastIPChangeMonitorCancelTokenSource.Token);
			SetupDeviceNetChannel();
		}

		public event EventHandler<InputSignalChangedEventArgs> InputSignalChanged;

		public event EventHandler<StreamerEventArgs> NetServerStateChanged;

		public event EventHandler<StreamerActionEventArgs> StreamActionChanged;

		public event EventHandler<RecorderEventArgs> RecorderStateChanged;

		public event EventHandler<AudioSettingsOverrideEventArgs> AudioSettingsOverridden;

		public event EventHandler<UpdatePipelineEventArgs> UpdateSettingsChangedAutonomously;

		public event EventHandler<PassthroughEventArgs> PassthroughChanged;

		/// <summary>
		/// Raises NetServerStateChanged for streamer modules only. It gathers the encoder's frame
		/// format and audio profile, then fills the URL and a credential flag by protocol. RTSP
		/// credentials are looked up by PathSuffix, RTMP by PushLocation and SRT by BasePort as a
		/// string. RTP and MPEG2TS keep an empty URL and report no credentials. A streamer type not
		/// matched below is reported as RTSP with no URL.
		/// </summary>
		private void AddStreamInformation(IModule module)
		{
			if (!Pipeline.IsAStreamerModule(module))
			{
				return;
			}
			string streamName = string.Empty;
			StreamingProtocolSettingsBase basicSettings = StreamingProtocolSettingsBase.GetStreamBaseSettings(module);
			if (basicSettings != null)
			{
				streamName = basicSettings.FriendlyName;
			}
			PixelFormat pixelFormat;
			Size frameSize;
			FrameRate frameRate;
			bool isAudio = false;
			AACProfile profile = AACProfile.Unknown;
			StreamingProtocol protocol = StreamingProtocol.RTSP;
			GetStreamSettingsFromEncoderAndUp(module as IInModule, out pixelFormat, out frameSize, out frameRate);
			GetAudioEncodingInfo(((IInModule)module).In as Encoder, out isAudio, out profile);
			string url = string.Empty;
			bool hasCredentials = false;
			// The resolved address feeds the URL for RTSP, RTMP and HLS. RTSP and HLS then pass it
			// to TryResolveStreamSourceHostname, which may replace it before the URL is built.
			bool isStreamSourceResolved = TryResolveStreamSourceAddress(module, out var ip);
			if (module is Streamer<RTSPSettings>)
			{
				Streamer<RTSPSettings> thisRTSPStreamer = module as Streamer<RTSPSettings>;
				protocol = StreamingProtocol.RTSP;
				TryResolveStreamSourceHostname(module, ref ip);
				url = thisRTSPStreamer.Settings.GetStreamURL(ip);
				hasCredentials = streamCredentials.RetrieveCredentials(thisRTSPStreamer.Settings.PathSuffix) != null;
			}
			else if (module is Streamer<RTPSettings>)
			{
				protocol = StreamingProtocol.RTP;
			}
			else if (module is Streamer<RTMPSettings>)
			{
				Streamer<RTMPSettings> thisRTMPStreamer = module as Streamer<RTMPSettings>;
				protocol = StreamingProtocol.RTMP;
				url = thisRTMPStreamer.Settings.GetStreamURL(ip);
				hasCredentials = streamCredentials.RetrieveCredentials(thisRTMPStreamer.Settings.PushLocation) != null;
			}
			else if (module is Streamer<MPEG2TSSettings>)
			{
				protocol = StreamingProtocol.MPEG2TS;
			}
			else if (module is Streamer<SRTSettings>)
			{
				Streamer<SRTSettings> thisSRTStreamer = module as Streamer<SRTSettings>;
				protocol = StreamingProtocol.SRT;
				hasCredentials = streamCredentials.RetrieveCredentials(thisSRTStreamer.Settings.BasePort.ToString()) != null;
			}
			else if (module is Streamer<HLSSettings>)
			{
				Streamer<HLSSettings> thisHLSStreamer = module as Streamer<HLSSettings>;
				protocol = StreamingProtocol.HLS;
				TryResolveStreamSourceHostname(module, ref ip);
				url = thisHLSStreamer.Settings.GetStreamURL(ip);
			}
			// The second argument is passed as false. The last argument is true when the source
			// address could not be resolved, which lets listeners flag the URL as unreliable.
			NetServerStateChanged?.Invoke(this, new StreamerEventArgs(
				module.ModuleID,
				false,
				url,
				protocol,
				string.Empty,
				streamName,
				frameSize,
				frameRate,
				pixelFormat,
				isAudio,
				profile,
				hasCredentials,
				!isStreamSourceResolved));
		}

		/// <summary>
		/// Creates a 1x1 drawing source at the processor's frame rate and links it as master,
		/// opaque and at the back of the processor's compositor. The source is started only when
		/// the processor has enabled upstream video captures. It returns a failure result only when
		/// module creation fails. A failed link, a failed start or a processor with no known XMSL
		/// module is logged, yet the method still returns Success carrying the last log message.
		/// </summary>
		private Result CreateAndLinkThisProcessorFailSafeModule(AVProcessor processor)
		{
			const ushort TRANSPARENCY_0_EQUAL_OPAQUE = 0;
			const ushort ZORDER_AT_BACK = 0;

			// Need to create an XMSL drawing module and connect it to this processor
			ulong fsdHandle;
			string msg;
			NativeMethods.Xmsl_DrawingParam drawingParam = new NativeMethods.Xmsl_DrawingParam();
			drawingParam.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Src_Drawing;
			drawingParam.m_oFrameRate = NativeConverters.ToNative(processor.Settings.FrameRate);
			// The frame is 1x1 because it is meant to be joined with another picture as a
			// passthrough (see the comment on this line).
			drawingParam.m_oFrameSize.m_uiWidth = 1; // 1x1 picture, on the assumption that it would join with another picture as a passthrough
			drawingParam.m_oFrameSize.m_uiHeight = 1;
			LowLevelReturnCode retCode = NativeMethods.Xmsl_CreateModule(lowLevelFrontEnd.SessionHandle, ref drawingParam, out fsdHandle);
			if (retCode == LowLevelReturnCode.Success)
			{
				msg = string.Format("Xmsl_CreateModule() succeeded in creating XMSL drawing module {0} for compositor keep alive using parameters [{1}]",
					fsdHandle, drawingParam);
				Log.Info(msg);
			}
			else
			{
				msg = string.Format("Xmsl_CreateModule() failed to create XMSL drawing module with return code {0} using parameters [{1}]",
					retCode, drawingParam);
				Log.Error(msg);
				return new LowLevelResult(retCode, nameof(CreateAndLinkThisProcessorFailSafeModule), msg);
			}
			// The handle is recorded before linking, so the module is tracked even if the connect
			// step below fails.
			xmslFailSafeByAVProcessorID[processor.ModuleID] = new XmslModuleData() { Handle = fsdHandle };
			NativeMethods.Xmsl_ModLinkVideoParam linkParam = new NativeMethods.Xmsl_ModLinkVideoParam();
			linkParam.m_oHdr.m_eType = NativeMethods.Xmsl_MediaType.XmslMediaType_Video;
			linkParam.m_uiZOrder = ZORDER_AT_BACK;
			linkParam.m_uiTransparency = TRANSPARENCY_0_EQUAL_OPAQUE;
			// The active-params mask marks which link fields the native side should honour. Here
			// those are transparency, Z-order and master.
			linkParam.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bTransparency
				| NativeMethods.ModLinkVideoActiveParams.m_bZOrder
				| NativeMethods.ModLinkVideoActiveParams.m_bMaster;
			XmslModuleData compositorXMSLData;
			if (xmslInstanceDataByModuleID.TryGetValue(processor.ModuleID, out compositorXMSLData))
			{
				retCode = NativeMethods.Xmsl_ConnectModule(fsdHandle, compositorXMSLData.Handle, 63u, ref linkParam, System.IntPtr.Zero);
				if (retCode ==LowLevelReturnCode.Success)
				{
					msg = string.Format("Xmsl_ConnectModule() succeeded in connecting fail safe drawing {0} and compositor {1} #{2} with using link parameters {3}",
						fsdHandle, compositorXMSLData.Handle, processor.ModuleID, linkParam);
					Log.Info(msg);
					List<IModule> temporaryCaptures = new List<IModule>();
					List<VideoCapture> currentValidVideoCaptures = new List<VideoCapture>();
					// Only the video capture list decides whether the source starts. With no
					// enabled upstream video capture, the module stays linked but stopped.
					GetUpstreamEnabledCaptures(processor, temporaryCaptures, currentValidVideoCaptures);
					if (currentValidVideoCaptures.Count > 0)
					{
						retCode = NativeMethods.Xmsl_StartSource(fsdHandle);
						if (retCode == LowLevelReturnCode.Success)
						{
							msg = string.Format("Fail safe drawing module {0} for compositor {1} #{2} is started", fsdHandle, compositorXMSLData.Handle, processor.ModuleID);
							Log.Info(msg);
						}
						else
						{
							msg = string.Format("Fail safe drawing module {0} for compositor {1} #{2} failed Start command with return code {3}",
								fsdHandle, compositorXMSLData.Handle, processor.ModuleID, retCode);
							Log.Error(msg);
						}
					}
					else
					{
						msg = string.Format("Fail safe drawing module {0} for compositor {1} #{2} is not set to start.", fsdHandle, compositorXMSLData.Handle, processor.ModuleID);
						Log.Info(msg);
					}
				}
				else
				{
					msg = string.Format("Xmsl_ConnectModule failed to connect fail safe drawing {0} and compositor {1} #{2} with return code {3}. Link parameters: {4}",
						fsdHandle, compositorXMSLData.Handle, processor.ModuleID, retCode, linkParam.ToString());
					Log.Error(msg);
				}
			}
			else
			{
				msg = string.Format("AVProcessor #{0} has no corresponding XMSL module known! Unable to connect it!", processor.ModuleID);
				Log.Info(msg);
			}
			return new Result(ResultValue.Success, nameof(CreateAndLinkThisProcessorFailSafeModule), msg);
		}

		/// <summary>
		/// Analog and microphone ports pass regardless of the parameters. For digital ports, null
		/// parameters fail. Otherwise the signal must have at most 2 channels, 16-bit samples and
		/// one of the listed rates. Examples: 2 ch, 16-bit, 44100 Hz passes; 6 ch fails; 2 ch,
		/// 24-bit fails; 2 ch, 16-bit, 192000 Hz fails.
		/// </summary>
		public bool IsAudioSignalCompatible(int capturePortIndex, AudioParameters audioParameters)
		{
			// Analog and microphone inputs are always accepted
			if (lowLevelFrontEnd.AnalogAudioInputPortIndices.Contains(capturePortIndex)
				|| lowLevelFrontEnd.MicrophoneInputPortIndex == capturePortIndex)
			{
				return true;
			}
			if (audioParameters == null)
			{
				return false;
			}
			bool isCompatible = true;
			if (audioParameters.ChannelCount > 2)
			{
				isCompatible = false;
			}
			else if (audioParameters.SampleSize != 16)
			{
				isCompatible = false;
			}
			else if (audioParameters.SamplingRate != 8000
				&& audioParameters.SamplingRate != 11025
				&& audioParameters.SamplingRate != 12000
				&& audioParameters.SamplingRate != 16000
				&& audioParameters.SamplingRate != 22050
				&& audioParameters.SamplingRate != 24000
				&& audioParameters.SamplingRate != 32000
				&& audioParameters.SamplingRate != 44100
				&& audioParameters.SamplingRate != 48000
				&& audioParameters.SamplingRate != 88200
				&& audioParameters.SamplingRate != 96000)
			{
				isCompatible = false;
			}
			return isCompatible;
		}

		/// <summary>
		/// Stores a shallow copy of the array under the write lock, so a caller resizing its own
		/// array does not affect the stored one. The elements themselves are shared. A null
		/// argument throws on Clone.
		/// </summary>
		public void UpdateStorageInfo(StorageUsage[] storageUsages)
		{
			storageInfoLock.EnterWriteLock();
			try
			{
				// The array and its timestamp are replaced inside the same write lock, so readers
				// never see new usages paired with an old update time.
				this.storageUsages = (StorageUsage[])storageUsages.Clone();
				lastStorageInfoUpdateTime = LowLevelFrontEnd.GetMonotonicTime();
			}
			finally
			{
				storageInfoLock.ExitWriteLock();
			}
		}

		public async Task<AggregateResult> ApplyChangesAsync(Pipeline pipeline, EncoderLocalPreview localPreview, Dictionary<string, Credentials> networkShareCredentials, Dictionary<string, Credentials> streamCredentials, bool isRecordingSupported, bool disableRecording, EthernetInterfaceInformation ethernetInterface1, EthernetInterfaceInformation ethernetInterface2, bool localChanges)
		{
			using (await pipelineChangeAsyncLock.LockAsync().ConfigureAwait(false))
			{
				// The 500 ms delay runs while the lock is held, so queued callers each wait their
				// turn plus this delay. ApplyChangesInternal takes localChanges before
				// isRecordingSupported, which is a different order from this method's parameters.
				await Task.Delay(500).ConfigureAwait(false);
				return ApplyChangesInternal(pipeline, localPreview, networkShareCredentials, streamCredentials, localChanges, isRecordingSupported, disableRecording, ethernetInterface1, ethernetInterface2);
			}
		}

		/// <summary>
		/// Reports native statistics for captures, streamers, analog outputs and AVProcessors that
		/// have an XMSL handle. Modules without a handle, or whose stats call fails, are left out
		/// silently, so the array can be shorter than the module list. The cancel token only
		/// affects waiting for the lock.
		/// </summary>
		public async Task<ModuleStatistics[]> GetModuleStatisticsAsync(CancellationToken cancelToken)
		{
			using (await pipelineChangeAsyncLock.LockAsync(cancelToken).ConfigureAwait(false))
			{
				// Only modules that have statistics at the XMSL level
				List<IModule> statisticsModules = currentFunctionalPipeline.Modules.Where(m =>
					m is VideoCapture
					|| m is AudioCapture
					|| m is AnalogAudioCapture
					|| m is MicrophoneCapture
					|| (m is AVProcessor && xmslInstanceDataByModuleID.ContainsKey(m.ModuleID))
					|| StreamerHelper.IsAStreamerModule(m)
					|| m is AnalogAudioOutput).ToList();

				List<ModuleStatistics> statistics = new List<ModuleStatistics>();
				foreach (IModule module in statisticsModules)
				{
					XmslModuleData moduleData;
					if (!xmslInstanceDataByModuleID.TryGetValue(module.ModuleID, out moduleData))
					{
						continue;
					}
					NativeMethods.Xmsl_ModuleStats moduleStats = new NativeMethods.Xmsl_ModuleStats();
					if (NativeMethods.Xmsl_GetModuleStats(moduleData.Handle, ref moduleStats) == LowLevelReturnCode.Success)
					{
						// The unsigned native counters are clamped before the cast to long. For
						// example, a count of 2^63 + 5 becomes long.MaxValue instead of wrapping
						// to a negative number.
						statistics.Add(new ModuleStatistics()
						{
							ModuleID = module.ModuleID,
							TimeSinceModuleStart = (long)Math.Min((ulong)long.MaxValue, moduleStats.m_uiTimeUsec),
							BuffersProcessedCount = (long)Math.Min((ulong)long.MaxValue, moduleStats.m_uiBufferCount),
							BytesProcessedCount = (long)Math.Min((ulong)long.MaxValue, moduleStats.m_uiByteCount),
							ModuleType = GetXMSLModuleTypeFromPipelineModule(module.GetType())
						});
					}
				}
				return statistics.ToArray();
			}
		}

		/// <summary>
		/// Returns defaults (nothing present, not started, empty lists) when no video capture uses
		/// the port, in either the functional or the passed pipeline. Otherwise it copies the
		/// cached signal info and then lists the started streams and recordings reached from the
		/// capture.
		/// </summary>
		public async Task<VideoInputInfo> GetVideoInputInfo(uint portIndex, CancellationToken cancelToken)
		{
			using (await pipelineChangeAsyncLock.LockAsync(cancelToken).ConfigureAwait(false))
			{
				VideoInputInfo inputInfo = new VideoInputInfo()
				{
					IsVideoPresent = false,
					VideoMode = new VideoMode(),
					IsAudioPresent = false,
					AudioParameters = new AudioParameters(),
					IsStarted = false,
					StreamDescriptions = new List<string>(),
					RecordingDescriptions = new List<string>()
				};

				// The uint port index is compared against an int PortIndex through numeric
				// promotion, so no cast is needed in the lambda.
				Func<IModule, bool> isCaptureOnPort = m => m is VideoCapture && ((VideoCapture)m).PortIndex == portIndex;
				VideoCapture capture = currentFunctionalPipeline.Modules.FirstOrDefault(isCaptureOnPort) as VideoCapture;
				if (capture == null && pipelinePassedToApply != null)
				{
					capture = pipelinePassedToApply.Modules.FirstOrDefault(isCaptureOnPort) as VideoCapture;
				}
				if (capture == null)
				{
					return inputInfo;
				}

				using (inputSignalInfoAsyncLock.Lock())
				{
					InputSignalInfo signalInfo;
					if (inputSignalInfoByPortIndex.TryGetValue((int)portIndex, out signalInfo))
					{
						inputInfo.IsVideoPresent = signalInfo.IsVideoPresent;
						inputInfo.IsAudioPresent = signalInfo.IsAudioPresent;
						if (inputInfo.IsVideoPresent)
						{
							// If VideoParameters or Mode is null, VideoMode becomes null even
							// though IsVideoPresent is true. Callers should check for null.
							inputInfo.VideoMode = signalInfo.VideoParameters?.Mode?.DeepClone() as VideoMode;
						}
						if (inputInfo.IsAudioPresent)
						{
							inputInfo.AudioParameters = signalInfo.AudioParameters?.DeepClone() as AudioParameters;
						}
					}
				}
				// IsStarted reflects the requested user action, not whether the native module is
				// actually running.
				inputInfo.IsStarted = capture.Settings.UserAction == UserAction.Start;

				// Walk capture -> processor source -> processor -> encoder -> streamers and recorders
				foreach (IModule captureOut in capture.Outs)
				{
					VideoProcessorSource processorSource = captureOut as VideoProcessorSource;
					if (processorSource == null || processorSource.Out == null)
					{
						continue;
					}
					AVProcessor processor = processorSource.Out as AVProcessor;
					if (processor == null)
					{
						continue;
					}
					foreach (IModule processorOut in processor.Outs)
					{
						Encoder encoder = processorOut as Encoder;
						if (encoder == null)
						{
							continue;
						}
						foreach (IModule encoderOut in encoder.Outs)
						{
							if (StreamerHelper.IsAStreamerModule(encoderOut))
							{
								if (encoderOut is Streamer<MPEG2TSSettings> tsStreamer)
								{
									if (tsStreamer.Settings.UserAction == UserAction.Start)
									{
										inputInfo.StreamDescriptions.Add("udp://" + tsStreamer.Settings.MulticastAddress + ":" + tsStreamer.Settings.BasePort.ToString());
									}
								}
								else if (encoderOut is Streamer<RTPSettings> rtpStreamer)
								{
									if (rtpStreamer.Settings.UserAction == UserAction.Start)
									{
										inputInfo.StreamDescriptions.Add("rtp://" + rtpStreamer.Settings.MulticastAddress + ":" + rtpStreamer.Settings.BasePort.ToString());
									}
								}
								else if (encoderOut is Streamer<HLSSettings> hlsStreamer)
								{
									if (hlsStreamer.Settings.UserAction == UserAction.Start)
									{
										// HLS takes the unit address of the configured interface,
										// possibly swapped for a hostname, and builds a link to
										// the "/live/<HlsMaster>.html" page.
										string ip = unitIPAddress.GetUnitAddress(hlsStreamer.Settings.NetworkInterface, hlsStreamer.Settings.IsNetworkInterfaceIPv6);
										TryResolveStreamSourceHostname(encoderOut, ref ip);
										inputInfo.StreamDescriptions.Add("http://" + ip + "/live/" + hlsStreamer.Settings.HlsMaster + ".html");
									}
								}
								else if (encoderOut is Streamer<RTSPSettings> rtspStreamer && rtspStreamer.Settings.UserAction == UserAction.Start)
								{
									string ip = unitIPAddress.GetUnitAddress(rtspStreamer.Settings.NetworkInterface, rtspStreamer.Settings.IsNetworkInterfaceIPv6);
									TryResolveStreamSourceHostname(encoderOut, ref ip);
									// RTSP adds only the resolved address or hostname, not a full
									// URL.
									inputInfo.StreamDescriptions.Add(ip);
								}
							}
							else if (encoderOut is Recorder recorder && recorder.Settings.UserAction == UserAction.Start)
							{
								// Each entry reads as path/prefix(Format), followed by "FMP4=on "
								// when fragmented MP4 is requested, or by a single space
								// otherwise.
								inputInfo.RecordingDescriptions.Add(recorder.Settings.RecordingPath + "/" + recorder.Settings.FileNamePrefix
									+ "(" + recorder.Settings.FileFormat.ToString() + ")"
									+ (recorder.Settings.Fmp4Requested ? "FMP4=on " : " "));
							}
						}
					}
				}
				return inputInfo;
			}
		}
	}
}
