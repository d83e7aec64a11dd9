using System.Collections.Generic;

namespace SV2.Types
{
    /// <summary>
    /// A module with several input links.
    /// </summary>
    public interface IInModules : IModule
    {
        List<IModule> Ins { get; set; }
    }
}
