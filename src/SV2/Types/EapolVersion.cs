namespace SV2.Types
{
    /// <summary>
    /// EAPOL version used by 802.1X.
    /// </summary>
    public enum EapolVersion
    {
        Version1 = 1
    }
}
