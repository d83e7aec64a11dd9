namespace SV2.Types
{
    /// <summary>
    /// A module with one output link.
    /// </summary>
    public interface IOutModule : IModule
    {
        IModule Out { get; set; }
    }
}
