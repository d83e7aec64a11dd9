namespace SV2.Types.Decoder
{
    /// <summary>
    /// A module whose output a VideoPanel can show (a Decoder or a TextLine).
    /// </summary>
    public interface IVideoSource : IModule
    {
    }
}
