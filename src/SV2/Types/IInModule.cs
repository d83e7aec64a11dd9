namespace SV2.Types
{
    /// <summary>
    /// A module with one input link.
    /// </summary>
    public interface IInModule : IModule
    {
        IModule In { get; set; }
    }
}
