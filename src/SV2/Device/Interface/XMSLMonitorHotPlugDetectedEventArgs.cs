/*
 * Event data with a plugged flag, a port index and an on-board-display-port flag, all fixed at
 * construction. Unlike the other XMSL args it carries no module handle.
 */
namespace SV2.Device.Interface
{
    using System;

    public class XMSLMonitorHotPlugDetectedEventArgs : EventArgs
    {
        public XMSLMonitorHotPlugDetectedEventArgs(bool isPlugged, uint inputPortIndex, bool isOnBoardDisplayPort)
        {
            IsPlugged = isPlugged;
            // The constructor's inputPortIndex argument is exposed as VideoInPortIndex.
            VideoInPortIndex = inputPortIndex;
            IsOnBoardDisplayPort = isOnBoardDisplayPort;
        }

        public bool IsPlugged { get; private set; }

        public uint VideoInPortIndex { get; private set; }

        public bool IsOnBoardDisplayPort { get; private set; }
    }
}
