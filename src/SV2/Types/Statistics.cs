namespace SV2.Types
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;

    /// <summary>
    /// Defines a system statistics data container.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class Statistics : IEquatable<Statistics>, IDeepCloneable
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the mark.
        /// </summary>
        [DataMember]
        public long Mark { get; set; }

        /// <summary>
        /// Gets or sets the CPU usage.
        /// </summary>
        [DataMember]
        public float CpuUsage { get; set; }

        /// <summary>
        /// Gets or sets the process usage.
        /// </summary>
        [DataMember]
        public float ProcessUsage { get; set; }

        /// <summary>
        /// Gets or sets the thermometers.
        /// </summary>
        [DataMember]
        public Thermometer[] Thermometers { get; set; }

        /// <summary>
        /// Gets or sets the module statistics.
        /// </summary>
        [DataMember(IsRequired = false)]
        public ModuleStatistics[] ModuleStatistics { get; set; }

        /// <summary>
        /// Gets or sets the storage usages.
        /// </summary>
        [DataMember(IsRequired = false)]
        public StorageUsage[] StorageUsages { get; set; }
        #endregion

        #region Instance Methods

        #region Overloaded operators == and !=

        /// <summary>
        /// Both-null and same-instance cases end here by reference. Equals is reached only with two
        /// non-null operands, so Equals(Statistics) can test other == null through this operator
        /// without recursing.
        /// </summary>
        public static bool operator ==(Statistics left, Statistics right)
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

        public static bool operator !=(Statistics left, Statistics right)
        {
            return !(left == right);
        }
        #endregion

        #region Operator: Statistics Object Equals Method

        /// <summary>
        /// An argument that is not a Statistics becomes null through the as-cast and compares
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as Statistics);
        }
        #endregion

        #region Operator: Statistics Object Type Equals Method

        /// <summary>
        /// Equal only for the same runtime type with equal Mark, CpuUsage and ProcessUsage, and
        /// arrays holding equal elements in the same order. A null array equals only a null array,
        /// never an empty one. A NaN usage value makes two separate instances unequal, even a clone
        /// and its source.
        /// </summary>
        public bool Equals(Statistics other)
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
                // A derived instance never equals a base one with the same fields, which keeps the
                // comparison symmetric.
                return false;
            }

            // Local Var to hold Equals Expression. Allows breakpoint to help debug what piece is false..
            // Return True if none of False Comparisons are Executed and this exression evalution (fluent style)
            // Evaluates to True.
            var equalsExpressionEval = (this.Mark == other.Mark) && this.CpuUsage == other.CpuUsage && this.ProcessUsage == other.ProcessUsage;

            // The array blocks run only while the scalar fields match. Once the scalars differ,
            // the method falls through and returns false.
            if (equalsExpressionEval)
            {
                // Mark Thermometers
                if (this.Thermometers == null ^ other.Thermometers == null)
                {
                    return false;
                }
                else if ((this.Thermometers != null) && (!this.Thermometers.SequenceEqual(other.Thermometers)))
                {
                    return false;
                }
            }

            if (equalsExpressionEval)
            {
                // Module Statistics 
                if (this.ModuleStatistics == null ^ other.ModuleStatistics == null)
                {
                    return false;
                }
                else if ((this.ModuleStatistics != null) && (!this.ModuleStatistics.SequenceEqual(other.ModuleStatistics)))
                {
                    return false;
                }
            }

            if (equalsExpressionEval)
            {
                if (this.StorageUsages == null ^ other.StorageUsages == null)
                {
                    return false;
                }
                else if ((this.StorageUsages != null) && (!this.StorageUsages.SequenceEqual(other.StorageUsages)))
                {
                    return false;
                }
            }

            // Return True if none of False Comparisons are Executed and this exression evalution (fluent style)
            // Evaluates to True.
            return equalsExpressionEval;
        }
        #endregion

        /// <summary>
        /// Folds fields in the order Equals compares them, and array elements in index order, so
        /// equal instances hash alike. A null element adds 0. A null array and an empty array add
        /// nothing, so they hash alike even though they are unequal.
        /// </summary>
        public override int GetHashCode()
        {
            const int factor = 2;

            // Each step shifts left two bits, ORs in the top bits and adds the next value. For
            // example, a running value of 5 and a next value of 3 give (20 | 0) + 3 = 23.
            int hashCode = Mark.GetHashCode();

            // rotate hash left by factor bits and add the next value
            var hash1 = ((hashCode << factor) | (hashCode >> (32 - factor))) + (CpuUsage.GetHashCode());

            var hash2 = ((hash1 << factor) | (hash1 >> (32 - factor))) + (ProcessUsage.GetHashCode());

            if (this.Thermometers != null)
            {
                foreach (var itemThermometers in this.Thermometers)
                {
                    hash2 = ((hash2 << factor) | (hash2 >> (32 - factor))) + (itemThermometers?.GetHashCode() ?? 0);
                }
            }

            if (this.ModuleStatistics != null)
            {
                foreach (var itemModuleStatistics in this.ModuleStatistics)
                {
                    hash2 = ((hash2 << factor) | (hash2 >> (32 - factor))) + (itemModuleStatistics?.GetHashCode() ?? 0);
                }
            }

            if (this.StorageUsages != null)
            {
                foreach (var item in this.StorageUsages)
                {
                    hash2 = ((hash2 << factor) | (hash2 >> (32 - factor))) + (item?.GetHashCode() ?? 0);
                }
            }

            return hash2;
        }

        /// <summary>
        /// Override the default string representation.
        /// </summary>
        public override string ToString()
        {
            var sBuilder = new StringBuilder();

            // N2 uses the current culture with two decimals, so 7.5 prints as 7.50. The separators
            // vary by culture.
            sBuilder.AppendFormat(@" MARK = {0}, CPU USAGE = {1}, PROCESS USAGE = {2}, THERMOMETERS[", Mark, CpuUsage.ToString("N2"), ProcessUsage.ToString("N2"));

            // A null array makes the lifted comparison false, so the loop never runs and the
            // brackets stay empty.
            for (int i = 0; i < Thermometers?.Length; i++)
            {
                sBuilder.AppendFormat(@"Id = {0}, Name = {1}, Type = {2}, Temperature = {3} || ", Thermometers[i].Id, Thermometers[i].Name, Thermometers[i].Type, Thermometers[i].Temperature);
            }

            sBuilder.Append(@"] MODULE STATISTICS [ ");

            for (int i = 0; i < ModuleStatistics?.Length; ++i)
            {
                sBuilder.AppendFormat(@"Module Type = {0}, Time Since Module Start = {1}, Buffers Processed Count = {2}, Bytes Processed Count = {3} || ", ModuleStatistics[i].ModuleType, ModuleStatistics[i].TimeSinceModuleStart, ModuleStatistics[i].BuffersProcessedCount, ModuleStatistics[i].BytesProcessedCount);
            }

            sBuilder.Append(@"] STORAGE USAGES [ ");

            for (int i = 0; i < StorageUsages?.Length; i++)
            {
                sBuilder.AppendFormat(@"Label = {0}, Total Size = {1}, Total Free Space = {2}, Available Free Space = {3} || ", StorageUsages[i].Label, StorageUsages[i].TotalSize, StorageUsages[i].TotalFreeSpace, StorageUsages[i].AvailableFreeSpace);
            }

            sBuilder.Append(@"]");

            return sBuilder.ToString();
        }
        #endregion

        #region Instance Methods

        #region Operator: Statistics Clone Constructor Pattern

        /// <summary>
        /// Overwrites every field of obj and sets an array to null when this one has none, so a
        /// reused target keeps nothing of its earlier state. Copied arrays are new and keep the
        /// same length, and null elements stay null.
        /// </summary>
        public Statistics DeepClone(Statistics obj)
        {
            // Copy Container.
            obj.Mark = this.Mark;
            obj.CpuUsage = this.CpuUsage;
            obj.ProcessUsage = this.ProcessUsage;

            if (Thermometers != null)
            {
                obj.Thermometers = new Thermometer[Thermometers.Length];

                for (int i = 0; i < Thermometers.Length; i++)
                {
                    obj.Thermometers[i] = Thermometers[i]?.DeepClone() as Thermometer;
                }
            }
            else
            {
                obj.Thermometers = null;
            }

            if (this.ModuleStatistics != null)
            {
                obj.ModuleStatistics = new ModuleStatistics[this.ModuleStatistics.Length];

                for (int i = 0; i < this.ModuleStatistics.Length; i++)
                {
                    obj.ModuleStatistics[i] = this.ModuleStatistics[i]?.DeepClone() as ModuleStatistics;
                }
            }
            else
            {
                obj.ModuleStatistics = null;
            }

            if (this.StorageUsages != null)
            {
                obj.StorageUsages = new StorageUsage[this.StorageUsages.Length];

                for (int i = 0; i < this.StorageUsages.Length; i++)
                {
                    obj.StorageUsages[i] = this.StorageUsages[i]?.DeepClone() as StorageUsage;
                }
            }
            else
            {
                obj.StorageUsages = null;
            }

            return obj;
        }

        /// <summary>
        /// A derived type that does not override this gets a base Statistics copy, which compares
        /// unequal to its source because of the type check.
        /// </summary>
        public virtual object DeepClone() => this.DeepClone(new Statistics());
        #endregion

        #endregion
    }
}
