using SV2.Types;
using System;

namespace SV2.Device.Interface
{
    /// <summary>
    /// Thrown when the native device library fails in a way that leaves the front end unusable
    /// (no device handle, no device information, no session).
    /// </summary>
    public class LowLevelException : Exception
    {
        public LowLevelException(string message, LowLevelReturnCode returnCode)
            : base(message)
        {
            ReturnCode = returnCode;
        }

        /// <summary>
        /// The native library's return code.
        /// </summary>
        public LowLevelReturnCode ReturnCode { get; private set; }
    }
}
