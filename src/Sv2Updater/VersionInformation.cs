namespace Sv2Updater
{
    /// <summary>
    /// Version of the unit's updater service, as GET /api/updater/version reports it: the version the
    /// service implements and the lowest client version it still accepts. -1 means not reached.
    /// </summary>
    public struct VersionInformation
    {
        public int CurrentVersion;
        public int MinimumSupportedVersion;
    }
}
