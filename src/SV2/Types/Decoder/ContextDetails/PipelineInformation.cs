namespace SV2.Types.Decoder.ContextDetails
{
    using System;
    using System.Linq;
    using System.Text;
    using SV2.Types.Utilities;

    using System.Runtime.Serialization;

    using ServiceStack;

    ///
    /// <summary>
    /// Device Pipeline information.
    /// </summary>
    [Serializable,DataContract, Api(Description = "Device Pipeline information.")]
    public class PipelineInformation : IEquatable<PipelineInformation>, IDeepCloneable {

        /// <summary>
        /// Collection of Device Output information.
        /// </summary>
        [DataMember(IsRequired = false), ApiMember(Name="OutputsInformation", Description = "Collection of Device Output information.", AllowMultiple =true)]
        public OutputInformation[] OutputsInformation { get; set; }

        /// <summary>
        /// Equal operator overload
        /// </summary>
        ///
        /// <remarks>
        /// Returns bool value
        /// </remarks>
        public static bool operator ==(PipelineInformation left, PipelineInformation right) => left?.Equals(right) == true || ReferenceEquals(left, right);

        /// <summary>
        /// Not equal operator overload
        /// </summary>
        ///
        /// <remarks>
        /// Returns bool value
        /// </remarks>
        public static bool operator !=(PipelineInformation left, PipelineInformation right) => !(left == right);

        /// <summary>
        /// Equal function for IEquatable implementation
        /// </summary>
        public bool Equals(PipelineInformation other) {
            // A null argument is never equal, so x.Equals(null) is false even when x has no
            // outputs.
            if (other is null) {
                return false;
            }

            // Same instance is equal without walking the output array.
            if (ReferenceEquals(this, other)) {
                return true;
            }

            // Two null arrays count as equal. If only one side is null the result is false.
            // Otherwise the outputs are compared element by element and in order, using each
            // OutputInformation's own Equals.
            return ((this.OutputsInformation == default(OutputInformation[]) && other.OutputsInformation == default(OutputInformation[])) || (other.OutputsInformation != null && this.OutputsInformation?.SequenceEqual(other.OutputsInformation) == true));
        }

        /// <summary>
        /// Equal function for IEquatable implementation
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as PipelineInformation);

        /// <summary>
        /// Hash Code operator overload
        /// </summary>
        public override int GetHashCode() {
            // HashCodeBuilder gathers the property values and is returned through its conversion
            // to int.
            HashCodeBuilder hashCode = new HashCodeBuilder();

            // The array is passed as a single value rather than element by element.
            hashCode.Add(this.OutputsInformation);

            return hashCode;
        }

        /// <summary>
        /// Clone / DeepCopy function. Make sure to keep up to date on type changes.
        /// </summary>
        /// <returns>
        /// PipelineInformation instance with exact data contents as this instance
        /// if all types are cloned correctly.
        /// </returns>
        public object DeepClone() {
            // Uses the overloaded == against null. It is always false here, because this cannot be
            // null inside an instance method.
            if (this == default(PipelineInformation)) {
                return null;
            }

            // The array is rebuilt element by element, so the copy never shares the array instance
            // with the original. A null array stays null.
            PipelineInformation deepCopy = new PipelineInformation() {
                OutputsInformation = OutputsInformation?.Select(p => p.DeepClone() as OutputInformation).ToArray()
            };

            return deepCopy;
        }
    }
}
