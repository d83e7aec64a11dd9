namespace SV2.Types
{
    /// <summary>
    /// Power state of a display; the numbers are those of the native library's power states.
    /// </summary>
    public enum DisplayPowerState
    {
    }
}
