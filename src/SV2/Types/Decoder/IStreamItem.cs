namespace SV2.Types.Decoder
{
    /// <summary>
    /// An item a stream scheduler can schedule.
    /// </summary>
    public interface IStreamItem : IDeepCloneable
    {
    }
}
