namespace Zenrera.Types
{
    /// <summary>
    /// Result of a system command such as a reboot, as the unit returns it in an
    /// UpdateResponse.
    /// </summary>
    public class CommandResult : Result
    {
    }
}
