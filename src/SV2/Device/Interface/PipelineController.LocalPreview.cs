/*
 * Builds the device's local preview through native Xmsl calls: it creates audio playback, video
 * capture, compositor and window modules, starts captures, and links captures and text drawings
 * into the compositor and the compositor into the window. Each method stores new handles and
 * connection flags in the shared xmslPreviewData entries, and sets a flag only when the native
 * call succeeds. The connect methods read the compositor and window handles that the create
 * methods stored, so those modules have to be created before anything is linked to them.
 * Compositor input ports follow a fixed layout: captures use their own input port index, the
 * background uses m_uiVinCount, each legend uses m_uiVinCount + port + 1 and the title uses
 * m_uiVinCount * 2 + 1. Every method reports through a Result, and logs success at Debug and
 * native failure at Error.
 */
using Nito.AsyncEx;
using System.Diagnostics;
using SV2;
using SV2.Types;
using Utilities;
using Utilities.Device.Core;
namespace SV2.Device.Interface;
internal partial class PipelineController
{
	/// <summary>
	/// Creates the playback module on the DisplayPort audio port. When audio is disabled for the
	/// device it returns a Warning without calling native code, so AudioPlayback.Handle is left as
	/// it was.
	/// </summary>
	private Result LocalPreview_CreateAudioPlayback()
	{
		if (!isAudioEnabledOnDevice)
		{
			return new Result(ResultValue.Warning,
				nameof(LocalPreview_CreateAudioPlayback),
				$"Audio is disabled across device");
		}

		var audioPlaybackOutputIndex = lowLevelFrontEnd.DisplayPortAudioPortIndex;

		// Xmsl_CreateModule reads the parameters by ref, so the port index has to be stored in
		// them before the call.
		xmslPreviewData.AudioPlayback.Parameters.m_uiPortIndex = (uint)audioPlaybackOutputIndex;

		// On return the native handle is written straight into
		// xmslPreviewData.AudioPlayback.Handle through the out argument.
		var returnCode = NativeMethods.Xmsl_CreateModule(
			lowLevelFrontEnd.SessionHandle,
			ref xmslPreviewData.AudioPlayback.Parameters,
			out xmslPreviewData.AudioPlayback.Handle);

		string description;
		if (returnCode == LowLevelReturnCode.XmslRc_Success)
		{
			description = $"Xmsl_CreateModule of DisplayPort audio playback {xmslPreviewData.AudioPlayback.Handle} succeeded";
			Log.Debug(description);
		}
		else
		{
			description = $"Xmsl_CreateModule of DisplayPort audio playback failed with return code {returnCode}";
			Log.Error(description);
		}

		return new LowLevelResult(returnCode,
			nameof(LocalPreview_CreateAudioPlayback),
			description);
	}

	/// <summary>
	/// Starts a capture source unless its pipeline module is set to Stop. When no pipeline module
	/// is given, the null check falls back to Start, so the capture is started anyway.
	/// </summary>
	private Result LocalPreview_StartVideoCapture(XmslPreviewData.VideoCaptureData currentVideoCaptureEntry, VideoCapture pipelineCaptureModule)
	{
		Result result;

		// A null pipelineCaptureModule makes the whole expression Start, so captures used only by
		// the preview are always started.
		if ((pipelineCaptureModule?.Settings.UserAction ?? UserAction.Start) == UserAction.Start)
		{
			var returnCode = NativeMethods.Xmsl_StartSource(currentVideoCaptureEntry.Handle);
			string description;
			if (returnCode == LowLevelReturnCode.XmslRc_Success)
			{
				// IsStarted is set only after a successful start, so a failed start leaves the
				// entry marked as not started.
				currentVideoCaptureEntry.IsStarted = true;

				description = $"Xmsl_StartSource of VideoCapture {currentVideoCaptureEntry.Handle} succeeded";
				Log.Debug(description);
			}
			else
			{
				description = $"Xmsl_StartSource of VideoCapture {currentVideoCaptureEntry.Handle} failed with return code {returnCode}";
				Log.Error(description);
			}

			result = new LowLevelResult(returnCode,
				nameof(LocalPreview_StartVideoCapture),
				description);
		}
		else
		{
			var description = $"User set video capture {currentVideoCaptureEntry.Handle} on input port {currentVideoCaptureEntry.Parameters.m_uiPortIndex} to Stop - not started for Local Preview";
			Log.Info(description);

			// A capture the user stopped gives a Warning rather than a failure, which keeps it
			// apart from a native error.
			result = new Result(ResultValue.Warning,
				nameof(LocalPreview_StartVideoCapture),
				description);
		}
		return result;
	}

