namespace SV2.Types
{
    /// <summary>
    /// The side of a module a connection is made on.
    /// </summary>
    public enum ModuleEndpoint
    {
        In,
        Out
    }
}
