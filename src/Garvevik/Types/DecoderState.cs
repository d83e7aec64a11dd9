namespace Garvevik.Types
{
    /// <summary>
    /// State of the decoder, as reported by the unit. The values are the unit's; the client names
    /// none of them.
    /// </summary>
    public enum DecoderState
    {
    }
}
