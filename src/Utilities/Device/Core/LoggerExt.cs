using System;
using System.Runtime.CompilerServices;
using NLog;

namespace Utilities.Device.Core
{
    /// <summary>
    /// The device side names the caller-aware NLog wrapper here; it is the one of 006
    /// (<see cref="Matrox.LoggerExt"/>) under this name.
    /// </summary>
    public class LoggerExt : Matrox.LoggerExt
    {
        public LoggerExt(Logger log, [CallerFilePath] String callSiteFilepath = "")
            : base(log, callSiteFilepath)
        {
        }
    }
}
