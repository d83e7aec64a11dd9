namespace Garvevik.Types
{
    /// <summary>
    /// Boot partition of a unit. The values are the unit's; the client names none of them.
    /// </summary>
    public enum PartitionSelect
    {
    }
}
