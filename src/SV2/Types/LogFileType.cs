namespace SV2.Types
{
    /// <summary>
    /// Kind of log package the unit makes.
    /// </summary>
    public enum LogFileType
    {
    }
}
