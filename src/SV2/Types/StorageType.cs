namespace SV2.Types
{
    /// <summary>
    /// Kind of storage.
    /// </summary>
    public enum StorageType
    {
        External = 0,
        NetworkAttachedStorage = 1
    }
}
