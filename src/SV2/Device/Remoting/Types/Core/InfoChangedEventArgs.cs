using SV2.Types;
using Utilities.Device.Core;

namespace SV2.Device.Remoting.Types.Core
{
    /// <summary>
    /// Raised when the unit's information changed, with the new value.
    /// </summary>
    public class InfoChangedEventArgs : EventArgs<Information>
    {
        public InfoChangedEventArgs(Information value) : base(value)
        {
        }
    }
}
