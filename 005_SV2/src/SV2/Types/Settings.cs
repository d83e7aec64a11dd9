using System;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// Settings part of the encoder unit context.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Settings : IEquatable<Settings>, IDeepCloneable
    {
        [DataMember]
        public string FriendlyName { get; set; }
        [DataMember]
        public Pipeline Pipeline { get; set; }

        public static bool operator ==(Settings left, Settings right) => left?.Equals(right) ?? right is null;

        public static bool operator !=(Settings left, Settings right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as Settings);

        public bool Equals(Settings other) => other is not null && FriendlyName == other.FriendlyName && Pipeline == other.Pipeline;

        public override int GetHashCode() => HashCode.Combine(FriendlyName, Pipeline);

        public object DeepClone() => new Settings { FriendlyName = FriendlyName, Pipeline = Pipeline?.DeepClone() as Pipeline };
    }
}
