namespace SV2.Types.Decoder
{
    /// <summary>
    /// A module that feeds a Decoder with streams.
    /// </summary>
    public interface IStream : IModule
    {
    }
}