	/// <summary>
	/// Links one capture to the compositor input whose number equals the capture's input port. The
	/// picture is drawn into that port's draw location, letterboxed at z-order 1, which puts it
	/// above the background (0) and under the legend (2) and the title (3). If no draw location
	/// exists for the port, it returns NotFound and makes no native call.
	/// </summary>
	private Result LocalPreview_ConnectVideoCaptureToCompositor(XmslPreviewData.VideoCaptureData videoCaptureData)
	{
		Result result;
		if (drawLocationsByInputPortIndex.TryGetValue((int)videoCaptureData.Parameters.m_uiPortIndex, out var targetDrawLocation))
		{
			// The destination rectangle comes from the draw location's VideoBounds, turned into
			// the native rectangle type.
			var bounds = NativeConverters.ToNative(targetDrawLocation.VideoBounds);
			var videoParamaters = new NativeMethods.Xmsl_ModLinkVideoParam
			{
				m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.m_bDstRect
				| NativeMethods.ModLinkVideoActiveParams.m_bScaleType
				| NativeMethods.ModLinkVideoActiveParams.m_bZOrder,
				m_oDstRect = bounds,
				m_eScaleType = NativeMethods.Xmsl_ScaleType.XmslScType_LetterBox,
				m_uiZOrder = 1
			};

			// inputSignalInfoByPortIndex is read only while inputSignalInfoAsyncLock is held;
			// Lock() takes the Nito.AsyncEx lock synchronously and releases it when the using
			// block ends.
			using (inputSignalInfoAsyncLock.Lock())
			{
				if (inputSignalInfoByPortIndex.TryGetValue((int)videoCaptureData.Parameters.m_uiPortIndex,
					out var inputSignalInfo))
				{
					// Interlaced input gets an fps divisor of 4. Progressive input larger than
					// 1920x1080 in either dimension gets 2, so 3840x2160 progressive gets 2 and
					// 1920x1080 gets none. When VideoParameters is null both tests are false,
					// because the lifted comparisons with null are false, and no divisor is set.
					// When the port has no signal info entry, no divisor is set either.
					if (inputSignalInfo.VideoParameters?.Mode.IsInterlaced ?? false)
					{
						videoParamaters.m_uiFpsDivisor = 4;
						// Each field set on the link parameters is paired with its bit in
						// m_uiActiveParams; setting m_uiFpsDivisor without this bit would leave
						// the divisor out of the active set.
						videoParamaters.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bFpsDivisor;
					}
					else if (inputSignalInfo.VideoParameters?.Mode.FrameSize.Width > 1920
						|| inputSignalInfo.VideoParameters?.Mode.FrameSize.Height > 1080)
					{
						videoParamaters.m_uiFpsDivisor = 2;
						videoParamaters.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bFpsDivisor;
					}
				}
			}

			// Only a few fields have been set for video link parameters. See StreamSink::GetHdmiExtendedLocalPreviewModLinkParams
			// to see a fuller initialization of this structure
			videoParamaters.m_oHdr.m_eType = NativeMethods.Xmsl_MediaType.XmslMediaType_Video;
			// The capture's input port index is also used as the compositor input port, which
			// keeps ports 0 to m_uiVinCount - 1 for captures.
			var returnCode = NativeMethods.Xmsl_ConnectModule(
				videoCaptureData.Handle,
				xmslPreviewData.Compositor.Handle,
				videoCaptureData.Parameters.m_uiPortIndex,
				ref videoParamaters,
				IntPtr.Zero);
			string description;
			if (returnCode == LowLevelReturnCode.XmslRc_Success)
			{
				// IsConnectedToCompositor changes only on success, so a failed link stays marked
				// as unconnected.
				videoCaptureData.IsConnectedToCompositor = true;

				description = $"Xmsl_ConnectModule of Local Preview video capture {videoCaptureData.Handle} port index {videoCaptureData.Parameters.m_uiPortIndex} " +
					$"to compositor {xmslPreviewData.Compositor.Handle} input port {videoCaptureData.Parameters.m_uiPortIndex} succeeded";
				Log.Debug(description);
			}
			else
			{
				description = $"Xmsl_ConnectModule of Local Preview video capture {videoCaptureData.Handle} port index {videoCaptureData.Parameters.m_uiPortIndex} " +
					$"to compositor {xmslPreviewData.Compositor.Handle} input port {videoCaptureData.Parameters.m_uiPortIndex} failed with return code {returnCode}";
				Log.Error(description);
			}

			result = new LowLevelResult(returnCode,
			nameof(LocalPreview_ConnectVideoCaptureToCompositor),
			description);
		}
		else
		{
			var description = $"Unable to locate draw module information entry for input port index " +
				$"{videoCaptureData.Parameters.m_uiPortIndex}";

			Log.Error(description);

			// NotFound means this port has no place in the preview layout; the capture is left
			// unconnected.
			result = new Result(ResultValue.NotFound,
				nameof(LocalPreview_ConnectVideoCaptureToCompositor),
				description);
		}

		return result;
	}

