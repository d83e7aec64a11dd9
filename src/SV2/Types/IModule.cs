using System;

namespace SV2.Types
{
    /// <summary>
    /// A module of a media pipeline, known by its ModuleID. Each module says which module types it
    /// accepts at each of its endpoints.
    /// </summary>
    public interface IModule : IDeepCloneable
    {
        Guid ModuleID { get; set; }

        bool CanConnect(ModuleEndpoint endPoint, Type moduleType);

        bool Equals(IModule other);
    }
}
