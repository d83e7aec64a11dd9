namespace SV2.Types
{
    /// <summary>
    /// Operational status of a network interface.
    /// </summary>
    public enum OperationalStatus
    {
        Up = 0
    }
}
