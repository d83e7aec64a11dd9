/*
 * Groups the friendly name, pipeline and first Ethernet interface of an encoder unit, compared
 * member by member and copied deeply.
 */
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
        [DataMember]
        public EthernetInterface EthernetInterface1 { get; set; }

        public static bool operator ==(Settings left, Settings right) => left?.Equals(right) ?? right is null;

        public static bool operator !=(Settings left, Settings right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as Settings);

        /// <summary>
        /// The pipeline and interface are compared with ==, while the name uses ordinal string
        /// equality.
        /// </summary>
        public bool Equals(Settings other) => other is not null && FriendlyName == other.FriendlyName && Pipeline == other.Pipeline && EthernetInterface1 == other.EthernetInterface1;

        public override int GetHashCode() => HashCode.Combine(FriendlyName, Pipeline, EthernetInterface1);

        /// <summary>
        /// The name string is shared since strings cannot change; the pipeline and interface are
        /// cloned, and nulls stay null.
        /// </summary>
        public object DeepClone() => new Settings
        {
            FriendlyName = FriendlyName,
            Pipeline = Pipeline?.DeepClone() as Pipeline,
            EthernetInterface1 = EthernetInterface1?.DeepClone() as EthernetInterface,
        };
    }
}
