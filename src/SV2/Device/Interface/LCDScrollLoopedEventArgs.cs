using SV2.Types;
using System;

namespace SV2.Device.Interface
{
    /// <summary>
    /// Reports that the text scrolling on a line of a front-panel LCD has gone round once.
    /// </summary>
    public class LCDScrollLoopedEventArgs : EventArgs
    {
        public LCDScrollLoopedEventArgs(InterfaceHardwareID lcdID, uint linePosition)
        {
            this.LcdID = lcdID;
            this.LinePosition = linePosition;
        }

        public InterfaceHardwareID LcdID { get; private set; }

        public uint LinePosition { get; private set; }
    }
}
