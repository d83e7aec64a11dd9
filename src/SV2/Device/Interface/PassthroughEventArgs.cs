/*
 * Carries a device's passthrough status, attached monitor details and video input port to event
 * handlers, with every property set once by the constructor and kept read-only outside the class
 * by private setters.
 */
using System;

namespace SV2.Device.Interface
{
    public class PassthroughEventArgs : EventArgs
    {
        public PassthroughEventArgs(bool isPassthroughCapable, bool monitorIsPresent,
                                    string manufacturer, string model,
                                    SV2.Types.VideoMode preferredMode, int videoInPortIndex)
        {
            // No argument is checked, so null manufacturer or model strings and any port index
            // reach handlers unchanged.
            IsPassthroughCapable = isPassthroughCapable;
            MonitorIsPresent = monitorIsPresent;
            Manufacturer = manufacturer;
            Model = model;
            PreferredMode = preferredMode;
            VideoInPortIndex = videoInPortIndex;
        }
        public bool IsPassthroughCapable { get; private set; }
        public bool MonitorIsPresent { get; private set; }
        public string Manufacturer { get; private set; }
        public string Model { get; private set; }
        public SV2.Types.VideoMode PreferredMode { get; private set; }
        public int VideoInPortIndex { get; private set; }
    }
}
