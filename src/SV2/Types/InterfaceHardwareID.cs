namespace SV2.Types
{
    /// <summary>
    /// A button, LED or display of the unit; the numbers are those of the native library's user I/O ids.
    /// </summary>
    public enum InterfaceHardwareID
    {
    }
}
