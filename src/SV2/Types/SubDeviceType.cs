namespace SV2.Types
{
    /// <summary>
    /// A part of the device board; the numbers are those of the native library.
    /// </summary>
    public enum SubDeviceType
    {
        Invalid = 0,
        Sv2Chip = 1,
        Fpga = 2,
        Unknown = 3
    }
}
