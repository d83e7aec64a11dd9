using SV2.Types;
using Utilities.Device.Core;

namespace SV2.Device.Remoting.Types.Core
{
    /// <summary>
    /// Raised when the unit changed its settings itself, with the new value.
    /// </summary>
    public class SettingsChangedEventArgs : EventArgs<Settings>
    {
        public SettingsChangedEventArgs(Settings value) : base(value)
        {
        }
    }
}
