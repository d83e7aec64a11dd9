using System;
using NLog;
using Utilities.Device.Core;

namespace SV2.Device.Interface
{
    /// <summary>
    /// Stand-in of the unit's front-panel display (a device): the two lines forced onto it are
    /// written to the log, where the front panel would show them.
    /// </summary>
    internal static class LCDController
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        public static void ForceTextToLCD(IntPtr sessionHandle, string line1, string line2)
        {
            Log.Warn($"[LCD] {line1} | {line2}");
        }
    }
}
