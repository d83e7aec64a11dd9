using System;
using SV2.Types;

namespace SV2.Device.Interface
{
	public partial class PeriodicSnapshot
	{
		/// <summary>
		/// Called by the native library for each reduced frame reaching the external module (one
		/// per snapshot period): the frame is written to the snapshot file, and the buffer is
		/// handed back to the library.
		/// </summary>
		private IntPtr LowLevelNextBufferCallback(IntPtr pvUserData, IntPtr hBuffer, IntPtr puiTsUsec, bool bEos)
		{
			if (!bEos && externalModuleHandle != 0)
			{
				LowLevelReturnCode r = NativeMethods.Xmsl_WriteNextFrameToImageFile(externalModuleHandle, filePath, nativeImageFileFormat, false);
				if (r != LowLevelReturnCode.Success)
				{
					Log.Warn($"PeriodicSnapshot: writing {filePath} returned {r}.");
				}
			}
			return hBuffer;
		}
	}
}