	// Create a video capture per physical input that uses a specific format, size, etc.
	// If a capture is already created use it
	private Result LocalPreview_CreateVideoCaptureIfNeeded(
		XmslPreviewData.VideoCaptureData currentVideoCaptureEntry, VideoCapture pipelineVideoCapture)
	{
		// Both branches below overwrite this value before it is returned.
		Result result = new Result();
		var useExistingCapture = false;

		// First see if there is an existing capture by moduleID
		if (pipelineVideoCapture != null && xmslInstanceDataByModuleID.TryGetValue(pipelineVideoCapture.ModuleID,
			out var xmslModuleData))
		{
			// An existing module for the same ModuleID is reused. Its handle and pixel format are
			// copied into the preview entry so later start and connect calls act on that module
			// instead of a second one.
			currentVideoCaptureEntry.Handle = xmslModuleData.Handle;
			currentVideoCaptureEntry.Parameters.m_oPixFmt = NativeConverters.ToNative(xmslModuleData.PixelFormat);
			useExistingCapture = true;

			var description = $"XMSL video Capture {pipelineVideoCapture.PortIndex} already exists - using existing capture for Local Preview";
			// A reused capture is reported as a Warning, not as Success.
			result = new Result(ResultValue.Warning,
				nameof(LocalPreview_CreateVideoCaptureIfNeeded),
				description);
		}

		// The branch runs when there is no pipeline capture or its ModuleID has no instance data.
		if (!useExistingCapture)
		{
			// The Local Preview render buffer has a requirement that it only supports YCbCr 420 progressive
			currentVideoCaptureEntry.Parameters.m_oPixFmt = NativeMethods.Xmsl_PixelFormat.XmslPixFmt_YUV420_8;

			// On success the new handle is written into currentVideoCaptureEntry.Handle through
			// the out argument.
			var returnCode = NativeMethods.Xmsl_CreateModule(
				lowLevelFrontEnd.SessionHandle,
				ref currentVideoCaptureEntry.Parameters,
				out currentVideoCaptureEntry.Handle);

			string description;
			if (returnCode == LowLevelReturnCode.XmslRc_Success)
			{
				description = $"Xmsl_CreateModule of VideoCapture {currentVideoCaptureEntry.Handle} for input port {currentVideoCaptureEntry.Parameters.m_uiPortIndex} succeeded";
				Log.Debug(description);

				result = new LowLevelResult(returnCode,
					nameof(LocalPreview_CreateVideoCaptureIfNeeded),
					description);
			}
			else if (returnCode == LowLevelReturnCode.XmslRc_NoVideo)
			{
				// A missing input signal is expected, so it is logged at Info only, yet it is
				// still returned as UnknownFailure instead of passing on the native code.
				description = $"Xmsl_CreateModule of VideoCapture {currentVideoCaptureEntry.Handle} for input port {currentVideoCaptureEntry.Parameters.m_uiPortIndex} failed because there is no signal at the input";
				Log.Info(description);

				result = new Result(ResultValue.UnknownFailure,
					nameof(LocalPreview_CreateVideoCaptureIfNeeded),
					description);
			}
			else
			{
				description = $"Xmsl_CreateModule of VideoCapture for input port {currentVideoCaptureEntry.Parameters.m_uiPortIndex} failed with return code {returnCode}";
				Log.Error(description);

				result = new LowLevelResult(returnCode,
					nameof(LocalPreview_CreateVideoCaptureIfNeeded),
					description);
			}
		}

		return result;
	}

