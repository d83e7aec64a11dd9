namespace SV2.Types
{
    /// <summary>
    /// Action button that starts or stops a module.
    /// </summary>
    public enum ActionButtonID
    {
        Invalid = -1,
        None = 0
    }
}
