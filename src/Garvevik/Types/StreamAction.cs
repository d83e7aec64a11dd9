namespace Garvevik.Types
{
    /// <summary>
    /// Action the encoder applies to its stream. The values are the unit's; the client names none
    /// of them.
    /// </summary>
    public enum StreamAction
    {
    }
}
