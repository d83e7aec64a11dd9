using System.Collections.Generic;

namespace SV2.Types
{
    /// <summary>
    /// A module with several output links.
    /// </summary>
    public interface IOutModules : IModule
    {
        List<IModule> Outs { get; set; }
    }
}
