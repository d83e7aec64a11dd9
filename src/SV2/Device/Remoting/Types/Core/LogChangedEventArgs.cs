using SV2.Types;
using Utilities.Device.Core;

namespace SV2.Device.Remoting.Types.Core
{
    /// <summary>
    /// Raised when a log message was made, with the new value.
    /// </summary>
    public class LogChangedEventArgs : EventArgs<LogMessage>
    {
        public LogChangedEventArgs(LogMessage value) : base(value)
        {
        }
    }
}
