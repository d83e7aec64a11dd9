using SV2.Types;
using Utilities.Device.Core;

namespace SV2.Device.Remoting.Types.Core
{
    /// <summary>
    /// Raised when statistics were taken, with the new value.
    /// </summary>
    public class StatisticsCreatedEventArgs : EventArgs<Statistics>
    {
        public StatisticsCreatedEventArgs(Statistics value) : base(value)
        {
        }
    }
}
