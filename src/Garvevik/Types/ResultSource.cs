namespace Garvevik.Types
{
    /// <summary>
    /// The layer or operation a result comes from; results are filtered by it.
    /// </summary>
    public enum ResultSource
    {
        Uninitialized,
        Encoder,
        Reboot
    }
}
