namespace SV2.Types
{
    /// <summary>
    /// Power state of a display output; the numbers are those of the native
    /// NativeMethods.Xmsl_PowerState, which NativeConverters casts to and from.
    /// </summary>
    public enum DisplayPowerState
    {
        On = 0,
        Blanked = 1,
        Standby = 2,
        Suspend = 3,
        Off = 4,
        Unknown = -1,
    }
}
