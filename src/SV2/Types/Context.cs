/*
 * Groups an encoder's general data, information, settings, dynamic settings, statistics array and
 * log array into one serializable object with value equality and deep copying. Equals compares the
 * four object members through their == operators and the two arrays element by element.
 * GetHashCode mixes the same six members in the same order. DeepClone(Context) fills a
 * caller-supplied target, and the parameterless DeepClone passes it a new Context.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// Encoder context data structure.
    /// </summary>
    [DataContract]
    [Serializable]
    public class Context : IEquatable<Context>, IDeepCloneable
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public Context()
        {
            // Only General gets a default. Info, Settings, DynamicSettings, Statistics and Log
            // stay null until they are set.
            this.General = new General();
        }

        /// <summary>
        /// General context data.
        /// </summary>
        [DataMember]
        public General General { get; set; }

        /// <summary>
        /// Key properties of the encoder.
        /// </summary>
        [DataMember]
        public Information Info { get; set; }

        /// <summary>
        /// Encoder parameters.
        /// </summary>
        [DataMember]
        public Settings Settings { get; set; }

        /// <summary>
        /// Dynamic encoder parameters.
        /// </summary>
        [DataMember(IsRequired = false)]
        public DynamicSettings DynamicSettings { get; set; }

        /// <summary>
        /// Encoder statistics.
        /// </summary>
        [DataMember]
        public Statistics[] Statistics { get; set; }

        /// <summary>
        /// Encoder log.
        /// </summary>
        [DataMember]
        public LogMessage[] Log { get; set; }

        public static bool operator ==(Context left, Context right)
        {
            if(ReferenceEquals(left, right))
            {
                return true;
            }

            if(ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(Context left, Context right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Context);
        }

        public bool Equals(Context other)
        {
            if(other is null)
            {
                return false;
            }

            if(ReferenceEquals(this, other))
            {
                return true;
            }

            if(GetType() != other.GetType())
            {
                return false;
            }

            // StructuralEqualityComparer treats two null arrays as equal and a null and a non-null
            // array as unequal. Otherwise it requires equal lengths and pairwise equal elements in
            // the same order.
            return this.General == other.General &&
                   this.Info == other.Info &&
                   this.Settings == other.Settings &&
                   this.DynamicSettings == other.DynamicSettings &&
                   StructuralComparisons.StructuralEqualityComparer.Equals(this.Statistics, other.Statistics) &&
                   StructuralComparisons.StructuralEqualityComparer.Equals(this.Log, other.Log);
        }

        public override int GetHashCode()
        {
            // Uses the same shift-and-add mixing as the other types, with null members
            // contributing 0. The array hashes come from the structural comparer, which hashes
            // elements rather than array references, so arrays that are equal under Equals hash
            // alike.
            int hash = this.General?.GetHashCode() ?? 0;

            hash = ((hash << 2) | (hash >> 30)) + (this.Info?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> 30)) + (this.Settings?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> 30)) + (this.DynamicSettings?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> 30)) + StructuralComparisons.StructuralEqualityComparer.GetHashCode(this.Statistics);
            hash = ((hash << 2) | (hash >> 30)) + StructuralComparisons.StructuralEqualityComparer.GetHashCode(this.Log);

            return hash;
        }

        /// <summary>
        /// Overwrites every member of obj with a deep copy of this instance's value and returns
        /// obj. obj must not be null, because its members are assigned without a check. Null object
        /// members and null arrays are copied as null.
        /// </summary>
        public Context DeepClone(Context obj)
        {
            obj.General = this.General?.DeepClone() as General;
            obj.Info = this.Info?.DeepClone() as Information;
            obj.Settings = this.Settings?.DeepClone() as Settings;
            obj.DynamicSettings = this.DynamicSettings?.DeepClone() as DynamicSettings;

            if(this.Statistics != null)
            {
                // A new array of the same length is filled with a clone of each element, so the
                // copy shares no array or element with the source.
                obj.Statistics = new Statistics[this.Statistics.Length];
                for(int i = 0; i < this.Statistics.Length; ++i)
                {
                    obj.Statistics[i] = this.Statistics[i].DeepClone() as Statistics;
                }
            }
            else
            {
                obj.Statistics = null;
            }

            if(this.Log != null)
            {
                obj.Log = new LogMessage[this.Log.Length];
                for(int i = 0; i < this.Log.Length; ++i)
                {
                    obj.Log[i] = this.Log[i].DeepClone() as LogMessage;
                }
            }
            else
            {
                obj.Log = null;
            }

            return obj;
        }

        /// <summary>
        /// Starts from a new Context, whose default General is then replaced by the clone of this
        /// instance's General.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new Context());
        }
    }
}
