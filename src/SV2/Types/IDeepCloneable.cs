// One interface for every model type that can copy itself; the Garvevik and Zenrera models name
// it without a namespace.
global using IDeepCloneable = SV2.Types.IDeepCloneable;

namespace SV2.Types
{
    /// <summary>
    /// A type that makes a copy of itself that shares no mutable state with the original.
    /// </summary>
    public interface IDeepCloneable
    {
        object DeepClone();
    }
}