	/// <summary>
	/// Links the compositor's output to the window module on port 0 and sets sync group 42 as the
	/// only active parameter. IsConnectedToXWindow is set only on success.
	/// </summary>
	private Result LocalPreview_ConnectCompositorToXWindow()
	{
		var videoParameters = new NativeMethods.Xmsl_ModLinkVideoParam();
		videoParameters.m_oHdr.m_eType = NativeMethods.Xmsl_MediaType.XmslMediaType_Video;
		videoParameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.m_bSyncGroupId;
		videoParameters.m_uiSyncGroupId = 42;

		var returnCode = NativeMethods.Xmsl_ConnectModule(xmslPreviewData.Compositor.Handle,
			xmslPreviewData.XWindow.Handle,
			0,
			ref videoParameters,
			IntPtr.Zero);
		string description;
		if (returnCode == LowLevelReturnCode.XmslRc_Success)
		{
			xmslPreviewData.Compositor.IsConnectedToXWindow = true;
			description = $"Xmsl_ConnectModule of Local Preview compositor {xmslPreviewData.Compositor.Handle} to XWindow {xmslPreviewData.XWindow.Handle} succeeded";
			Log.Debug(description);
		}
		else
		{
			description = $"Xmsl_ConnectModule of Local Preview compositor {xmslPreviewData.Compositor.Handle} to XWindow module " +
				$"{xmslPreviewData.XWindow.Handle} failed with return code {returnCode}";
			Log.Error(description);
		}

		return new LowLevelResult(returnCode,
			nameof(LocalPreview_ConnectCompositorToXWindow),
			description);
	}

