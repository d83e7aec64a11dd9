namespace Garvevik.Types
{
    /// <summary>
    /// How a network adapter negotiates its link.
    /// </summary>
    public enum NetworkLinkConfiguration
    {
        Automatic
    }
}
