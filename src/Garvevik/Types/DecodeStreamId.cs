namespace Garvevik.Types
{
    /// <summary>
    /// Identifies a decode stream; a dictionary key and the {Id} route segment, so it travels as
    /// its name in URLs.
    /// </summary>
    public enum DecodeStreamId
    {
        Stream1
    }
}
