using SV2.Types;
using System;

namespace SV2.Device.Interface
{
    /// <summary>
    ///  Contains information about a physical device button going from one state to another e.g. pressed down to released up.
    /// </summary>
    public class ButtonStateChangedEventArgs : EventArgs
    {
        public ButtonStateChangedEventArgs(InterfaceHardwareID buttonID, bool isPressed, TimeSpan previousStateDuration)
        {
            this.ButtonID = buttonID;
            this.IsPressed = isPressed;
            // How long the button stayed in the state it has just left, e.g. a 2-second hold
            // before release gives 2 seconds with IsPressed false.
            this.PreviousStateDuration = previousStateDuration;
        }

        /// <summary>
        /// Identifies the button by its ID.
        /// </summary>
        public InterfaceHardwareID ButtonID { get; private set; }

        /// <summary>
        /// Whether the button is pressed or released.
        /// </summary>
        public bool IsPressed { get; private set; }

        /// <summary>
        /// The previous state this button was in before changing to the current state and how long it was in that state prior to a state change.
        /// </summary>
        public TimeSpan PreviousStateDuration { get; private set; }
    }
}
