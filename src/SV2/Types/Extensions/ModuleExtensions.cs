using System.Collections.Generic;
using System.Linq;

namespace SV2.Types.Extensions
{
    public static class ModuleExtensions
    {
        /// <summary>
        /// The modules linked at the input of module; none when it has no input or no link.
        /// </summary>
        public static IEnumerable<IModule> Ins(this IModule module)
        {
            if (module is IInModule inModule)
            {
                return inModule.In == null ? Enumerable.Empty<IModule>() : new[] { inModule.In };
            }
            return (module as IInModules)?.Ins?.Where(p => p != null) ?? Enumerable.Empty<IModule>();
        }

        /// <summary>
        /// The modules linked at the output of module; none when it has no output or no link.
        /// </summary>
        public static IEnumerable<IModule> Outs(this IModule module)
        {
            if (module is IOutModule outModule)
            {
                return outModule.Out == null ? Enumerable.Empty<IModule>() : new[] { outModule.Out };
            }
            return (module as IOutModules)?.Outs?.Where(p => p != null) ?? Enumerable.Empty<IModule>();
        }
    }
}