	/// <summary>
	/// Links the background, the per-input legend drawings and the title drawing to the compositor.
	/// A drawing is skipped when it is already linked and its parameters have not changed. Every
	/// link attempted adds one result to the list.
	/// </summary>
	private AggregateResult LocalPreview_ConnectDrawingsToCompositor(EncoderLocalPreview localPreview)
	{
		List<Result> resultsList = new List<Result>();

		// The background is linked once at z-order 0 on port m_uiVinCount and is never relinked
		// here after it succeeds.
		if (!xmslPreviewData.BackgroundDrawing.IsConnectedToCompositor)
		{
			var videoParameters = new NativeMethods.Xmsl_ModLinkVideoParam();
			videoParameters.m_oHdr.m_eType = NativeMethods.Xmsl_MediaType.XmslMediaType_Video;
			videoParameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.m_bZOrder;
			videoParameters.m_uiZOrder = 0;
			var returnCode = NativeMethods.Xmsl_ConnectModule(
				xmslPreviewData.BackgroundDrawing.Handle,
				xmslPreviewData.Compositor.Handle,
				this.lowLevelFrontEnd.DeviceInformation.m_uiVinCount,
				ref videoParameters,
				IntPtr.Zero);
			string description;
			if (returnCode == LowLevelReturnCode.XmslRc_Success)
			{
				xmslPreviewData.BackgroundDrawing.IsConnectedToCompositor = true;
				description = $"Xmsl_ConnectModule of Local Preview drawing module {xmslPreviewData.BackgroundDrawing.Handle} (Background drawing) " +
					$"to compositor module {xmslPreviewData.Compositor.Handle}'s port {lowLevelFrontEnd.DeviceInformation.m_uiVinCount} succeeded";
				Log.Debug(description);
			}
			else
			{
				description = $"Xmsl_ConnectModule of Local Preview drawing module {xmslPreviewData.BackgroundDrawing.Handle} (Background drawing) " +
					$"to compositor module {xmslPreviewData.Compositor.Handle}'s port " +
					$"{lowLevelFrontEnd.DeviceInformation.m_uiVinCount} failed with return code {returnCode}";
				Log.Error(description);
			}

			resultsList.Add(new LowLevelResult(returnCode,
			nameof(LocalPreview_ConnectDrawingsToCompositor),
			description));
		}

		// A Hidden legend position skips every legend drawing, including any relinking after a
		// parameter change.
		if (localPreview.VideoInputLegendPosition != EncoderLocalPreview.TextPosition.Hidden)
		{
			foreach (var currentVideoDrawing in xmslPreviewData.VideoDrawings)
			{
				// A legend is linked only when its port has a draw location and its drawing has a
				// non-zero handle.
				if (drawLocationsByInputPortIndex.TryGetValue(currentVideoDrawing.VideoPortIndex, out var drawLocation)
					&& currentVideoDrawing.Handle != 0)
				{
					// A legend is relinked when it is not connected or when its Parameters differ
					// from the copy kept in LastVideoDrawings, which is indexed by video port
					// index.
					if (!currentVideoDrawing.IsConnectedToCompositor
						|| currentVideoDrawing.Parameters != xmslPreviewData.LastVideoDrawings[currentVideoDrawing.VideoPortIndex].Parameters)
					{
						// The last-seen parameters are recorded before the native call, whatever
						// that call returns.
						xmslPreviewData.LastVideoDrawings[currentVideoDrawing.VideoPortIndex].Parameters =
						currentVideoDrawing.Parameters;

						var videoParameters = new NativeMethods.Xmsl_ModLinkVideoParam();
						videoParameters.m_oHdr.m_eType = NativeMethods.Xmsl_MediaType.XmslMediaType_Video;
						videoParameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.m_bDstRect
						| NativeMethods.ModLinkVideoActiveParams.m_bZOrder
						| NativeMethods.ModLinkVideoActiveParams.m_bSrcTransparency;

						videoParameters.m_uiZOrder = 2;

						// Sets the vertical position inside the input's draw location, with
						// integer division. Example: with Top 100, a region height of 540 and a
						// legend height of 40, Middle gives Y = 100 + (540 - 40) / 2 = 350, and
						// with Bottom 640, Bottom gives Y = 600.
						switch (localPreview.VideoInputLegendPosition)
						{
							case EncoderLocalPreview.TextPosition.TopLeft:
							case EncoderLocalPreview.TextPosition.TopCenter:
							case EncoderLocalPreview.TextPosition.TopRight:
								videoParameters.m_oDstRect.m_oPos.m_iY = (int)drawLocation.VideoBounds.Top;
								break;
							case EncoderLocalPreview.TextPosition.MiddleLeft:
							case EncoderLocalPreview.TextPosition.MiddleCenter:
							case EncoderLocalPreview.TextPosition.MiddleRight:
								videoParameters.m_oDstRect.m_oPos.m_iY = (int)drawLocation.VideoBounds.Top
									+ (drawLocation.VideoBounds.GetSize().Height - (int)currentVideoDrawing.Parameters.m_oFrameSize.m_uiHeight) / 2;
								break;
							case EncoderLocalPreview.TextPosition.BottomLeft:
							case EncoderLocalPreview.TextPosition.BottomCenter:
							case EncoderLocalPreview.TextPosition.BottomRight:
								videoParameters.m_oDstRect.m_oPos.m_iY = (int)drawLocation.VideoBounds.Bottom
									- (int)currentVideoDrawing.Parameters.m_oFrameSize.m_uiHeight;
								break;
						}

						// Sets the horizontal position the same way. Example: with Left 0, a
						// region width of 960 and a legend width of 200, Center gives X = 380, and
						// with Right 960, Right gives X = 760.
						switch (localPreview.VideoInputLegendPosition)
						{
							case EncoderLocalPreview.TextPosition.TopLeft:
							case EncoderLocalPreview.TextPosition.MiddleLeft:
							case EncoderLocalPreview.TextPosition.BottomLeft:
								videoParameters.m_oDstRect.m_oPos.m_iX = (int)drawLocation.VideoBounds.Left;
								break;
							case EncoderLocalPreview.TextPosition.TopCenter:
							case EncoderLocalPreview.TextPosition.MiddleCenter:
							case EncoderLocalPreview.TextPosition.BottomCenter:
								videoParameters.m_oDstRect.m_oPos.m_iX = (int)drawLocation.VideoBounds.Left + (drawLocation.VideoBounds.GetSize().Width - (int)currentVideoDrawing.Parameters.m_oFrameSize.m_uiWidth) / 2;
								break;
							case EncoderLocalPreview.TextPosition.TopRight:
							case EncoderLocalPreview.TextPosition.MiddleRight:
							case EncoderLocalPreview.TextPosition.BottomRight:
								videoParameters.m_oDstRect.m_oPos.m_iX = (int)drawLocation.VideoBounds.Right - (int)currentVideoDrawing.Parameters.m_oFrameSize.m_uiWidth;
								break;
						}

						// The destination size equals the legend's own frame size, so the legend
						// is placed without scaling.
						videoParameters.m_oDstRect.m_oSize = currentVideoDrawing.Parameters.m_oFrameSize;

						// The legend ports start right after the background port. Example: with
						// m_uiVinCount 4, the captures use 0 to 3, the background uses 4 and the
						// legends for ports 0 to 3 use 5 to 8.
						var compositorInputIndex = lowLevelFrontEnd.DeviceInformation.m_uiVinCount + (uint)(currentVideoDrawing.VideoPortIndex) + 1;

						var returnCode = NativeMethods.Xmsl_ConnectModule(
							 currentVideoDrawing.Handle,
							 xmslPreviewData.Compositor.Handle,
							 compositorInputIndex,
							 ref videoParameters,
							 IntPtr.Zero);

						string description;

						if (returnCode == LowLevelReturnCode.XmslRc_Success)
						{
							currentVideoDrawing.IsConnectedToCompositor = true;
							description = $"Xmsl_ConnectModule of Local Preview drawing module {currentVideoDrawing.Handle} (Video drawing #{currentVideoDrawing.VideoPortIndex}) to compositor " +
								$"module {xmslPreviewData.Compositor.Handle}'s port {compositorInputIndex} succeeded";
							Log.Debug(description);
						}
						else
						{
							description = $"Xmsl_ConnectModule of Local Preview drawing module {currentVideoDrawing.Handle} (Video drawing #{currentVideoDrawing.VideoPortIndex}) to compositor " +
								$"module {xmslPreviewData.Compositor.Handle}'s port {compositorInputIndex} failed with return code {returnCode}";
							Log.Error(description);
						}
						resultsList.Add(new LowLevelResult(returnCode,
							nameof(LocalPreview_ConnectDrawingsToCompositor),
							description));
					}
				}
			}
		}

		// The title is placed against the background drawing's frame size, which is the whole
		// canvas, and not against an input's draw location.
		if (localPreview.TitlePosition != EncoderLocalPreview.TextPosition.Hidden)
		{
			// As with the legends, the title is relinked when it is not connected or when its
			// parameters differ from LastTitleDrawing.
			if (!xmslPreviewData.TitleDrawing.IsConnectedToCompositor ||
					xmslPreviewData.TitleDrawing.Parameters != xmslPreviewData.LastTitleDrawing.Parameters)
			{
				xmslPreviewData.LastTitleDrawing.Parameters = xmslPreviewData.TitleDrawing.Parameters;
				var videoParameters = new NativeMethods.Xmsl_ModLinkVideoParam();
				videoParameters.m_oHdr.m_eType = NativeMethods.Xmsl_MediaType.XmslMediaType_Video;
				videoParameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.m_bDstRect
				| NativeMethods.ModLinkVideoActiveParams.m_bZOrder
				| NativeMethods.ModLinkVideoActiveParams.m_bSrcTransparency;

				videoParameters.m_uiZOrder = 3;

				// Example: with a 1920x1080 background and a 400x60 title, MiddleCenter gives X
				// 760 and Y 510, and BottomRight gives X 1520 and Y 1020.
				switch (localPreview.TitlePosition)
				{
					case EncoderLocalPreview.TextPosition.TopLeft:
					case EncoderLocalPreview.TextPosition.TopCenter:
					case EncoderLocalPreview.TextPosition.TopRight:
						videoParameters.m_oDstRect.m_oPos.m_iY = 0;
						break;
					case EncoderLocalPreview.TextPosition.MiddleLeft:
					case EncoderLocalPreview.TextPosition.MiddleCenter:
					case EncoderLocalPreview.TextPosition.MiddleRight:
						videoParameters.m_oDstRect.m_oPos.m_iY = (int)(xmslPreviewData.BackgroundDrawing.Parameters.m_oFrameSize.m_uiHeight
							- xmslPreviewData.TitleDrawing.Parameters.m_oFrameSize.m_uiHeight) / 2;
						break;
					case EncoderLocalPreview.TextPosition.BottomLeft:
					case EncoderLocalPreview.TextPosition.BottomCenter:
					case EncoderLocalPreview.TextPosition.BottomRight:
						videoParameters.m_oDstRect.m_oPos.m_iY = (int)(xmslPreviewData.BackgroundDrawing.Parameters.m_oFrameSize.m_uiHeight
							- xmslPreviewData.TitleDrawing.Parameters.m_oFrameSize.m_uiHeight);
						break;
				}

				switch (localPreview.TitlePosition)
				{
					case EncoderLocalPreview.TextPosition.TopLeft:
					case EncoderLocalPreview.TextPosition.MiddleLeft:
					case EncoderLocalPreview.TextPosition.BottomLeft:
						videoParameters.m_oDstRect.m_oPos.m_iX = 0;
						break;
					case EncoderLocalPreview.TextPosition.TopCenter:
					case EncoderLocalPreview.TextPosition.MiddleCenter:
					case EncoderLocalPreview.TextPosition.BottomCenter:
						videoParameters.m_oDstRect.m_oPos.m_iX = (int)(xmslPreviewData.BackgroundDrawing.Parameters.m_oFrameSize.m_uiWidth
							- xmslPreviewData.TitleDrawing.Parameters.m_oFrameSize.m_uiWidth) / 2;
						break;
					case EncoderLocalPreview.TextPosition.TopRight:
					case EncoderLocalPreview.TextPosition.MiddleRight:
					case EncoderLocalPreview.TextPosition.BottomRight:
						videoParameters.m_oDstRect.m_oPos.m_iX = (int)(xmslPreviewData.BackgroundDrawing.Parameters.m_oFrameSize.m_uiWidth
							- xmslPreviewData.TitleDrawing.Parameters.m_oFrameSize.m_uiWidth);
						break;
				}

				videoParameters.m_oDstRect.m_oSize = xmslPreviewData.TitleDrawing.Parameters.m_oFrameSize;

				// The title port is m_uiVinCount * 2 + 1, one past the last legend port; with
				// m_uiVinCount 4 that is 9. It sits at z-order 3, above every other layer.
				var returnCode = NativeMethods.Xmsl_ConnectModule(
					 xmslPreviewData.TitleDrawing.Handle,
					 xmslPreviewData.Compositor.Handle,
					 (uint)(lowLevelFrontEnd.DeviceInformation.m_uiVinCount * 2 + 1),
					 ref videoParameters,
					 IntPtr.Zero);

				string description;
				if (returnCode == LowLevelReturnCode.XmslRc_Success)
				{
					xmslPreviewData.TitleDrawing.IsConnectedToCompositor = true;
					description =
					$"Xmsl_ConnectModule of Local Preview drawing module {xmslPreviewData.TitleDrawing.Handle} (Title drawing) " +
					$"to compositor module {xmslPreviewData.Compositor.Handle}'s port {lowLevelFrontEnd.DeviceInformation.m_uiVinCount} succeeded";
					Log.Debug(description);
				}
				else
				{
					description = $"Xmsl_ConnectModule of Local Preview drawing module {xmslPreviewData.TitleDrawing.Handle} (Title drawing) " +
					$"to compositor module {xmslPreviewData.Compositor.Handle}'s port {lowLevelFrontEnd.DeviceInformation.m_uiVinCount} " +
					$"failed with return code {returnCode}";
					Log.Error(description);
				}

				resultsList.Add(new LowLevelResult(returnCode,
				nameof(LocalPreview_ConnectDrawingsToCompositor),
				description));
			}

		}

		// When every attempted link succeeded, the individual results are collapsed into a single
		// Success; otherwise all of them are returned together.
		if (AggregateResult.AreAllSuccess(resultsList))
		{
			return new AggregateResult(ResultValue.Success, nameof(LocalPreview_ConnectDrawingsToCompositor));
		}

		return new AggregateResult(resultsList);
	}

