/*
 * Holds the per-port input and output settings arrays and gives them value semantics. Two
 * instances are equal when both arrays match element by element and in order. The hash folds in
 * every element in that same order, and deep cloning rebuilds both arrays from clones of each
 * element. Element equality and hashing come from InputDynamicSettings and OutputDynamicSettings,
 * so changing which fields those classes compare changes what counts as equal here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class DynamicSettings: IEquatable<DynamicSettings>, IDeepCloneable
    {
        /// <summary>
        /// Starts with empty arrays rather than null, so two fresh instances are equal and both
        /// hash to 0.
        /// </summary>
        public DynamicSettings()
        {
            InputsSettings = new InputDynamicSettings[] { };
            OutputsSettings = new OutputDynamicSettings[] { };
        }

        [DataMember]
        public InputDynamicSettings[] InputsSettings { get; set; }

        [DataMember]
        public OutputDynamicSettings[] OutputsSettings { get; set; }

        public static bool operator ==(DynamicSettings left, DynamicSettings right)
        {
            // Handles both-null and same-instance cases before any member access, so the following
            // null check only rejects the case where exactly one side is null.
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (((object)left == null) || ((object)right == (DynamicSettings)null))
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(DynamicSettings left, DynamicSettings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as DynamicSettings);
        }

        public bool Equals(DynamicSettings other)
        {
            if (object.ReferenceEquals(other, null))
                return false;
            if (object.ReferenceEquals(this, other))
                return true;
            // A subclass instance never equals a base instance, even with identical arrays.
            if ((this.GetType() != other.GetType()))
                return false;
            bool isEqual = true;
            if (isEqual)
            {
                // A null array on one side and an empty array on the other are unequal. When both
                // are non-null, SequenceEqual compares in order through each element's Equals, so
                // the same ports listed in a different order are unequal.
                if ((this.InputsSettings == null) != (other.InputsSettings == null))
                    isEqual = false;
                else if (this.InputsSettings != null)
                    isEqual = this.InputsSettings.SequenceEqual(other.InputsSettings);
            }
            if (isEqual)
            {
                if ((this.OutputsSettings == null) != (other.OutputsSettings == null))
                    isEqual = false;
                else if (this.OutputsSettings != null)
                    isEqual = this.OutputsSettings.SequenceEqual(other.OutputsSettings);
            }
            return isEqual;
        }

        public override int GetHashCode()
        {
            var _hashCode = 0;
            // For each element, the running value is shifted left by two, ORed with itself shifted
            // right by 30, and then the element's hash is added. For two inputs hashing to 5 and 7
            // this gives 5, then 20 + 7 = 27. A null array adds nothing, so null and empty arrays
            // hash alike.
            if (InputsSettings != null)
            {
                foreach (var item in InputsSettings)
                {
                    _hashCode = (_hashCode << 2 | _hashCode >> 30) + (item != null ? item.GetHashCode() : 0);
                }
            }
            if (OutputsSettings != null)
            {
                foreach (var item in OutputsSettings)
                {
                    _hashCode = (_hashCode << 2 | _hashCode >> 30) + (item != null ? item.GetHashCode() : 0);
                }
            }
            return _hashCode;
        }

        /// <summary>
        /// Fills the supplied instance and returns it, so DeepClone() can pass a new object. A null
        /// array on this side is copied as null; otherwise a new array of the same length receives
        /// a clone of each element.
        /// </summary>
        public DynamicSettings DeepClone(DynamicSettings obj)
        {
            if (InputsSettings != null)
            {
                obj.InputsSettings = new InputDynamicSettings[InputsSettings.Length];
                for (int i = 0; (i < InputsSettings.Length); i = (i + 1))
                {
                    obj.InputsSettings[i] = InputsSettings[i].DeepClone() as InputDynamicSettings;
                }
            }
            else
            {
                obj.InputsSettings = null;
            }
            if (OutputsSettings != null)
            {
                obj.OutputsSettings = new OutputDynamicSettings[OutputsSettings.Length];
                for (int i = 0; (i < OutputsSettings.Length); i = (i + 1))
                {
                    obj.OutputsSettings[i] = OutputsSettings[i].DeepClone() as OutputDynamicSettings;
                }
            }
            else
            {
                obj.OutputsSettings = null;
            }
            return obj;
        }
        public virtual object DeepClone()
        {
            return this.DeepClone(new DynamicSettings());
        }
    }
}
