namespace SV2.Types
{
    /// <summary>
    /// A front-panel LED, button or LCD of the unit; the numbers are those of the native
    /// NativeMethods.Xmsl_UserIoId (type in bits 10-15, index below), which NativeConverters
    /// casts to and from.
    /// </summary>
    public enum InterfaceHardwareID
    {
        Undefined = 0,
        ButtonLed0 = 1024,
        ButtonLed1 = 1025,
        ButtonLed2 = 1026,
        ButtonLed3 = 1027,
        ButtonLed4 = 1028,
        ButtonLed5 = 1029,
        ButtonBackLight = 1030,
        Button0 = 2048,
        Button1 = 2049,
        Button2 = 2050,
        Button3 = 2051,
        Button4 = 2052,
        Button5 = 2053,
        Lcd0 = 3072,
    }
}
