/*
 * Keeps only the ID and type name of a module, so it takes part in no connection and matches
 * another marker only when both values agree.
 */
using System;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// Stands for a linked module in a frozen pipeline: only its ID and type name.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ModuleMarker : IModule
    {
        [DataMember]
        public Guid ModuleID { get; set; }

        [DataMember]
        public string ModuleType { get; set; }

        /// <summary>
        /// Always false: a marker accepts no link at either endpoint.
        /// </summary>
        public bool CanConnect(ModuleEndpoint endPoint, Type moduleType) => false;

        public bool Equals(IModule other) => other is ModuleMarker marker && ModuleID == marker.ModuleID && ModuleType == marker.ModuleType;

        public override bool Equals(object obj) => Equals(obj as IModule);

        /// <summary>
        /// Hashing the ID alone stays consistent with Equals, since equal markers always share an
        /// ID.
        /// </summary>
        public override int GetHashCode() => ModuleID.GetHashCode();

        public override string ToString() => $"{ModuleType} #{ModuleID}";

        public object DeepClone() => new ModuleMarker { ModuleID = ModuleID, ModuleType = ModuleType };
    }
}
