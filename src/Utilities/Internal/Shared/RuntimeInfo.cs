using System;

namespace Utilities.Internal.Shared
{
    /// <summary>
    /// Contains details about the runtime.
    /// </summary>
    internal static class RuntimeInfo
    {
        public static bool IsRunningOnMono()
        {
            // The type "Mono.Runtime" exists only under the Mono runtime, so a null lookup means
            // another runtime.
            return Type.GetType("Mono.Runtime") != null;
        }
    }
}
