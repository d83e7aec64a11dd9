namespace SV2.Types
{
    /// <summary>
    /// What a log deletion removes: the packages named, or every package and log.
    /// </summary>
    public enum LogDeletionCriteria
    {
        Delete,
        DeleteAllPackagesAndLogs
    }
}
