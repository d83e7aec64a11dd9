namespace Garvevik.Types
{
    /// <summary>
    /// Physical network port of a unit; the key of its link status map. The values are the unit's;
    /// the client names none of them.
    /// </summary>
    public enum NetworkPort
    {
    }
}
