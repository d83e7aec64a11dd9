/*
 * Carries the device type and the two Ethernet interface records of an encoder unit, compared by
 * value and copied deeply.
 */
using System;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// Information part of the encoder unit context.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Information : IEquatable<Information>, IDeepCloneable
    {
        [DataMember]
        public DeviceType DeviceType { get; set; }
        [DataMember]
        public EthernetInterfaceInformation EthernetInterface1 { get; set; }
        [DataMember]
        public EthernetInterfaceInformation EthernetInterface2 { get; set; }

        public override bool Equals(object obj) => Equals(obj as Information);

        /// <summary>
        /// Each interface is compared with the static object.Equals, so two null interfaces are
        /// equal and a null one never equals a set one.
        /// </summary>
        public bool Equals(Information other) => other is not null && DeviceType == other.DeviceType && Equals(EthernetInterface1, other.EthernetInterface1) && Equals(EthernetInterface2, other.EthernetInterface2);

        public override int GetHashCode() => HashCode.Combine(DeviceType, EthernetInterface1, EthernetInterface2);

        /// <summary>
        /// Each interface gets its own clone, and a null interface stays null; DeviceType is
        /// assigned as it stands.
        /// </summary>
        public object DeepClone() => new Information
        {
            DeviceType = DeviceType,
            EthernetInterface1 = EthernetInterface1?.DeepClone() as EthernetInterfaceInformation,
            EthernetInterface2 = EthernetInterface2?.DeepClone() as EthernetInterfaceInformation,
        };
    }
}