	/// <summary>
	/// Creates the window module with the given size as its window rectangle size. The size is
	/// passed by ref but not changed, and the new handle goes into XWindow.Handle.
	/// </summary>
	private Result LocalPreview_CreateXWindow(ref NativeMethods.Xmsl_Size size)
	{
		xmslPreviewData.XWindow.Parameters.m_oWindowRect.m_oSize = size;
		var returnCode = NativeMethods.Xmsl_CreateModule(lowLevelFrontEnd.SessionHandle,
			ref xmslPreviewData.XWindow.Parameters,
			out xmslPreviewData.XWindow.Handle);
		string description;
		if (returnCode == LowLevelReturnCode.XmslRc_Success)
		{
			description = $"Xmsl_CreateModule of Local Preview XWindow module {xmslPreviewData.XWindow.Handle} succeeded";
			Log.Debug(description);
		}
		else
		{
			description = $"Xmsl_CreateModule of Local Preview XWindow module failed with return code {returnCode}";
			Log.Error(description);
		}

		return new LowLevelResult(returnCode,
			nameof(LocalPreview_CreateXWindow),
			description);
	}

	/// <summary>
	/// Creates the compositor with the given frame size and a frame rate numerator chosen from that
	/// size. The denominator is left as it already is in the parameters, and the handle goes into
	/// Compositor.Handle.
	/// </summary>
	private Result LocalPreview_CreateCompositor(ref NativeMethods.Xmsl_Size size)
	{
		xmslPreviewData.Compositor.Parameters.m_oFrameSize = size;

		// Drop the frame rate if we are dealing with 4k or higher source frame rates to allow all drawings to be
		// updated at ~15 fps
		if (size.m_uiWidth > 1920 || size.m_uiHeight > 1080)
		{
			xmslPreviewData.Compositor.Parameters.m_oFrameRate.m_uiNumerator = 15;
		}
		else
		{
			xmslPreviewData.Compositor.Parameters.m_oFrameRate.m_uiNumerator = 60;
		}

		var returnCode = NativeMethods.Xmsl_CreateModule(lowLevelFrontEnd.SessionHandle,
			ref xmslPreviewData.Compositor.Parameters,
			out xmslPreviewData.Compositor.Handle);
		string description;
		if (returnCode == LowLevelReturnCode.XmslRc_Success)
		{
			description = $"Xmsl_CreateModule of Local Preview compositor module {xmslPreviewData.Compositor.Handle} succeeded";
			Log.Debug(description);
		}
		else
		{
			description = $"Xmsl_CreateModule of Local Preview compositor module failed with return code {returnCode}";
			Log.Error(description);
		}

		return new LowLevelResult(returnCode,
			nameof(LocalPreview_CreateCompositor),
			description);
	}
}
