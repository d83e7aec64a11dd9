using ServiceStack;
using System;
using System.Runtime.Serialization;
using SV2.Types.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Normal status of unit.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Device Generic Information.")]
    public class GenericInformation : IDeepCloneable, IEquatable<GenericInformation>
    {
        /// <summary>
        /// CPU configuration on the board.
        /// </summary>
        [ApiMember(Name = "CPUConfiguration", Description = "The CPU configuration on the board."),
         ApiAllowableValues("CPUConfiguration", typeof(CPUConfiguration)),
         DataMember(IsRequired = false)]
        public CPUConfiguration CPUConfiguration { get; set; }

        /// <summary>
        /// Device Max Aperture size.
        /// </summary>
        [ApiMember(Name = "MaximumApertureSize", Description = "Device Max Aperture size (in megabytes)."),
         DataMember(IsRequired = false)]
        public int MaximumApertureSize { get; set; }


        /// <summary>
        /// Device Ethernet interface information.
        /// </summary>
        [ApiMember(Name = "EthernetInterface1", Description = "Device Network Specific Ethernet interface information."),
         DataMember(IsRequired = false)]
        public EthernetInterfaceInformation EthernetInterface1 { get; set; }

        /// <summary>
        /// Device Maximum Temperature.
        /// </summary>
        [ApiMember(Name = "MaximumTemperature", Description = "Device Maximum Temperature."),
         DataMember(IsRequired = false)]
        public double MaximumTemperature { get; set; }

        /// <summary>
        /// Null-safe: equal only when both are null or Equals agrees.
        /// </summary>
        public static bool operator ==(GenericInformation left, GenericInformation right)
        {
            return left?.Equals(right) ?? Equals(right, null);
        }

        public static bool operator !=(GenericInformation left, GenericInformation right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Gets a value indicating a deep comparison between this object and the other object.
        /// </summary>
        /// <param name="other">The other object to compare with.</param>
        /// <returns>A value indicating whether or not the values of the object, including the referenced objects, are the same.</returns>
        public bool Equals(GenericInformation other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // EthernetInterface1 compares by value through its == operator.
            return
                CPUConfiguration == other.CPUConfiguration
                && MaximumApertureSize == other.MaximumApertureSize
                && EthernetInterface1 == other.EthernetInterface1
                && MaximumTemperature == other.MaximumTemperature;
        }

        /// <summary>
        /// Returns a value that indicates whether the values of two <see cref="T:System.Object" /> are equal.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns><c>true</c> if the <paramref name="obj" /> parameter is equal to the value of this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as GenericInformation);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            var hashCodeBuilder = new HashCodeBuilder();

            hashCodeBuilder.Add(CPUConfiguration);
            hashCodeBuilder.Add(MaximumApertureSize);
            // The hash for EthernetInterface1 depends on that type's GetHashCode and must match
            // how it is compared in Equals.
            hashCodeBuilder.Add(EthernetInterface1);
            hashCodeBuilder.Add(MaximumTemperature);

            return hashCodeBuilder;
        }

        /// <summary>
        /// Creates a cloned instance of this instance and all other objects referenced by fields in this instance.
        /// </summary>
        /// <returns>
        /// A deep clone (all objects referenced by fields in this objects are also cloned).
        /// </returns>
        public object DeepClone()
        {
            // The this == null branch can never be taken on an instance.
            return this == null 
                ? null 
                : new GenericInformation
                {
                    CPUConfiguration = CPUConfiguration,
                    MaximumApertureSize = MaximumApertureSize,
                    EthernetInterface1 = EthernetInterface1?.DeepCloneInferred<EthernetInterfaceInformation>(),
                    MaximumTemperature = MaximumTemperature
                };
        }
    }
}
