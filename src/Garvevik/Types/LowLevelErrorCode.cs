namespace Garvevik.Types
{
    /// <summary>
    /// Error code of a low level device operation; any code other than Success makes a failed
    /// result.
    /// </summary>
    public enum LowLevelErrorCode
    {
        Success
    }
}
