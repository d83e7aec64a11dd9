namespace SV2.Types
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Defines a Thermometer container.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Thermometer : IEquatable<Thermometer>, IDeepCloneable
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the sub device type.
        /// </summary>
        [DataMember]
        public SubDeviceType Type { get; set; }

        /// <summary>
        /// Gets or sets the temperature.
        /// </summary>
        [DataMember]
        public double Temperature { get; set; }
        #endregion

        #region Instance Methods

        #region Overloaded operators == and !=

        /// <summary>
        /// Both-null and same-instance cases end here by reference, so Equals(Thermometer) can test
        /// other == null without recursing.
        /// </summary>
        public static bool operator ==(Thermometer left, Thermometer right)
        {
            // Check to see if left is null, then check if both sides are
            // null using ReferenceEquals, and then if one but not both are null.
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            else if (left is null || right is null)
            {
                return false;
            }

            // Call Equals() method.
            return left.Equals(right);
        }

        public static bool operator !=(Thermometer left, Thermometer right) => !(left == right);
        #endregion

        #region Operator: Thermometer Equals Method

        public override bool Equals(object obj) => this.Equals(obj as Thermometer);

        #endregion

        #region Operator: Thermometer Equals Object Type Method

        public bool Equals(Thermometer other)
        {
            // Check for null value passed.
            if (other == null)
            {
                return false;
            }

            // Check to see if the types and reference are equal.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Check to see if any part of this object type is not equal.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Name uses ordinal, case-sensitive string equality. Temperature uses ==, so a NaN
            // reading never matches a separate instance, not even a clone.
            return (this.Id == other.Id) && this.Name == other.Name && this.Type == other.Type && this.Temperature == other.Temperature;
        }
        #endregion

        /// <summary>
        /// Combines fields in the order Equals compares them, so equal thermometers hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            const int factor = 2;

            int hashCode = this.Id.GetHashCode();

            // rotate hash left by factor bits and add the next value
            var hash1 = ((hashCode << factor) | (hashCode >> (32 - factor))) + this.Name?.GetHashCode() ?? 0;

            var hash2 = ((hash1 << factor) | (hash1 >> (32 - factor))) + (this.Type.GetHashCode());

            var hash3 = ((hash2 << factor) | (hash2 >> (32 - factor))) + (this.Temperature.GetHashCode());

            return hash3;
        }

#endregion

        #region Cloneable interface methods

        /// <summary>
        /// Clone constructor fo obj.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>A cloned object.</returns>
        public Thermometer DeepClone(Thermometer obj)
        {
            // Name is shared rather than copied, since strings are immutable.
            obj.Id = this.Id;
            obj.Name = this.Name;
            obj.Type = this.Type;
            obj.Temperature = this.Temperature;

            return obj;
        }

        /// <summary>
        /// A derived type that does not override this gets a base Thermometer copy.
        /// </summary>
        public virtual object DeepClone() => this.DeepClone(new Thermometer());
        #endregion
    }
}
