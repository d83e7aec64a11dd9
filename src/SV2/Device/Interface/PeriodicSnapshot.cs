/*
 * Start hooks an external destination module onto a native video source module so that frames
 * arrive at a lower rate in a managed callback, and Stop destroys that module. Start calls Stop
 * first, so one instance holds at most one module, and Dispose just calls Stop. The module handle,
 * the stored file path and format, and the callback delegate live in instance fields.
 */
using System;
using NLog;
using SV2.Types;
using Utilities.Device.Core;

namespace SV2.Device.Interface
{
	public partial class PeriodicSnapshot : IDisposable
	{
		#region Public methods

		public Result Start(IntPtr sessionHandle, UInt64 sourceModuleHandle, string imageFilePath, ImageFileFormat imageFileFormat, UInt32 snapshotWidth, TimeSpan timePeriod)
		{
			// Releases any module from an earlier Start before a new handle overwrites the field,
			// so calling Start twice does not leave a module behind.
			Stop();

			// A zero time period passes this check; the divisor clamp below then turns it into one
			// frame per source frame.
			bool valid = (sessionHandle != IntPtr.Zero) &&
			             (sourceModuleHandle != 0) &&
			             ((imageFileFormat == ImageFileFormat.Png) || (imageFileFormat == ImageFileFormat.Jpeg)) &&
			             (snapshotWidth > 0) &&
			             (timePeriod.TotalMilliseconds >= 0);

			if (!valid)
			{
				return new Result(ResultValue.ARGUMENT_OUT_OF_RANGE, "Start");
			}

			filePath                 = imageFilePath;
			nativeImageFileFormat = NativeConverters.ToNative(imageFileFormat);

			NativeMethods.Xmsl_Size frameSize = default;
			NativeMethods.Xmsl_FrameRate frameRate = default;
			NativeMethods.Xmsl_PixelFormat pixelFormat = NativeMethods.Xmsl_PixelFormat.XmslPixFmt_YUV420_8;

			LowLevelReturnCode r = NativeMethods.Xmsl_GetVideoFrameInfo(sourceModuleHandle, ref frameSize, ref frameRate, ref pixelFormat);
			if (r == LowLevelReturnCode.SUCCESS)
			{
				// Since XMSL 24C, default aspect ratio is kpDAR_MODE_Progressive_MPC which forces frame to be become square.
				// Keep the ratio outside XMSL APIS by reducing both width and height for rectangle frame for the grabber module.
				uint eventualWidth = Math.Min(snapshotWidth, frameSize.m_uiWidth);
				// The height is scaled by the source aspect ratio, e.g. a 1920x1080 source with
				// width 640 gives 640*1080/1920 = 360; Max keeps the height at least 1 when
				// integer division rounds down to 0.
				uint eventualHeight = Math.Max(1, (eventualWidth * frameSize.m_uiHeight) / frameSize.m_uiWidth);
				NativeMethods.Xmsl_Size outputSize = new NativeMethods.Xmsl_Size(eventualWidth, eventualHeight);
				// The delegate is kept in a field so it stays reachable while native code may call
				// it; a local would become eligible for garbage collection.
				lowLevelCallbackDelegate = new NativeMethods.Xmsl_NextBufferCb(LowLevelNextBufferCallback);
				NativeMethods.Xmsl_ExternalParam tapParam = new NativeMethods.Xmsl_ExternalParam()
				{
					m_oParamHdr = {m_eType = NativeMethods.Xmsl_ModuleType.Dst_External, m_pvPrivateData = IntPtr.Zero},
					m_oFrameRate = frameRate,
					m_oFrameSize = outputSize,
					m_oPixelFormatAndColorSpace = NativeMethods.CombinePixelFormatAndColorSpace(NativeMethods.Xmsl_PixelFormat.XmslPixFmt_ARGB_8, NativeMethods.Xmsl_ColorSpace.XmslColSpace_Bt709),
					m_pfnNextBufferCb = lowLevelCallbackDelegate
				};

				r = NativeMethods.Xmsl_CreateModule(sessionHandle, ref tapParam, out externalModuleHandle);
				if (r == LowLevelReturnCode.SUCCESS)
				{
					// Counts the source frames in one period, e.g. 2000 ms at 30000/1001 fps gives
					// 60000000/1001000 = 59, so one frame in 59 is passed on; fractional
					// milliseconds are dropped.
					ulong framePeriod = (ulong)timePeriod.TotalMilliseconds * frameRate.m_uiNumerator / (frameRate.m_uiDenominator * 1000);
					NativeMethods.Xmsl_ModLinkVideoParam linkParam = new NativeMethods.Xmsl_ModLinkVideoParam()
					{
						m_oHdr = {m_eType = NativeMethods.Xmsl_MediaType.XmslMediaType_Video},
						m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.m_bScaleType | NativeMethods.ModLinkVideoActiveParams.m_bFpsDivisor,
						m_eScaleType = NativeMethods.Xmsl_ScaleType.XmslScType_Fit,
						m_uiFpsDivisor = Math.Max(1, (uint)framePeriod)
					};

					r = NativeMethods.Xmsl_ConnectModule(sourceModuleHandle, externalModuleHandle, 0, ref linkParam, IntPtr.Zero);
				}
			}

			Log.Info($"PeriodicSnapshot: Start({sourceModuleHandle}, {imageFilePath}, {imageFileFormat}, {snapshotWidth}, {timePeriod}) returned {r}.");
			// r holds the code of the first failing step; if only the connect fails, the module
			// created above stays open until Stop.
			return new Result((r == LowLevelReturnCode.SUCCESS) ? ResultValue.Success : ResultValue.Failure, "Start");
		}

		public void Stop()
		{
			// Zero marks "no module", and resetting it after destroying makes repeated Stop or
			// Dispose calls do nothing.
			if (externalModuleHandle != 0)
			{
				NativeMethods.Xmsl_DestroyModule(externalModuleHandle);
				externalModuleHandle = 0;
			}
		}

		public void Dispose()
		{
			Stop();
		}

		#endregion

		#region Private fields

		static private readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		UInt64 externalModuleHandle = 0;

		string filePath;
		NativeMethods.Xmsl_ImageFileFormat nativeImageFileFormat = NativeMethods.Xmsl_ImageFileFormat.Unknown;

		NativeMethods.Xmsl_NextBufferCb lowLevelCallbackDelegate;

		#endregion
	}
}
